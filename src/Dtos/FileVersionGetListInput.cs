/*
 * Paging and sorting input for version lists, with no filters.
 */
using Volo.Abp.Application.Dtos;

namespace Pelmenia.Dash.FileService.Dtos;

public class FileVersionGetListInput : PagedAndSortedResultRequestDto
{
}
