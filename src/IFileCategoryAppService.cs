/*
 * Category service contract; it declares no members of its own.
 */
using Volo.Abp.Application.Services;

namespace Pelmenia.Dash.FileService;

public interface IFileCategoryAppService : IApplicationService
{
}
