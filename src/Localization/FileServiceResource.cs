/*
 * Empty class with no members, used only as a type.
 */
namespace Pelmenia.Dash.FileService.Localization;

public class FileServiceResource
{
}
