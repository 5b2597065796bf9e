/*
 * Exposes one rights-checker map entry that builds a ReportsQueryRightsChecker from a provider and
 * a user for the types in ReportsQueryRightsChecker.SupportedTypes.
 */
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Rights;

namespace Briraria.Delo.Srch;

public class QueryRightsCheckerMapPartReports : IQueryRightsCheckerMapPart
{
    public IReadOnlyList<QueryRightsCheckerMapPartItem> SupportedTypes => _supportedTypes;

    /// <summary>
    /// Shared by all instances, though each factory call creates a new checker.
    /// </summary>
    private static readonly List<QueryRightsCheckerMapPartItem> _supportedTypes =
        new()
        {
            new QueryRightsCheckerMapPartItem(
                (provider, user) => new ReportsQueryRightsChecker(provider, user),
                ReportsQueryRightsChecker.SupportedTypes
            )
        };
}
