/*
 * Output category: the input fields plus the row id.
 */
namespace Pelmenia.Dash.FileService.Dtos;

public class FileCategoryDto : CreateUpdateFileCategoryDto
{
    public long Id { get; set; }
}
