using System.Threading.Tasks;

namespace Briraria.Delo.Srch;

public interface IReportStorageService
{
    Task ValidateFileStorageAsync();

    Task<string> GetFileStorageDirectoryAsync(long userId = -99999);

    /// <summary>
    /// Creates a user file storage directory if it does not already exist.
    /// </summary>
    /// <param name="userId">The IsnUser of the user.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task CreateUserFileStorageDirectoryIfNotExistAsync(long userId);

    void RenameFileIfExists(string filePath, string newFileName);

    long GetFileSize(string filePath);

    void DeleteIfExists(string filePath);
}
