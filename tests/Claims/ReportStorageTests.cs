/*
 * Checks the report storage service and StoragePathHelper against a sandboxed TestPlatform, whose
 * report root is its Folder plus mnt/reports. The first test follows one file from start to end:
 * it validates the storage and creates a per-user folder named by the user number. It then builds
 * the user's <guid>.json path, writes the file, measures, renames and deletes it, and finally
 * resolves a relative path through app settings. The second test shows ArgumentNullException, each
 * time with its own message, when storage settings are absent or when UseSmb:InstanceId of the
 * default scheduler config is set to smb2.
 */
using Briraria.Delo.Srch.Helpers;
using Briraria.Platform.AppSettings;
using Microsoft.Extensions.Configuration;

namespace Briraria.Delo.Srch.Tests.Claims;

public class ReportStorageTests
{
    [Fact]
    public async Task StorageFolderUserFoldersAndFiles()
    {
        using var platform = new TestPlatform();
        var storage = platform.Get<IReportStorageService>();
        var root = Path.Combine(platform.Folder, "mnt", "reports");

        // Validation runs before the root is read; the root must then equal the sandbox folder
        // joined with mnt and reports.
        await storage.ValidateFileStorageAsync();
        Assert.Equal(root, await storage.GetFileStorageDirectoryAsync());
        await storage.CreateUserFileStorageDirectoryIfNotExistAsync(7);
        Assert.True(Directory.Exists(Path.Combine(root, "7")));

        var guid = Guid.NewGuid();
        var file = StoragePathHelper.CreateFilePath(root, 7, guid);
        Assert.Equal(Path.Combine("7", $"{guid}.json"), StoragePathHelper.CreateUserFilePath(7, guid));
        File.WriteAllText(file, "12345");
        Assert.Equal(5, storage.GetFileSize(file));
        // The second rename targets a path the first one already moved away, so it must leave
        // done.json in place, as checked below.
        storage.RenameFileIfExists(file, "done.json");
        storage.RenameFileIfExists(file, "again.json");
        var renamed = Path.Combine(root, "7", "done.json");
        Assert.True(File.Exists(renamed));
        storage.DeleteIfExists(renamed);
        Assert.False(File.Exists(renamed));

        StoragePathHelper.EnsureUserDirectoryExists(root, 8);
        Assert.True(Directory.Exists(Path.Combine(root, "8")));
        // BuildFullPathAsync resolves the root from app settings and configuration itself and
        // joins the relative path as given, forward slash included.
        var full = await StoragePathHelper.BuildFullPathAsync(platform.Get<IAppSettingsService>(), platform.Get<IConfiguration>(), "8/x.json");
        Assert.Equal(Path.Combine(root, "8/x.json"), full);
        // An empty relative path yields an empty string, not the bare root.
        Assert.Equal("", await StoragePathHelper.BuildFullPathAsync(platform.Get<IAppSettingsService>(), platform.Get<IConfiguration>(), ""));
    }

    [Fact]
    public async Task ValidationFailsWithItsMessageWhenTheSettingsAreMissing()
    {
        using var platform = new TestPlatform(withStorageSettings: false);
        var storage = platform.Get<IReportStorageService>();
        var e = await Assert.ThrowsAsync<ArgumentNullException>(() => storage.ValidateFileStorageAsync());
        Assert.Equal("Ошибка получения настроек отчётов из APP_SETTINGS", e.Message);

        using var noSmb = new TestPlatform();
        var settings = noSmb.Get<IConfiguration>();
        // With the SMB instance id set, validation fails with the message about no upload
        // directory being assigned instead of the settings message, and BuildFullPathAsync also
        // throws.
        settings["AppSettings:ReportSchedulerCfg:Default:UseSmb:InstanceId"] = "smb2";
        e = await Assert.ThrowsAsync<ArgumentNullException>(() => noSmb.Get<IReportStorageService>().ValidateFileStorageAsync());
        Assert.Equal("Не назначен каталог для выгрузки данных", e.Message);
        await Assert.ThrowsAsync<ArgumentNullException>(() =>
            StoragePathHelper.BuildFullPathAsync(noSmb.Get<IAppSettingsService>(), settings, "x"));
    }
}
