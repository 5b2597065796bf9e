/*
 * Asynchronous contract that creates and updates report results, returning an IReportResult each
 * time.
 */
using Briraria.Delo.Platform.Storage.Model;

namespace Briraria.Delo.Srch;

public interface IReportResultService
{
    Task<IReportResult> CreateReportResultAsync(IReportResult result);
    Task<IReportResult> UpdateReportResultAsync(IReportResult result);
}
