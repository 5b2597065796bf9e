/*
 * Specializes the base query rights checker for report objects, built per user from the service
 * provider, and exposes a static set holding the two report interfaces.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;

namespace Briraria.Delo.Srch;

public class ReportsQueryRightsChecker : BaseQueryRightsChecker
{
    public ReportsQueryRightsChecker(
        IServiceProvider serviceProvider,
        User user)
        : base(serviceProvider, user)
    {
    }

    /// <summary>
    /// Returning true is the only behavior this class changes in the base checker.
    /// </summary>
    protected override bool SkipCheckRightsForMutation => true;

    public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>
    {
        typeof(IReportClaim),
        typeof(IReportResult)
    };
}
