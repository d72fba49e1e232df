// Stand-in for Volo.Abp.Ddd.Domain, Volo.Abp.EntityFrameworkCore and Volo.Abp.Uow, which no
// registry here serves: entity bases, the repository with the calls that the services make, its
// EF Core implementation and the unit-of-work attribute.
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;

namespace Volo.Abp.Domain.Entities
{
    public abstract class Entity<TKey>
    {
        public virtual TKey Id { get; protected set; }
    }

    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(Type entityType, object id)
            : base($"There is no such an entity. Entity type: {entityType.FullName}, id: {id}")
        {
        }
    }
}

namespace Volo.Abp.Domain.Entities.Auditing
{
    /// <summary>
    /// Unlike ABP's FullAuditedEntity, this class implements none of ABP's auditing or soft-delete
    /// interfaces; its audit fields are plain settable properties.
    /// </summary>
    public abstract class FullAuditedEntity<TKey> : Entity<TKey>
    {
        public DateTime CreationTime { get; set; }
        public Guid? CreatorId { get; set; }
        public DateTime? LastModificationTime { get; set; }
        public Guid? LastModifierId { get; set; }
        public bool IsDeleted { get; set; }
        public Guid? DeleterId { get; set; }
        public DateTime? DeletionTime { get; set; }
    }
}

namespace Volo.Abp.Domain.Repositories
{
    /// <summary>
    /// Each call saves its changes at once, whatever autoSave says; a [UnitOfWork] method's calls
    /// share one transaction.
    /// </summary>
    public interface IRepository<TEntity, TKey> where TEntity : Entity<TKey>
    {
        Task<IQueryable<TEntity>> GetQueryableAsync();

        /// <exception cref="EntityNotFoundException">No entity has the id.</exception>
        Task<TEntity> GetAsync(TKey id);

        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate);

        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false);

        Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false);

        Task DeleteAsync(TKey id, bool autoSave = false);

        Task DeleteManyAsync(IEnumerable<TKey> ids, bool autoSave = false);
    }
}

namespace Volo.Abp.Domain.Repositories.EntityFrameworkCore
{
    public abstract class EfCoreRepository<TDbContext, TEntity, TKey> : IRepository<TEntity, TKey>, ITransientDependency
        where TDbContext : DbContext
        where TEntity : Entity<TKey>
    {
        private readonly TDbContext _dbContext;

        /// <summary>
        /// Takes the DbContext itself, where ABP's EfCoreRepository takes an IDbContextProvider and
        /// asks it for the current context.
        /// </summary>
        protected EfCoreRepository(TDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        private DbSet<TEntity> DbSet => _dbContext.Set<TEntity>();

        public Task<IQueryable<TEntity>> GetQueryableAsync() => Task.FromResult<IQueryable<TEntity>>(DbSet);

        public async Task<TEntity> GetAsync(TKey id) =>
            await DbSet.FindAsync(id) ?? throw new EntityNotFoundException(typeof(TEntity), id);

        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate) => DbSet.Where(predicate).ToListAsync();

        public async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false)
        {
            DbSet.Add(entity);
            await _dbContext.SaveChangesAsync();
            return entity;
        }

        public async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false)
        {
            DbSet.Update(entity);
            await _dbContext.SaveChangesAsync();
            return entity;
        }

        public async Task DeleteAsync(TKey id, bool autoSave = false)
        {
            var entity = await DbSet.FindAsync(id);
            if (entity != null)
            {
                DbSet.Remove(entity);
                await _dbContext.SaveChangesAsync();
            }
        }

        public async Task DeleteManyAsync(IEnumerable<TKey> ids, bool autoSave = false)
        {
            DbSet.RemoveRange(await DbSet.Where(e => ids.Contains(e.Id)).ToListAsync());
            await _dbContext.SaveChangesAsync();
        }
    }
}

namespace Volo.Abp.Uow
{
    /// <summary>
    /// The method runs in one transaction that commits only when it returns normally.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class UnitOfWorkAttribute : Attribute
    {
    }
}
