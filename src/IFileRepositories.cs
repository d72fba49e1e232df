/*
 * Repository contracts for the three entities, each keyed by long, adding nothing to the generic
 * repository.
 */
using Volo.Abp.Domain.Repositories;

namespace Pelmenia.Dash.FileService;

public interface IFileBaseRepository : IRepository<FileBase, long>
{
}

public interface IFileVersionRepository : IRepository<FileVersion, long>
{
}

public interface IFileCategoryRepository : IRepository<FileCategory, long>
{
}
