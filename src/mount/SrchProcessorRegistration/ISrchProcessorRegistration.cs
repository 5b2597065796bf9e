/*
 * Lists the reports known to the system. For a given User, it registers them in the database and
 * appends them to report groups, asynchronously and with cancellation, returning per-report
 * statuses or the groups added.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Srch.Models;


namespace Briraria.Delo.Srch.Mount
{
    public interface ISrchProcessorRegistration
    {
        List<Registered> GetSystemKnowReports();
        Task<List<RegisteredStatus>> RegisterReportsInDb(User webUser, CancellationToken cts);
        Task<ReportGroupAdded> AppendReportsToGroups(User webUser, CancellationToken cts);
    }
}
