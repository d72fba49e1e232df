// Stand-in for Volo.Abp.AutoMapper and Volo.Abp.ObjectMapping, which no registry here serves:
// the object mapper and the map options, handing on to AutoMapper 14.
using System.Linq.Expressions;
using System.Reflection;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Modularity;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);

        TDestination Map<TSource, TDestination>(TSource source, TDestination destination);
    }
}

namespace Volo.Abp.AutoMapper
{
    public class AbpAutoMapperOptions
    {
        public List<Assembly> Assemblies { get; } = new();

        public bool Validate { get; private set; }

        /// <summary>
        /// Adds the profiles of the module's assembly; with validate, every destination member
        /// must be mapped or ignored, or the start fails.
        /// </summary>
        public void AddMaps<TModule>(bool validate = false)
        {
            Assemblies.Add(typeof(TModule).Assembly);
            // One flag covers all added assemblies here, unlike ABP, which validates only the
            // profiles of the modules that were added with validate.
            Validate |= validate;
        }
    }

    public class AbpAutoMapperModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddSingleton(provider =>
            {
                var options = provider.GetRequiredService<IOptions<AbpAutoMapperOptions>>().Value;
                var configuration = new MapperConfiguration(expression => expression.AddMaps(options.Assemblies));
                if (options.Validate)
                {
                    configuration.AssertConfigurationIsValid();
                }
                return configuration.CreateMapper();
            });
        }

        /// <summary>
        /// Builds, and so validates, the maps at start.
        /// </summary>
        public override void OnApplicationInitialization(ApplicationInitializationContext context)
        {
            context.ServiceProvider.GetRequiredService<IMapper>();
        }
    }

    public class AutoMapperObjectMapper : IObjectMapper
    {
        private readonly IMapper _mapper;

        public AutoMapperObjectMapper(IMapper mapper)
        {
            _mapper = mapper;
        }

        public TDestination Map<TSource, TDestination>(TSource source) => _mapper.Map<TSource, TDestination>(source);

        public TDestination Map<TSource, TDestination>(TSource source, TDestination destination) => _mapper.Map(source, destination);
    }

    public static class AbpAutoMapperExtensions
    {
        /// <summary>
        /// The context type is ignored and only the plain IObjectMapper is registered, unlike ABP,
        /// which registers a mapper for that context.
        /// </summary>
        public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services) =>
            services.AddTransient<IObjectMapper, AutoMapperObjectMapper>();

        public static IMappingExpression<TSource, TDestination> Ignore<TSource, TDestination, TMember>(
            this IMappingExpression<TSource, TDestination> expression, Expression<Func<TDestination, TMember>> member) =>
            expression.ForMember(member, options => options.Ignore());

        public static IMappingExpression<TSource, TDestination> IgnoreFullAuditedObjectProperties<TSource, TDestination>(
            this IMappingExpression<TSource, TDestination> expression)
        {
            // DeclaredOnly takes only the members declared on FullAuditedEntity<> itself, whereas
            // ABP's extension also ignores the creation and modification audit members.
            foreach (var property in typeof(FullAuditedEntity<>).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                expression.ForMember(property.Name, options => options.Ignore());
            }
            return expression;
        }
    }
}
