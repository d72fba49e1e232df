/*
 * Root module of the web host: it pulls in the application, EF Core and MVC modules and hands the
 * "Minio" configuration section to the default file-storing container.
 */
using Pelmenia.Dash.FileService.EntityFrameworkCore;
using SharpAbp.Abp.FileStoring;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Modularity;

namespace Pelmenia.Dash.FileService;

[DependsOn(
    typeof(FileServiceApplicationModule),
    typeof(FileServiceEntityFrameworkCoreModule),
    typeof(AbpAspNetCoreMvcModule)
)]
public class FileServiceHttpApiHostModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // The "Minio" settings (endpoint and keys of this machine's storage server) replace the
        // application module's placeholder values.
        var configuration = context.Services.GetConfiguration();
        Configure<AbpFileStoringOptions>(options =>
        {
            options.Containers.ConfigureDefault(container =>
            {
                foreach (var setting in configuration.GetSection("Minio").GetChildren())
                {
                    // Each direct child becomes a setting with a "Minio." prefix, so a key
                    // Endpoint is stored as "Minio.Endpoint"; a child that is itself a section
                    // gives a null value.
                    container.SetConfiguration("Minio." + setting.Key, setting.Value);
                }
            });
        });
    }
}
