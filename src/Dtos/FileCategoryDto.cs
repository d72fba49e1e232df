using Volo.Abp.Application.Dtos;

namespace Pelmenia.Dash.FileService.Dtos;

public class FileCategoryDto : EntityDto<long>
{
    public string Name { get; set; }
    public long? CategoryParentId { get; set; }
}
