/*
 * Exposes one mutation map entry that pairs the types in ReportsMutation.SupportedTypes with the
 * ReportsMutation type.
 */
using Briraria.Delo.Platform.Storage.Services.Logic;
using Briraria.Platform.Storage;

namespace Briraria.Delo.Srch;

public class MutationLogicMapPartReports : IMutationLogicMapPart
{
    public IReadOnlyList<MutationLogicMapPartItem> SupportedTypes => _supportedTypes;

  
    /// <summary>
    /// Shared by all instances; its lambda ignores its argument and always returns
    /// typeof(ReportsMutation).
    /// </summary>
    private static readonly List<MutationLogicMapPartItem> _supportedTypes =
        new()
        {
            new MutationLogicMapPartItem(
                _ => typeof(ReportsMutation),
                ReportsMutation.SupportedTypes
            )
        };
}
