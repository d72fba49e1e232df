/*
 * Sets up the application layer: AutoMapper with validated maps, a MinIO provider as storage for
 * the default file container, the file app service, and a file-level permission value provider for
 * ABP permission checks.
 */
using Microsoft.Extensions.DependencyInjection;
using SharpAbp.Abp.FileStoring.Minio;
using Pelmenia.Dash.FileService.Permissions;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.Modularity;
using SharpAbp.Abp.FileStoring;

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
            // validate: true checks at startup that every destination member is mapped or ignored,
            // so a new entity property with neither a map nor an Ignore fails configuration.
            options.AddMaps<FileServiceApplicationModule>(validate: true);
        });
        
        context.Services.AddTransient<IFileProvider, MinioFileProvider>();

        Configure<AbpFileStoringOptions>(options =>
        {
            options.Containers.ConfigureDefault(container =>
            {
                container.SetConfiguration("Minio.BucketName",  "dash");
                container.SetConfiguration("Minio.EndPoint", "minios3.example");
                container.SetConfiguration("Minio.AccessKey", "<MINIO_ACCESS_KEY>");
                container.SetConfiguration("Minio.SecretKey",  "<MINIO_SECRET_KEY>");
                container.Provider = "MinioFileProvider";
            });
        });

        context.Services.AddTransient<IFileBaseAppService, FileBaseAppService>();

        Configure<AbpPermissionOptions>(options =>
        {
            // Permission checks also consult FilePermissionValueProvider, alongside ABP's built-in
            // value providers.
            options.ValueProviders.Add<FilePermissionValueProvider>();
        });
    }
}
