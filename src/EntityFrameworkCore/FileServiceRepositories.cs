/*
 * EF Core repositories for the three entities, each keyed by long and working on
 * FileServiceDbContext; they add nothing to the generic repository and only make it available
 * under the project's own interfaces.
 */
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;

namespace Pelmenia.Dash.FileService.EntityFrameworkCore;

public class EfCoreFileBaseRepository : EfCoreRepository<FileServiceDbContext, FileBase, long>, IFileBaseRepository
{
    /// <summary>
    /// Taking the scoped FileServiceDbContext means that within one request, these repositories and
    /// the DbContext service registered by the EF Core module share one instance.
    /// </summary>
    public EfCoreFileBaseRepository(FileServiceDbContext dbContext)
        : base(dbContext)
    {
    }
}

public class EfCoreFileVersionRepository : EfCoreRepository<FileServiceDbContext, FileVersion, long>, IFileVersionRepository
{
    public EfCoreFileVersionRepository(FileServiceDbContext dbContext)
        : base(dbContext)
    {
    }
}

public class EfCoreFileCategoryRepository : EfCoreRepository<FileServiceDbContext, FileCategory, long>, IFileCategoryRepository
{
    public EfCoreFileCategoryRepository(FileServiceDbContext dbContext)
        : base(dbContext)
    {
    }
}
