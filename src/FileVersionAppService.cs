using Pelmenia.Dash.FileService.Dtos;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Pelmenia.Dash.FileService;

/// <summary>
/// Standard CRUD for version rows. This writes metadata only and never touches stored objects.
/// </summary>
public class FileVersionAppService : CrudAppService<
    FileVersion,
    //The FileVersion entity
    FileVersionDto,
    //Used to show FileVersion
    long,
    //Primary key of the FileVersion entity
    FileVersionGetListInput,
    //Used for paging/sorting
    CreateUpdateFileVersionDto,
    //Used to create/update a FileVersion
    CreateUpdateFileVersionDto>,
    //Used to update a FileVersion
    IFileVersionAppService
{
    private readonly IFileVersionRepository _repository;

    /// <summary>
    /// Get and GetList share one policy. Deleting through this service leaves the stored object in
    /// place.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "FileService.FileVersion";
    protected override string GetListPolicyName { get; set; } = "FileService.FileVersion";
    protected override string CreatePolicyName { get; set; } = "FileService.FileVersion.Create";
    protected override string UpdatePolicyName { get; set; } = "FileService.FileVersion.Update";
    protected override string DeletePolicyName { get; set; } = "FileService.FileVersion.Delete";

    /// <summary>
    /// The typed repository is kept in addition to the base class reference.
    /// </summary>
    public FileVersionAppService(IFileVersionRepository repository)
        : base(repository)
    {
        _repository = repository;
    }
}
