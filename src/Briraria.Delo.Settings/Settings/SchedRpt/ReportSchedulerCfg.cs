/*
 * Holds report scheduler settings: a delay in seconds and a UseSmb value.
 */
using Briraria.Platform.Settings.Abstractions;

namespace Briraria.Delo.Settings.SchedRpt
{
    public class ReportSchedulerCfg
    {
        public long DelayInSec { get; init; }

        public UseSmb UseSmb { get; init; }
    }
}
