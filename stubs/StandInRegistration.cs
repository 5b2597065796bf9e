// The host's registrations of the stand-ins in this folder (the Delo server makes these in the platform).
using Briraria.Delo.Abstractions.Compile;
using Briraria.Delo.Abstractions.Render;
using Briraria.Delo.Common;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.AppSettings;
using Briraria.Platform.DbDateTime;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Stubs;

public static class StandInRegistration
{
    public static IServiceCollection AddStandIns(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton(configuration);
        services.AddScoped<DataContext>();
        services.AddScoped<IDataContext>(sp => sp.GetRequiredService<DataContext>());
        services.AddScoped<IDbDateTime, DbDateTime>();
        services.AddSingleton<IAppSettingsService, AppSettingsService>();
        services.AddSingleton<EntityStore>();
        services.AddSingleton<SourceCodeProvider>();
        services.AddSingleton<RendererFactory>();
        services.AddScoped<WapiSes>();
        services.AddMemoryCache();
        return services;
    }
}
