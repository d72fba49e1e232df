/*
 * Wires the file service application layer: it depends on the domain, contracts, DDD, AutoMapper
 * and MinIO file-storing modules, registers this assembly's AutoMapper profiles, and binds the
 * file provider and the default storage container to MinIO.
 */
using Microsoft.Extensions.DependencyInjection;
using Pelmenia.Dash.FileService;
using Volo.Abp.AutoMapper;
using Volo.Abp.Modularity;
using Volo.Abp.Application;
using SharpAbp.Abp.FileStoring;
using SharpAbp.Abp.FileStoring.Minio;

namespace Pelmenia.Dash.FileService;

[DependsOn(
    typeof(FileServiceDomainModule),
    typeof(FileServiceApplicationContractsModule),
    typeof(AbpDddApplicationModule),
    typeof(AbpAutoMapperModule),
    typeof(AbpFileStoringMinioModule)
    )]
public class FileServiceApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAutoMapperObjectMapper<FileServiceApplicationModule>();
        Configure<AbpAutoMapperOptions>(options =>
        {
            // With validate set to true, the maps are checked when the module starts, so an
            // unmapped destination member fails early rather than at the first Map call.
            options.AddMaps<FileServiceApplicationModule>(validate: true);
        });

        // Transient, so each resolution gets a new MinioFileProvider.
        context.Services.AddTransient<IFileProvider, MinioFileProvider>();
        Configure<AbpFileStoringOptions>(options =>
        {
            options.Containers.ConfigureDefault(container =>
            {
                container.SetConfiguration("Minio.BucketName", "dash");
                container.SetConfiguration("Minio.EndPoint", "minio.storage.example");
                container.SetConfiguration("Minio.AccessKey", "YOUR_MINIO_ACCESS_KEY");
                container.SetConfiguration("Minio.SecretKey", "YOUR_MINIO_SECRET_KEY");
                // The provider is chosen by type name, so this string must match the
                // MinioFileProvider class name.
                container.Provider = typeof(MinioFileProvider).Name;
            });
        });
    }
}
