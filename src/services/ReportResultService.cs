/*
 * Persists report results through the data context: create marks the object as added, update makes
 * sure the context tracks it, and both save at once and hand back the same instance. Null input is
 * rejected by the validator before the context is touched.
 */
using Briraria.Delo.Platform.Storage.Extensions;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Srch.Helpers;

namespace Briraria.Delo.Srch
{
    public sealed class ReportResultService : IReportResultService
    {
        private readonly IDataContext _context;

        public ReportResultService(IDataContext context)
        {
            _context = context;
        }

        public async Task<IReportResult> CreateReportResultAsync(IReportResult result)
        {
            ObjectValidator.EnsureObjectIsNotNull(result,"result was Null.");
            
            _context.SetAddedState(result);
            await _context.SaveChangesAsync();

            return result;
        }

        public async Task<IReportResult> UpdateReportResultAsync(IReportResult result)
        {
            ObjectValidator.EnsureObjectIsNotNull(result,"result was Null.");

            _context.EnsureTracked(result);
            await _context.SaveChangesAsync();

            return result;
        }
    }
}
