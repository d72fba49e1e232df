/*
 * Permission names for files; Create and Delete extend the base, giving
 * "FileService.FileBase.Create" and "FileService.FileBase.Delete".
 */
namespace Pelmenia.Dash.FileService.Permissions;

public static class FileServicePermissions
{
    public static class FileBase
    {
        public const string Default = "FileService.FileBase";
        public const string Create = Default + ".Create";
        public const string Delete = Default + ".Delete";
    }
}
