/*
 * Selects files by an id list and an owning object; the list starts empty rather than null.
 */
namespace Pelmenia.Dash.FileService.Dtos;

public class FileInputDto
{
    public List<long> FileIds { get; set; } = new();
    public long ObjectId { get; set; }
    public string ObjectType { get; set; }
}
