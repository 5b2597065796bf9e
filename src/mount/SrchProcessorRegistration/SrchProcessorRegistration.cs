/*
 * Copies the reports held in SrchMemoryStore into the data context as shared search requests
 * (Personal = 0) together with their criteria, and then links each request to a group. The group
 * and version numbers are read from the PARAMS text, from srch_group(n) and ver(n).
 * RegisterReportsInDb adds new requests, rewrites those whose stored version is lower, and leaves
 * the rest alone. AppendReportsToGroups skips reports that have no stored request, so registration
 * has to run first. Both methods match stored requests by SRCH_KIND_NAME.
 */
using System.Text.RegularExpressions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Srch.Models;

namespace Briraria.Delo.Srch.Mount
{
    /// <summary>
    /// Регистрирует в БД отчёты, запомненные AutoReg в SrchMemoryStore, и добавляет их в группы
    /// </summary>
    public class SrchProcessorRegistration : ISrchProcessorRegistration
    {
        private static readonly Regex _group = new(@"srch_group\((\d+)\)");
        private static readonly Regex _version = new(@"ver\((\d+)\)");

        private readonly SrchMemoryStore _store;
        private readonly IDataContext _context;

        public SrchProcessorRegistration(SrchMemoryStore store, IDataContext context)
        {
            _store = store;
            _context = context;
        }

        public List<Registered> GetSystemKnowReports()
        {
            return _store.GetAllRequests().Select(r => new Registered
            {
                SrchKindName = r.SRCH_KIND_NAME,
                RequestName = r.REQUEST_NAME,
                SrchGroup = Number(_group, r.PARAMS),
                Version = Number(_version, r.PARAMS),
                Params = r.PARAMS
            }).ToList();
        }

        public async Task<List<RegisteredStatus>> RegisterReportsInDb(User webUser, CancellationToken cts)
        {
            var statuses = new List<RegisteredStatus>();
            foreach (var report in _store.GetAllRequests())
            {
                var stored = await FindAsync(report.SRCH_KIND_NAME, cts);
                // Worked cases: nothing stored gives Added; stored ver(1) with report ver(2) gives
                // Updated; stored ver(2) with report ver(2) or ver(1) gives Unchanged, so a report
                // changed without raising its version leaves the database as it is.
                var result = stored == null ? RegistrationResult.Added
                    : Number(_version, stored.Params) < Number(_version, report.PARAMS) ? RegistrationResult.Updated
                    : RegistrationResult.Unchanged;
                if (result == RegistrationResult.Added)
                {
                    // The new key is one more than the largest IsnRequest, or 1 in an empty table;
                    // each added request is saved within its own iteration, so the next report's
                    // lookup already sees it and gets a higher key.
                    stored = new SrchRequest { IsnRequest = await NextIsnAsync(cts) };
                    _context.Add(stored);
                }
                if (result != RegistrationResult.Unchanged)
                {
                    stored.IsnUser = webUser.IsnUser;
                    stored.SrchKindName = report.SRCH_KIND_NAME;
                    stored.BaseControl = report.BASE_CONTROL;
                    stored.RequestName = report.REQUEST_NAME;
                    stored.UtilityKind = report.UTILITY_KIND;
                    stored.Params = report.PARAMS;
                    // Personal = 0 is what FindAsync looks for, so this row is found again on
                    // later runs.
                    stored.Personal = 0;
                    // All stored criteria of the request are removed and rebuilt from the report's
                    // SRCH_REQ_DESC_List, so criteria dropped from the report also leave the
                    // database.
                    foreach (var desc in await _context.SrchReqDescs.Where(d => d.IsnRequest == stored.IsnRequest).ToListAsync(cts))
                        _context.Remove(desc);
                    foreach (var desc in report.SRCH_REQ_DESC_List)
                        _context.Add(new SrchReqDesc { IsnRequest = stored.IsnRequest, CriteryName = desc.CRITERY_NAME, Value = desc.VALUE, DispValue = desc.DISP_VALUE });
                    await _context.SaveChangesAsync(cts);
                }
                // An Unchanged report is listed with the key of the row already stored.
                statuses.Add(new RegisteredStatus { SrchKindName = report.SRCH_KIND_NAME, IsnRequest = stored.IsnRequest, Result = result });
            }
            return statuses;
        }

        public async Task<ReportGroupAdded> AppendReportsToGroups(User webUser, CancellationToken cts)
        {
            var added = new ReportGroupAdded();
            // links holds the pairs handled in this call, so two reports with the same group and
            // request add only one row; the AnyAsync check covers pairs that earlier calls saved,
            // because the rows added here are saved only after the loop.
            var links = new HashSet<(long, long)>();
            foreach (var report in GetSystemKnowReports())
            {
                var stored = await FindAsync(report.SrchKindName, cts);
                if (stored == null || !links.Add((report.SrchGroup, stored.IsnRequest))
                    || await _context.SrchGroupRequests.AnyAsync(g => g.IsnGroup == report.SrchGroup && g.IsnRequest == stored.IsnRequest, cts))
                    continue;
                _context.Add(new SrchGroupRequest { IsnGroup = report.SrchGroup, IsnRequest = stored.IsnRequest });
                added.Added++;
            }
            await _context.SaveChangesAsync(cts);
            return added;
        }

        private async Task<SrchRequest> FindAsync(string srchKindName, CancellationToken cts)
        {
            // Only shared requests match; if several share a kind name, the first one returned is
            // used.
            return (SrchRequest)await _context.SrchRequests.FirstOrDefaultAsync(r => r.SrchKindName == srchKindName && r.Personal == 0, cts);
        }

        private async Task<long> NextIsnAsync(CancellationToken cts)
        {
            return (await _context.SrchRequests.Select(r => (long?)r.IsnRequest).MaxAsync(cts) ?? 0) + 1;
        }

        /// <summary>
        /// Text without the pattern, or null, gives 0, so a report with no ver(...) is never newer
        /// than a stored one. For example, "srch_group(12) ver(3)" gives 12 and 3, and digits
        /// beyond the range of long make long.Parse throw.
        /// </summary>
        private static long Number(Regex regex, string text)
        {
            var match = regex.Match(text ?? "");
            return match.Success ? long.Parse(match.Groups[1].Value) : 0;
        }
    }
}
