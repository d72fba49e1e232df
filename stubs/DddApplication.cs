// Stand-in for Volo.Abp.Ddd.Application, which no registry here serves: the application service
// bases, the DTO base types and the module, with the members that the project calls.
using System.Linq.Dynamic.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Guids;
using Volo.Abp.Linq;
using Volo.Abp.Modularity;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.Application
{
    public class AbpDddApplicationModule : AbpModule
    {
        /// <summary>
        /// An application service that the container makes, by class or by interface, gets the
        /// service provider that its base-class services come from.
        /// </summary>
        public override void PostConfigureServices(ServiceConfigurationContext context)
        {
            var services = context.Services;
            for (var i = 0; i < services.Count; i++)
            {
                var descriptor = services[i];
                var type = descriptor.IsKeyedService ? null : descriptor.ImplementationType;
                if (type == null || !type.IsSubclassOf(typeof(ApplicationService)))
                {
                    continue;
                }

                services[i] = ServiceDescriptor.Describe(descriptor.ServiceType, provider =>
                {
                    var service = (ApplicationService)ActivatorUtilities.CreateInstance(provider, type);
                    service.LazyServiceProvider = provider.GetRequiredService<IAbpLazyServiceProvider>();
                    return service;
                }, descriptor.Lifetime);
            }
        }
    }
}

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService
    {
    }

    public abstract class ApplicationService : IApplicationService, ITransientDependency
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; }

        protected Type LocalizationResource { get; set; }

        protected Type ObjectMapperContext { get; set; }

        /// <summary>
        /// ObjectMapperContext is never consulted here and the plain IObjectMapper is always used,
        /// whereas ABP uses the mapper registered for that context when one is set.
        /// </summary>
        protected IObjectMapper ObjectMapper => LazyServiceProvider.LazyGetRequiredService<IObjectMapper>();

        protected AsyncQueryableExecuter AsyncExecuter => LazyServiceProvider.LazyGetRequiredService<AsyncQueryableExecuter>();

        protected SimpleGuidGenerator GuidGenerator => LazyServiceProvider.LazyGetRequiredService<SimpleGuidGenerator>();

        /// <summary>
        /// Asks the permission checker for the caller of the current request.
        /// </summary>
        protected async Task CheckPolicyAsync(string policyName)
        {
            var user = LazyServiceProvider.LazyGetRequiredService<IHttpContextAccessor>().HttpContext?.User;
            // A null or empty policy name is still passed to the checker here, whereas ABP returns
            // without any check for it.
            if (!await LazyServiceProvider.LazyGetRequiredService<PermissionChecker>().IsGrantedAsync(user, policyName))
            {
                throw new AbpAuthorizationException("Authorization failed! Given policy has not granted: " + policyName);
            }
        }
    }

    public abstract class CrudAppService<TEntity, TEntityDto, TKey, TGetListInput, TCreateInput, TUpdateInput>
        : ApplicationService
        where TEntity : Entity<TKey>
        where TGetListInput : PagedAndSortedResultRequestDto
    {
        protected IRepository<TEntity, TKey> Repository { get; }

        protected virtual string GetPolicyName { get; set; }
        protected virtual string GetListPolicyName { get; set; }
        protected virtual string CreatePolicyName { get; set; }
        protected virtual string UpdatePolicyName { get; set; }
        protected virtual string DeletePolicyName { get; set; }

        protected CrudAppService(IRepository<TEntity, TKey> repository)
        {
            Repository = repository;
        }

        public virtual async Task<TEntityDto> GetAsync(TKey id)
        {
            await CheckPolicyAsync(GetPolicyName);
            return ObjectMapper.Map<TEntity, TEntityDto>(await Repository.GetAsync(id));
        }

        /// <summary>
        /// One page, sorted by the Sorting text (such as "Name desc"), by id when it is empty.
        /// </summary>
        public virtual async Task<PagedResultDto<TEntityDto>> GetListAsync(TGetListInput input)
        {
            await CheckPolicyAsync(GetListPolicyName);
            var query = await Repository.GetQueryableAsync();
            var totalCount = await AsyncExecuter.CountAsync(query);
            query = string.IsNullOrWhiteSpace(input.Sorting) ? query.OrderBy(e => e.Id) : query.OrderBy(input.Sorting);
            var entities = await AsyncExecuter.ToListAsync(query.PageBy(input.SkipCount, input.MaxResultCount));
            return new PagedResultDto<TEntityDto>
            {
                TotalCount = totalCount,
                Items = ObjectMapper.Map<List<TEntity>, List<TEntityDto>>(entities)
            };
        }

        public virtual async Task<TEntityDto> CreateAsync(TCreateInput input)
        {
            await CheckPolicyAsync(CreatePolicyName);
            var entity = ObjectMapper.Map<TCreateInput, TEntity>(input);
            await Repository.InsertAsync(entity, autoSave: true);
            return ObjectMapper.Map<TEntity, TEntityDto>(entity);
        }

        public virtual async Task<TEntityDto> UpdateAsync(TKey id, TUpdateInput input)
        {
            await CheckPolicyAsync(UpdatePolicyName);
            var entity = await Repository.GetAsync(id);
            ObjectMapper.Map(input, entity);
            await Repository.UpdateAsync(entity, autoSave: true);
            return ObjectMapper.Map<TEntity, TEntityDto>(entity);
        }

        public virtual async Task DeleteAsync(TKey id)
        {
            await CheckPolicyAsync(DeletePolicyName);
            await Repository.DeleteAsync(id, autoSave: true);
        }
    }
}

namespace Volo.Abp.Application.Dtos
{
    public class EntityDto<TKey>
    {
        public TKey Id { get; set; }
    }

    public class PagedAndSortedResultRequestDto
    {
        public int SkipCount { get; set; }

        /// <summary>
        /// No upper bound is checked here, unlike ABP, which rejects a MaxResultCount above its
        /// configured maximum.
        /// </summary>
        public int MaxResultCount { get; set; } = 10;

        public string Sorting { get; set; }
    }

    public class PagedResultDto<T>
    {
        public long TotalCount { get; set; }

        public IReadOnlyList<T> Items { get; set; }
    }
}

namespace Volo.Abp.Linq
{
    /// <summary>
    /// Runs the application services' queries through EF Core's asynchronous operators.
    /// </summary>
    public class AsyncQueryableExecuter : ITransientDependency
    {
        public Task<List<T>> ToListAsync<T>(IQueryable<T> queryable) => queryable.ToListAsync();

        public Task<int> CountAsync<T>(IQueryable<T> queryable) => queryable.CountAsync();
    }
}

namespace Volo.Abp.Guids
{
    public class SimpleGuidGenerator : ITransientDependency
    {
        public Guid Create() => Guid.NewGuid();
    }
}
