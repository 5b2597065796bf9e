/*
 * Enforces rules on report claim and report result entities after a tracked change. For an added
 * claim it first confirms that report file storage settings can be read, then rejects a recurring
 * claim if a recurring claim is already stored for the same request. For a modified claim it
 * requires a personal request and a claim whose stored status is not in progress. Deleting a
 * result removes its file from disk. The queries read through the base class's DataContext, and
 * the storage check goes through IReportStorageService.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;
using Briraria.Delo.Srch.Reports;
using Briraria.Platform.Storage.Middleware;
using Briraria.Platform.Storage.Exceptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Srch;

public class ReportsMutation : BaseMutationLogic
{
    /// <summary>
    /// Lists the two entity interfaces that ApplyPostLogicAsync acts on; entries of any other type
    /// pass through it with no effect.
    /// </summary>
    public static readonly HashSet<Type> SupportedTypes = [typeof(IReportClaim), typeof(IReportResult)];

    private readonly IReportStorageService _storageService;

    public ReportsMutation(IServiceProvider serviceProvider, IMiddlewareContext context)
        : base(serviceProvider, context)
    {
        // GetRequiredService throws at construction if no IReportStorageService is registered.
        _storageService = serviceProvider.GetRequiredService<IReportStorageService>();
    }

    protected override async Task ApplyPostLogicAsync(EntityEntry entityEntry,
        CancellationToken cancellationToken = default)
    {
        if (entityEntry == null)
            return;

        var entityObject = entityEntry.Entity;

        if (entityObject is IReportClaim reportClaim)
        {
            if (entityEntry.State == EntityState.Added)
            {
                // Throws when the storage settings are absent, so an added claim fails here before
                // any recurrence check.
                await _storageService.ValidateFileStorageAsync();

                // A claim with the default frequency skips the lookup, so it is accepted even if a
                // recurring claim already exists for the same request.
                if (reportClaim.Frequency != default(ReportClaimFrequency) &&
                    await IsDelayedLaunchExist(reportClaim.IsnRequest))
                    throw new BusinessLogicException(
                        "Для выбранного отчета запланирован отложенный запуск с периодичностью, отличающейся от \"Однократно\".\nЕсли вы хотите создать запуск с другой периодичностью, измените или отмените существующий отложенный запуск.");

            }
            if(entityEntry.State == EntityState.Modified)
            {
                // The personal check runs before the in-progress check, so a non-personal request
                // reports that error first.
                if(await IsNotPersonalReport(reportClaim.IsnRequest))
                    throw new BusinessLogicException("Отчет не относится к личным. Фоновое формирование недоступно.");

                if (await IsReportClaimCurrentlyInProcess(reportClaim.IsnReportClaim))
                    throw new BusinessLogicException("Обновление параметров не доступно, запущен процесс формирования отчёта.");
            }
        }
        else if (entityObject is IReportResult reportResult)
        {
            if (entityEntry.State == EntityState.Deleted)
            {
                // File.Exists returns false for a null or missing path, so deleting a result whose
                // file is already gone does not throw.
                var filePath = reportResult.FilePath;

                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
        }
    }

    /// <summary>
    /// Returns true when no request with this id has Personal == 1, including when no such request
    /// exists at all.
    /// </summary>
    private async Task<bool> IsNotPersonalReport(long reportId)
    {
        return !await DataContext.SrchRequests.AsNoTracking()
            .AnyAsync(x => x.Personal == 1 && x.IsnRequest == reportId);
    }

    /// <summary>
    /// AnyAsync runs as a database query, so the status it reads is the stored one, not the
    /// modified value on the entry.
    /// </summary>
    private async Task<bool> IsReportClaimCurrentlyInProcess(long? reportId)
    {
        return await DataContext.ReportClaims
            .AnyAsync(x => x.IsnReportClaim == reportId && x.ReportStatus == (ReportClaimWorkStatus)(long)ClaimStatusesEnum.InProgress);
    }

    /// <summary>
    /// True when any stored claim for the same request has a non-default frequency.
    /// </summary>
    private async Task<bool> IsDelayedLaunchExist(long reportId)
    {
        return await DataContext.ReportClaims.AsNoTracking()
            .AnyAsync(x => x.IsnRequest == reportId && x.Frequency != default(ReportClaimFrequency));
    }

    protected override async Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default)
    {
    }
}
