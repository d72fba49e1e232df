/*
 * Builds the web host from the ABP module tree and initializes the modules on the built services.
 * It then adds authentication, authorization and controller routes.
 */
using Pelmenia.Dash.FileService;

var builder = WebApplication.CreateBuilder(args);
var application = await builder.Services.AddApplicationAsync<FileServiceHttpApiHostModule>();

var app = builder.Build();
await application.InitializeAsync(app.Services);
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
await app.RunAsync();
