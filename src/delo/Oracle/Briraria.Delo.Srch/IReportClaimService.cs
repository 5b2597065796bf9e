/*
 * Asynchronous, cancellable contract for working with report claims. It covers status checks and
 * updates by id, lookups of today's and missed claims, and a per-claim acquire and release pair.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Srch.Models;

namespace Briraria.Delo.Srch;

public interface IReportClaimService
{
    Task<bool> ClaimComparisonAsync(ComprasionRequest request, CancellationToken cancellationToken);
    Task SetReportClaimNewStatusAsync(IReportClaim claim, ReportClaimWorkStatus statusCode, CancellationToken cancellationToken);
    /// <summary>
    /// The deleted and locked checks take a nullable id, while the personal check needs a value.
    /// </summary>
    Task<bool> IsReportClaimNotDeletedAsync(long? isn, CancellationToken cancellationToken);
    Task<bool> IsReportClaimPersonalAsync(long isn, CancellationToken cancellationToken);
    Task<bool> IsReportClaimNotLockedAsync(long? isn, CancellationToken cancellationToken);
    Task<IEnumerable<IReportClaim>> GetTodayClaimsAsync(CancellationToken cancellationToken);
    Task<List<IReportClaim>> GetMissedClaimsAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Paired with ReleaseClaimAsync for the same claim id.
    /// </summary>
    Task<bool> TryAcquireClaimAsync(long claimId, CancellationToken ct);
    Task ReleaseClaimAsync(long claimId, CancellationToken ct);
    Task<IReportClaim> GetClaimByIdAsync(long value, CancellationToken ct);
}
