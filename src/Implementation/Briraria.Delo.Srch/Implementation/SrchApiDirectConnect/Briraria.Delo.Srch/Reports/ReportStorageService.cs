/*
 * Works out where report files are stored and performs simple file operations on them. It reads
 * the report scheduler settings from the "Default" instance, then reads the SMB settings from the
 * instance that those settings name. It combines the two into a base path that depends on the
 * operating system, and can add a per-user subfolder. ValidateFileStorageAsync does the same two
 * lookups only for their not-null checks, and CreateUserFileStorageDirectoryIfNotExistAsync builds
 * the per-user path and creates it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Briraria.Delo.Settings.SchedRpt;
using Briraria.Delo.Srch.Helpers;
using Briraria.Platform.AppSettings;
using Briraria.Platform.Settings.Abstractions;
using Microsoft.Extensions.Configuration;

namespace Briraria.Delo.Srch;

public class ReportStorageService : IReportStorageService
{
    private readonly IAppSettingsService _appSettings;
    private readonly IConfiguration _configuration;

    public ReportStorageService(IAppSettingsService appSettings, IConfiguration configuration)
    {
        _appSettings = appSettings;
        _configuration = configuration;
    }

    public async Task<string> GetFileStorageDirectoryAsync(long userId = -99999)
    {
        var reportSchedCfg = await GetConfigurationAsync<ReportSchedulerCfg>("Ошибка получения настроек отчётов из APP_SETTINGS");
        var smbCfg = await GetConfigurationAsync<SmbCfg>("Ошибка получения настроек SmbCfg из APP_SETTINGS", reportSchedCfg.UseSmb.InstanceId);

        var storagePath = GetStoragePath(smbCfg, reportSchedCfg);

        // With the default -99999 the base path is returned unchanged; a userId of 42 returns the
        // base path with a "42" subfolder.
        if (userId != -99999)
        {
            storagePath = Path.Combine(storagePath, userId.ToString());
        }

        return storagePath;
    }

    public async Task ValidateFileStorageAsync()
    {
        var reportSchedCfg = await GetConfigurationAsync<ReportSchedulerCfg>("Ошибка получения настроек отчётов из APP_SETTINGS");
        // The result is discarded; only the not-null check matters here, and it uses a different
        // message from GetFileStorageDirectoryAsync.
        await GetConfigurationAsync<SmbCfg>("Не назначен каталог для выгрузки данных", reportSchedCfg.UseSmb.InstanceId);
    }

    public long GetFileSize(string filePath)
    {
        // FileInfo.Length throws FileNotFoundException when the file does not exist.
        return new FileInfo(filePath).Length;
    }

    public void RenameFileIfExists(string filePath, string newFileName)
    {
        // A missing source file is ignored silently; the new name stays in the same directory, and
        // File.Move throws if that target already exists.
        if (File.Exists(filePath))
        {
            var directory = Path.GetDirectoryName(filePath);
            var newFilePath = Path.Combine(directory, newFileName);

            File.Move(filePath, newFilePath);
        }
    }

    private async Task<T> GetConfigurationAsync<T>(string errorMessage, string instanceId = null) where T : class, new()
    {
        // When instanceId is null, the settings are read from the "Default" instance.
        var config = instanceId == null
            ? await _appSettings.GetAsync<T>("Default")
            : await _appSettings.GetAsync<T>(instanceId);

        ObjectValidator.EnsureObjectIsNotNull(config, errorMessage);

        return config;
    }

    private string GetStoragePath(SmbCfg smbCfg, ReportSchedulerCfg schedRptCfg)
    {
        // On Linux, a value of "/var/app" with mount "share" and directory "reports" gives
        // "/var/app/share/reports"; on other systems SmbCfg.StoragePath takes the place of the
        // first two parts.
        if (OperatingSystem.IsLinux())
        {
            var baseVarDirPath = _configuration.GetValue<string>("Briraria:BaseVarDirPath");

            return Path.Combine(baseVarDirPath, smbCfg.MountName, schedRptCfg.UseSmb.Directory);
        }

        return Path.Combine(smbCfg.StoragePath, schedRptCfg.UseSmb.Directory);
    }

    private void EnsureDirectoryExists(string storagePath)
    {
        // CreateDirectory creates any missing parent folders and does nothing when the folder
        // already exists.
        Directory.CreateDirectory(storagePath);
    }

    public async Task CreateUserFileStorageDirectoryIfNotExistAsync(long userId)
    {
        var storagePath = await GetFileStorageDirectoryAsync(userId);

        EnsureDirectoryExists(storagePath);
    }

    public void DeleteIfExists(string filePath)
    {
        File.Delete(filePath);
    }
}
