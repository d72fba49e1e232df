/*
 * Fields of one version row, matching FileVersion member for member except TenantId: the parent
 * file id, the version number, the storage object and upload details, and the owning object.
 */
namespace Pelmenia.Dash.FileService.Dtos;

public class CreateUpdateFileVersionDto
{
    public long FileId { get; set; }
    public long VersionNo { get; set; }
    public string FileName { get; set; }
    public string OriginalFile { get; set; }
    public long FileSize { get; set; }
    public string Status { get; set; }
    public string ObjectStoragePath { get; set; }
    public string UploadedToServer { get; set; }
    public string FileType { get; set; }
    /// <summary>
    /// Not nullable, so when it is left unset it holds DateTime.MinValue rather than null.
    /// </summary>
    public DateTime ObjectStorageDateUploaded { get; set; }
    public string ObjectStorageStatus { get; set; }
    public long ObjectId { get; set; }
    public string ObjectType { get; set; }
}
