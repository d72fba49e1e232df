/*
 * A named file category with an optional tenant; a null CategoryParentId means that it has no
 * parent category.
 */
using Volo.Abp.Domain.Entities;

namespace Pelmenia.Dash.FileService;

public class FileCategory : Entity<long>
{
    public string Name { get; set; }
    public long? CategoryParentId { get; set; }
    public Guid? TenantId { get; set; }

    public FileCategory CategoryParent { get; set; }
    public ICollection<FileCategory> InverseFileCategoryParent { get; set; }
    public ICollection<FileBase> Files { get; set; }
}
