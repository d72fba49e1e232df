/*
 * Upload input: the file stream, an optional category and the owning object; the stream member
 * makes the host bind it from a multipart form.
 */
using Volo.Abp.Content;

namespace Pelmenia.Dash.FileService.Dtos;

public class CreateUpdateFileBaseDto
{
    public IRemoteStreamContent FileStreamContent { get; set; }
    public long? FileCategoryId { get; set; }
    public long ObjectId { get; set; }
    public string ObjectType { get; set; }
    public long? LatestFileVersionNo { get; set; }
}
