/*
 * Output form of a file: its id, category, owning object, latest version number and version list.
 */
using Volo.Abp.Application.Dtos;

namespace Pelmenia.Dash.FileService.Dtos;

public class FileBaseDto : EntityDto<long>
{
    public long? FileCategoryId { get; set; }
    public long ObjectId { get; set; }
    public string ObjectType { get; set; }
    public long LatestFileVersionNo { get; set; }
    public List<FileVersionDto> FileVersions { get; set; }
}
