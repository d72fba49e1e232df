/*
 * One stored version of a file. FileId and File link it to its FileBase, and VersionNo numbers it.
 * The other fields record the size, type and status of the version, and where and when its bytes
 * went into object storage. It also repeats the owning object's id and type.
 */
using Volo.Abp.Domain.Entities.Auditing;

namespace Pelmenia.Dash.FileService;

public class FileVersion : FullAuditedEntity<long>
{
    public long FileId { get; set; }
    public long VersionNo { get; set; }
    /// <summary>The storage object name.</summary>
    public string FileName { get; set; }
    /// <summary>The name that the upload came with.</summary>
    public string OriginalFile { get; set; }
    public long FileSize { get; set; }
    public string Status { get; set; }
    public string ObjectStoragePath { get; set; }
    public string UploadedToServer { get; set; }
    public string FileType { get; set; }
    public DateTime ObjectStorageDateUploaded { get; set; }
    public string ObjectStorageStatus { get; set; }
    public long ObjectId { get; set; }
    public string ObjectType { get; set; }
    public Guid? TenantId { get; set; }

    public FileBase File { get; set; }
}
