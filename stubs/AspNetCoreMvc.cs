// Stand-in for Volo.Abp.AspNetCore.Mvc, which no registry here serves: the host's part of the
// framework. It serves the application services as controllers, with the verb and route taken from
// the method name, binds an uploaded file to IRemoteStreamContent, runs [UnitOfWork] methods in a
// transaction, checks [Authorize("name")] through the permission checker and answers not found
// with 404 and a refused permission with 401 (no caller) or 403.
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.Content;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Modularity;
using Volo.Abp.Uow;

namespace Volo.Abp.AspNetCore.Mvc;

public class AbpAspNetCoreMvcModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var services = context.Services;
        services.AddHttpContextAccessor();
        services.AddControllers(options =>
            {
                options.Conventions.Add(new AppServiceConvention());
                options.ModelBinderProviders.Insert(0, new RemoteStreamContentModelBinder());
                options.Filters.Add<AbpExceptionFilter>();
                options.Filters.Add<AbpUowActionFilter>();
            })
            .ConfigureApplicationPartManager(manager => manager.FeatureProviders.Add(new AppServiceControllerFeatureProvider()));
        services.AddSingleton<IControllerActivator, ServiceBasedControllerActivator>();
        services.AddAuthentication(HeaderAuthenticationHandler.SchemeName)
            .AddScheme<AuthenticationSchemeOptions, HeaderAuthenticationHandler>(HeaderAuthenticationHandler.SchemeName, null);
        services.AddAuthorization();
        services.AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>();
        services.AddTransient<IAuthorizationHandler, PermissionRequirementHandler>();
    }
}

public class AppServiceControllerFeatureProvider : ControllerFeatureProvider
{
    protected override bool IsController(TypeInfo typeInfo) =>
        typeof(IApplicationService).IsAssignableFrom(typeInfo) && typeInfo.IsPublic && !typeInfo.IsAbstract && !typeInfo.IsGenericType;
}

/// <summary>
/// GetByFileIdsAsync of FileBaseAppService becomes GET /api/app/file-base/by-file-ids: a Get
/// prefix is GET, Create POST, Update PUT, Delete DELETE and any other name POST; an id parameter
/// adds /{id}; Get, GetList, Create, Update and Delete add nothing else. Other parameters bind from
/// the query for GET, else from a multipart form when they hold an IRemoteStreamContent, else from
/// a JSON body.
/// </summary>
public class AppServiceConvention : IApplicationModelConvention
{
    private static readonly string[] Verbs = { "Get", "Create", "Update", "Delete" };

    public void Apply(ApplicationModel application)
    {
        foreach (var controller in application.Controllers.Where(c => typeof(IApplicationService).IsAssignableFrom(c.ControllerType)))
        {
            var root = "api/app/" + KebabCase(controller.ControllerType.Name.Replace("AppService", ""));
            foreach (var action in controller.Actions)
            {
                var name = Regex.Replace(action.ActionMethod.Name, "Async$", "");
                var verb = Verbs.FirstOrDefault(name.StartsWith);
                var rest = verb == null ? name : name.Substring(verb.Length);
                var method = verb switch { "Get" => "GET", "Update" => "PUT", "Delete" => "DELETE", _ => "POST" };
                var template = root
                    + (action.Parameters.Any(p => p.ParameterName == "id") ? "/{id}" : "")
                    + (rest is "" or "List" ? "" : "/" + KebabCase(rest));

                var selector = action.Selectors.Single();
                selector.AttributeRouteModel = new AttributeRouteModel { Template = template };
                selector.EndpointMetadata.Add(new HttpMethodMetadata(new[] { method }));
                foreach (var parameter in action.Parameters.Where(p => p.ParameterName != "id"))
                {
                    var source = method == "GET" ? BindingSource.Query
                        : parameter.ParameterType.GetProperties().Any(p => p.PropertyType == typeof(IRemoteStreamContent)) ? BindingSource.Form
                        : BindingSource.Body;
                    parameter.BindingInfo = new BindingInfo { BindingSource = source };
                }
            }
        }
    }

    private static string KebabCase(string name) => Regex.Replace(name, "(?<!^)([A-Z])", "-$1").ToLowerInvariant();
}

/// <summary>
/// Binds a file of a multipart form, named as the member, with its name, type and length.
/// </summary>
public class RemoteStreamContentModelBinder : IModelBinderProvider, IModelBinder
{
    public IModelBinder GetBinder(ModelBinderProviderContext context) =>
        context.Metadata.ModelType == typeof(IRemoteStreamContent) ? this : null;

    public async Task BindModelAsync(ModelBindingContext bindingContext)
    {
        var form = await bindingContext.HttpContext.Request.ReadFormAsync();
        var file = form.Files.GetFile(bindingContext.ModelName);
        if (file != null)
        {
            bindingContext.Result = ModelBindingResult.Success(
                new RemoteStreamContent(file.OpenReadStream(), file.FileName, file.ContentType, file.Length));
        }
    }
}

/// <summary>
/// A [UnitOfWork] method runs in a transaction of the request's DbContext, which commits only when
/// the method returns normally.
/// </summary>
public class AbpUowActionFilter : IAsyncActionFilter
{
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        if (!((ControllerActionDescriptor)context.ActionDescriptor).MethodInfo.IsDefined(typeof(UnitOfWorkAttribute)))
        {
            await next();
            return;
        }

        var dbContext = context.HttpContext.RequestServices.GetRequiredService<DbContext>();
        await using var transaction = await dbContext.Database.BeginTransactionAsync();
        if ((await next()).Exception == null)
        {
            await transaction.CommitAsync();
        }
    }
}

public class AbpExceptionFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        if (context.Exception is EntityNotFoundException)
        {
            context.Result = new NotFoundResult();
        }
        else if (context.Exception is AbpAuthorizationException)
        {
            context.Result = context.HttpContext.User.Identity?.IsAuthenticated == true ? new ForbidResult() : new ChallengeResult();
        }
    }
}

public class PermissionRequirement : IAuthorizationRequirement
{
    public string PermissionName { get; }

    public PermissionRequirement(string permissionName)
    {
        PermissionName = permissionName;
    }
}

/// <summary>
/// Every policy name that the options do not define is a permission name.
/// </summary>
public class PermissionPolicyProvider : DefaultAuthorizationPolicyProvider
{
    public PermissionPolicyProvider(IOptions<AuthorizationOptions> options)
        : base(options)
    {
    }

    public override async Task<AuthorizationPolicy> GetPolicyAsync(string policyName) =>
        await base.GetPolicyAsync(policyName)
        ?? new AuthorizationPolicyBuilder().AddRequirements(new PermissionRequirement(policyName)).Build();
}

public class PermissionRequirementHandler : AuthorizationHandler<PermissionRequirement>
{
    private readonly PermissionChecker _permissionChecker;

    public PermissionRequirementHandler(PermissionChecker permissionChecker)
    {
        _permissionChecker = permissionChecker;
    }

    protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionRequirement requirement)
    {
        if (await _permissionChecker.IsGrantedAsync(context.User, requirement.PermissionName))
        {
            context.Succeed(requirement);
        }
    }
}
