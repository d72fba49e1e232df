/*
 * Output version: the version input fields plus the row id.
 */
namespace Pelmenia.Dash.FileService.Dtos;

public class FileVersionDto : CreateUpdateFileVersionDto
{
    public long Id { get; set; }
}
