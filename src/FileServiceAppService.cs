/*
 * Base for the module's application services, making localization use FileServiceResource and
 * ObjectMapper use this module's AutoMapper maps.
 */
using Pelmenia.Dash.FileService.Localization;
using Volo.Abp.Application.Services;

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
