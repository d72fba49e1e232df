/*
 * Base for this module's application services, pointing localization and object mapping at this
 * module's resource and mapping context.
 */
using System.Linq;
using Pelmenia.Dash.FileService.Localization;
using Volo.Abp.Application.Services;
using Volo.Abp.MultiTenancy;

namespace Pelmenia.Dash.FileService;

/* Inherit your application services from this class.
 */
public abstract class FileServiceAppService : ApplicationService
{
    protected FileServiceAppService()
    {
        LocalizationResource = typeof(FileServiceResource);
        ObjectMapperContext = typeof(FileServiceApplicationModule);
    }
}
