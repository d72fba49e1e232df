using Microsoft.EntityFrameworkCore;
using Volo.Abp;
using Volo.Abp.Modularity;

namespace Pelmenia.Dash.FileService.EntityFrameworkCore;

/// <summary>
/// SQLite, on the connection string "Default"; the schema is created from the model at start. The
/// context is the request's DbContext that a [UnitOfWork] method's transaction runs on.
/// </summary>
[DependsOn(typeof(FileServiceDomainModule))]
public class FileServiceEntityFrameworkCoreModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddDbContext<FileServiceDbContext>((provider, options) =>
            options.UseSqlite(provider.GetRequiredService<IConfiguration>().GetConnectionString("Default")));
        context.Services.AddScoped<DbContext>(provider => provider.GetRequiredService<FileServiceDbContext>());
    }

    public override void OnApplicationInitialization(ApplicationInitializationContext context)
    {
        using var scope = context.ServiceProvider.CreateScope();
        scope.ServiceProvider.GetRequiredService<FileServiceDbContext>().Database.EnsureCreated();
    }
}
