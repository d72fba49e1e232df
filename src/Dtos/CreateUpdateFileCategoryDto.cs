/*
 * Category input: a name and an optional parent category id.
 */
namespace Pelmenia.Dash.FileService.Dtos;

public class CreateUpdateFileCategoryDto
{
    public string Name { get; set; }
    public long? CategoryParentId { get; set; }
}
