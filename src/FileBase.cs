using Volo.Abp.Domain.Entities.Auditing;

namespace Pelmenia.Dash.FileService;

/// <summary>
/// A file linked to an object (ObjectId and ObjectType); its bytes live in storage, one version row
/// per upload.
/// </summary>
public class FileBase : FullAuditedEntity<long>
{
    public long? FileCategoryId { get; set; }
    public long ObjectId { get; set; }
    public string ObjectType { get; set; }
    public long LatestFileVersionNo { get; set; }
    public Guid? TenantId { get; set; }

    public FileCategory FileCategory { get; set; }
    public ICollection<FileVersion> FileVersions { get; set; }
}
