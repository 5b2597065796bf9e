/*
 * Extension methods that register the search and report services with the dependency injection
 * container, each returning the same collection so calls can chain. Factories, the templates
 * manager and the memory store are singletons shared for the container's lifetime, while processor
 * registration, rendering and the report services are transient and built anew on each resolution.
 */
using Briraria.Delo.Platform;
using Briraria.Delo.Platform.Storage.Services;
using Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;
using Briraria.Delo.Srch.Mount;
using Briraria.Platform.GraphQL.Services.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Srch;

public static class ServicesRegistration
{
    public static IServiceCollection ConfigureSrchServices(this IServiceCollection services)
    {
        services.AddSingleton<SrchFactory>();
        services.AddSingleton<TemplatesManager>();
        services.AddSingleton<SrchViewFactory>();
        services.AddTransient<ISrchProcessorRegistration, SrchProcessorRegistration>();
        // A singleton, so whatever this store holds is kept across requests and shared by every
        // consumer.
        services.AddSingleton<SrchMemoryStore>();
        services.AddTransient<ISrchRenderService, SrchRenderService>();
        return services;
    }

    public static IServiceCollection ConfigureReportServices(this IServiceCollection services)
    {
        services.AddTransient<IReportClaimService, ReportClaimService>();
        services.AddTransient<IReportResultService, ReportResultService>();
        services.AddGraphQLCustomApi<CustomReportQueries>();
        services.AddTransient<IReportStorageService, ReportStorageService>();
        services.AddSingleton<Briraria.Delo.Platform.Storage.Services.Logic.IMutationLogicMapPart, MutationLogicMapPartReports>();
        services.AddSingleton<Briraria.Delo.Platform.Storage.Services.Rights.IQueryRightsCheckerMapPart, QueryRightsCheckerMapPartReports>();
        return services;
    }
}
