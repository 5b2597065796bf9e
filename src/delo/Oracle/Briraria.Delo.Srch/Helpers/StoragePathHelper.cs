using Briraria.Delo.Settings.SchedRpt;
using Microsoft.Extensions.Configuration;

namespace Briraria.Delo.Srch.Helpers;

public static class StoragePathHelper
{
    /// <summary>
    /// Создает полный путь к файлу
    /// </summary>
    /// <param name="basePath">Базовый путь в хранилище</param>
    /// <param name="userId">ID пользователя</param>
    /// <param name="fileGuid">GUID файла</param>
    /// <returns>Полный относительный путь к файлу</returns>
    public static string CreateFilePath(string basePath, long userId, Guid fileGuid)
    {
        return Path.Combine(basePath, $"{userId}", $"{fileGuid}.json");
    }

    public static string CreateUserFilePath(long userId, Guid fileGuid)
    {
        return Path.Combine($"{userId}", $"{fileGuid}.json");
    }

    /// <summary>
    /// Создает директорию для пользователя, если она не существует
    /// </summary>
    /// <param name="basePath">Базовый путь в хранилище</param>
    /// <param name="userId">ID пользователя</param>
    public static void EnsureUserDirectoryExists(string basePath, long userId)
    {
        string userDir = Path.Combine(basePath, $"{userId}");
        
        if (!Directory.Exists(userDir))
        {
            Directory.CreateDirectory(userDir);
        }
    }

    /// <summary>
    /// Создает директорию для пользователя, если она не существует
    /// </summary>
    public static void EnsureUserDirectoryExists(string path)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }

    /// <summary>
    /// Строит полный путь из относительного
    /// </summary>
    public static async Task<string> BuildFullPathAsync(Briraria.Platform.AppSettings.IAppSettingsService  appSettingsService, Microsoft.Extensions.Configuration.IConfiguration configuration, string relativePath)
    {
        if (string.IsNullOrEmpty(relativePath))
        {
            return string.Empty;
        }

        // Получаем конфигурацию один раз
        var reportCfg = await appSettingsService.GetAsync<ReportSchedulerCfg>("Default");
        var smbCfg = await appSettingsService.GetAsync<Briraria.Platform.Settings.Abstractions.SmbCfg>(reportCfg.UseSmb.InstanceId);

        if (smbCfg == null)
        {
            throw new ArgumentNullException("Отсутствует конфигурация SmbCfg");
        }

        // Строим полный путь
        if (OperatingSystem.IsLinux())
        {
            var varPath = configuration.GetValue<string>("Briraria:BaseVarDirPath");
            return Path.Combine(varPath, smbCfg.MountName, reportCfg.UseSmb.Directory, relativePath);
        }
        else
        {
            return Path.Combine(smbCfg.StoragePath, reportCfg.UseSmb.Directory, relativePath);
        }
    }
}
