/*
 * Handles report claims in the database. It checks that parameters submitted for a saved report
 * still match the stored request criteria, saves claim changes, answers existence, personal and
 * lock queries, and selects claims that are due to run. The scheduling queries use the database
 * clock from _dbDateTime, not the local clock. TryAcquireClaimAsync moves a claim into Work and
 * ReleaseClaimAsync moves it back to Wait, each with one set-based update, so a worker acquires a
 * claim before processing and releases it afterwards.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Srch.Helpers;
using Briraria.Delo.Srch.Models;
using Briraria.Platform.DbDateTime;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Srch
{
    public sealed class ReportClaimService : IReportClaimService
    {
        private readonly IDataContext _context;
        private readonly IDbDateTime _dbDateTime;

        public ReportClaimService(IDataContext context, IDbDateTime dbDateTime)
        {
            _context = context;
            _dbDateTime = dbDateTime;
        }

        /// <summary>
        /// Loads every stored criterion of the request without tracking. On a mismatch it throws
        /// instead of returning false, so true is the only value it returns.
        /// </summary>
        public async Task<bool> ClaimComparisonAsync(ComprasionRequest request, CancellationToken cancellationToken)
        {
            ObjectValidator.EnsureObjectIsNotNull(request, "Ошибка запроса сравнения параметров, пустая модель.");

            var dbParams = await _context.SrchReqDescs
                .AsNoTracking()
                .Where(x => x.IsnRequest == request.RequestId)
                .ToListAsync(cancellationToken);

            if (!AreParamsMatching(request.Params, dbParams))
            {
                throw new Exception("Для сохраняемого отчета обнаружен отложенный запуск. Следующее формирование отчета будет выполнено с измененными параметрами.");
            }

            return true;
        }
        
        /// <summary>
        /// Each stored criterion must have a request entry with the same name and an equal value.
        /// Request entries with no stored counterpart are ignored, so an empty stored list always
        /// matches. For example, stored {A=1} against request {A=1, B=2} gives true, and against
        /// request {A=2} gives false.
        /// </summary>
        private bool AreParamsMatching(List<ComprasionRequestParams> requestParams, List<ISrchReqDesc> dbParams)
        {
            foreach (var param in dbParams)
            {
                var match = requestParams.FirstOrDefault(p => p.CRITERY_NAME == param.CriteryName);
                if (match == null || param.Value != match.VALUE)
                {
                    return false;
                }
            }

            return true;
        }

        public async Task SetReportClaimNewMasterDataAsync(IReportClaim report, CancellationToken cancellationToken)
        {
            ObjectValidator.EnsureObjectIsNotNull(report, "Ошибка, не найдена заявка REPORT_CLAIM");

            // Attaches the claim if the context is not tracking it yet, so that the save writes
            // its changes.
            _context.EnsureTracked(report);
            await _context.SaveChangesAsync(cancellationToken);
        }

        public async Task SetReportClaimNewStatusAsync(IReportClaim claim, ReportClaimWorkStatus statusCode, CancellationToken cancellationToken)
        {
            _context.EnsureTracked(claim);
            claim.ReportStatus = statusCode;
            await _context.SaveChangesAsync(cancellationToken);
        }

        public async Task<bool> IsReportClaimNotDeletedAsync(long? isn, CancellationToken cancellationToken)
        {
            return await _context.ReportClaims.AnyAsync(x => x.IsnReportClaim == isn,cancellationToken);
        }

        public async Task<bool> IsReportClaimPersonalAsync(long isn, CancellationToken cancellationToken)
        {
            return await _context.SrchRequests.AnyAsync(x => x.IsnRequest == isn && x.Personal == 1, cancellationToken);
        }

        /// <summary>
        /// Picks claims whose start time has passed on the database clock and that have not run
        /// since that start, including claims that never ran. The termination date must be absent
        /// or still in the future.
        /// </summary>
        public async Task<List<IReportClaim>> GetMissedClaimsAsync(CancellationToken cancellationToken)
        {
            var databaseDateTime = await _dbDateTime.UtcNowAsync(cancellationToken);
            return await GetReportClaimBody()
                .Where(x => (x.LastExecDatetime == null || x.LastExecDatetime.Value < x.StartDatetime.Value) &&
                            x.StartDatetime.Value < databaseDateTime &&
                            (databaseDateTime < x.TerminationDate.Value || !x.TerminationDate.HasValue))
                .ToListAsync(cancellationToken);
        }

        public async Task<IEnumerable<IReportClaim>> GetTodayClaimsAsync(CancellationToken cancellationToken)
        {
            var databaseDateTime = await _dbDateTime.UtcNowAsync(cancellationToken);
            // Drops the seconds so the query matches claims starting on the current minute. At
            // 10:15:42 it matches a start of exactly 10:15:00.
            var databaseDateTimeWithoutSeconds = new DateTime(databaseDateTime.Year, databaseDateTime.Month,
                    databaseDateTime.Day, databaseDateTime.Hour, databaseDateTime.Minute, 0)
                .SpecifyToUtcKind();
            return await GetReportClaimBody()
                .Where(x => x.StartDatetime.Value == databaseDateTimeWithoutSeconds)
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Returns false only for an existing claim in Work status. An unknown id counts as not
        /// locked.
        /// </summary>
        public async Task<bool> IsReportClaimNotLockedAsync(long? isn, CancellationToken cancellationToken)
        {
            return !await _context.ReportClaims
                .AnyAsync(x => x.IsnReportClaim == isn && x.ReportStatus == ReportClaimWorkStatus.Work,
                    cancellationToken);
        }

        public async Task<bool> TryAcquireClaimAsync(long claimId, CancellationToken ct)
        {
            // The status filter and the update run as one statement. If two workers race, only one
            // changes the row and sees one affected row. A missing id, or a claim already in Work,
            // gives false.
            var affected = await _context.ReportClaims
                .Where(c => c.IsnReportClaim == claimId && c.ReportStatus != ReportClaimWorkStatus.Work)
                .ExecuteUpdateAsync(set => set
                        .SetProperty(c => c.ReportStatus, ReportClaimWorkStatus.Work),
                    ct);

            return affected == 1;
        }

        public async Task ReleaseClaimAsync(long claimId, CancellationToken ct)
        {
            // Only a claim currently in Work is reset to Wait. In any other case no row changes
            // and no error is raised.
            await _context.ReportClaims
                .Where(c => c.IsnReportClaim == claimId && c.ReportStatus == ReportClaimWorkStatus.Work)
                .ExecuteUpdateAsync(set => set
                        .SetProperty(c => c.ReportStatus, ReportClaimWorkStatus.Wait),
                    ct);
        }

        public Task<IReportClaim?> GetClaimByIdAsync(long claimId, CancellationToken ct)
        {
            // Read-only load that includes the search request, which the split query fetches as a
            // separate SQL query. Returns null when no claim has this id.
            return _context.ReportClaims
                .AsNoTracking()
                .Include(x => x.SrchRequest)
                .AsSplitQuery()
                .FirstOrDefaultAsync(x => x.IsnReportClaim == claimId, ct);
        }

        private IQueryable<IReportClaim> GetReportClaimBody()
        {
            // Tracked base query shared by both scheduling lookups. It leaves out claims whose
            // status is None.
            return _context.ReportClaims
                .Include(x => x.SrchRequest)
                .AsSplitQuery()
                .Where(x => x.ReportStatus != ReportClaimWorkStatus.None);
        }
    }
}
