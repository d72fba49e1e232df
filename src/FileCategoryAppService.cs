using Pelmenia.Dash.FileService.Dtos;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Pelmenia.Dash.FileService;

/// <summary>
/// Standard CRUD for categories. Reading needs the base permission, and each write needs its own
/// child permission.
/// </summary>
public class FileCategoryAppService : CrudAppService<
    FileCategory,
    //The FileCategory entity
    FileCategoryDto,
    //Used to show FileCategory
    long,
    //Primary key of the FileCategory entity
    FileCategoryGetListInput,
    //Used for paging/sorting
    CreateUpdateFileCategoryDto,
    //Used to create/update a FileCategory
    CreateUpdateFileCategoryDto>,
    //Used to update a FileCategory
    IFileCategoryAppService
{
    /// <summary>
    /// Stored in addition to the base class repository so the typed interface can be used here.
    /// </summary>
    private readonly IFileCategoryRepository _repository;

    /// <summary>
    /// Get and GetList share one policy name, so the right to view one category also grants listing
    /// them.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "FileService.FileCategory";
    protected override string GetListPolicyName { get; set; } = "FileService.FileCategory";
    protected override string CreatePolicyName { get; set; } = "FileService.FileCategory.Create";
    protected override string UpdatePolicyName { get; set; } = "FileService.FileCategory.Update";
    protected override string DeletePolicyName { get; set; } = "FileService.FileCategory.Delete";

    public FileCategoryAppService(IFileCategoryRepository repository)
        : base(repository)
    {
        _repository = repository;
    }
}
