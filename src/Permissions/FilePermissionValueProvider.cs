using Volo.Abp.Authorization.Permissions;

namespace Pelmenia.Dash.FileService.Permissions;

/// <summary>
/// Grants a permission that the caller carries as a "permission" claim, which the sign-in service
/// puts in the caller's token; any other stays undefined.
/// </summary>
public class FilePermissionValueProvider : PermissionValueProvider
{
    public override Task<PermissionGrantResult> CheckAsync(PermissionValueCheckContext context)
    {
        return Task.FromResult(context.Principal?.HasClaim("permission", context.PermissionName) == true
            ? PermissionGrantResult.Granted
            : PermissionGrantResult.Undefined);
    }
}
