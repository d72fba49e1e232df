// Stand-in for Volo.Abp.Authorization, which no registry here serves: the permission options, the
// value provider base and the checker that asks the registered value providers.
using System.Security.Claims;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.Collections;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Authorization
{
    public class AbpAuthorizationException : Exception
    {
        public AbpAuthorizationException(string message)
            : base(message)
        {
        }
    }
}

namespace Volo.Abp.Authorization.Permissions
{
    public class AbpPermissionOptions
    {
        public ITypeList<PermissionValueProvider> ValueProviders { get; } = new TypeList<PermissionValueProvider>();
    }

    public enum PermissionGrantResult
    {
        Undefined,
        Granted
    }

    public class PermissionValueCheckContext
    {
        public string PermissionName { get; }

        public ClaimsPrincipal Principal { get; }

        public PermissionValueCheckContext(string permissionName, ClaimsPrincipal principal)
        {
            PermissionName = permissionName;
            Principal = principal;
        }
    }

    public abstract class PermissionValueProvider
    {
        public abstract Task<PermissionGrantResult> CheckAsync(PermissionValueCheckContext context);
    }

    /// <summary>
    /// Both the [Authorize("name")] attributes and the CRUD policy checks end here: a permission
    /// is granted when a registered value provider grants it, and refused otherwise.
    /// </summary>
    public class PermissionChecker : ITransientDependency
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly AbpPermissionOptions _options;

        public PermissionChecker(IServiceProvider serviceProvider, IOptions<AbpPermissionOptions> options)
        {
            _serviceProvider = serviceProvider;
            _options = options.Value;
        }

        public async Task<bool> IsGrantedAsync(ClaimsPrincipal principal, string permissionName)
        {
            var context = new PermissionValueCheckContext(permissionName, principal);
            foreach (var type in _options.ValueProviders)
            {
                var provider = (PermissionValueProvider)ActivatorUtilities.GetServiceOrCreateInstance(_serviceProvider, type);
                if (await provider.CheckAsync(context) == PermissionGrantResult.Granted)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
