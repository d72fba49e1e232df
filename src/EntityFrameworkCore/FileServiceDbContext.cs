/*
 * EF Core context with one table set each for files, their versions and categories; its options,
 * such as the SQLite provider, come from its registration.
 */
using Microsoft.EntityFrameworkCore;

namespace Pelmenia.Dash.FileService.EntityFrameworkCore;

public class FileServiceDbContext : DbContext
{
    public DbSet<FileBase> Files { get; set; }
    public DbSet<FileVersion> FileVersions { get; set; }
    public DbSet<FileCategory> FileCategories { get; set; }

    public FileServiceDbContext(DbContextOptions<FileServiceDbContext> options)
        : base(options)
    {
    }
}
