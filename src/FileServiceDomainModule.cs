/*
 * Empty ABP module, which the EF Core module depends on.
 */
using Volo.Abp.Modularity;

namespace Pelmenia.Dash.FileService;

public class FileServiceDomainModule : AbpModule
{
}
