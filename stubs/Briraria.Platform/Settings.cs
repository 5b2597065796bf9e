// Stand-in for Briraria.Platform.AppSettings / Settings.Abstractions / DbDateTime: settings sections read
// from configuration ("AppSettings:<type name>:<instance id>") and the database clock.
using Briraria.Delo.Platform.Storage.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace Briraria.Platform.Settings.Abstractions
{
    public class UseSmb
    {
        public string InstanceId { get; set; }
        public string Directory { get; set; }
    }

    public class SmbCfg
    {
        public string MountName { get; set; }
        public string StoragePath { get; set; }
    }
}

namespace Briraria.Platform.AppSettings
{
    public interface IAppSettingsService
    {
        Task<T> GetAsync<T>(string instanceId) where T : class, new();
    }

    public class AppSettingsService(IConfiguration configuration) : IAppSettingsService
    {
        public Task<T> GetAsync<T>(string instanceId) where T : class, new()
        {
            var section = configuration.GetSection($"AppSettings:{typeof(T).Name}:{instanceId}");
            return Task.FromResult(section.Exists() ? section.Get<T>() : null);
        }
    }
}

namespace Briraria.Platform.DbDateTime
{
    public interface IDbDateTime
    {
        Task<DateTime> UtcNowAsync(CancellationToken cancellationToken = default);
    }

    public class DbDateTime(IDataContext context) : IDbDateTime
    {
        public async Task<DateTime> UtcNowAsync(CancellationToken cancellationToken = default)
        {
            var now = await context.Database.SqlQueryRaw<DateTime>("SELECT CURRENT_TIMESTAMP AS \"Value\"").SingleAsync(cancellationToken);
            return DateTime.SpecifyKind(now, DateTimeKind.Utc);
        }
    }
}
