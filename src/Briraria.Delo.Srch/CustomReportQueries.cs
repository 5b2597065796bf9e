/*
 * Exposes a GraphQL query field that hands a comparison request to the injected report claim
 * service, along with the request's cancellation token, and returns the service's boolean answer.
 */
using System.Threading.Tasks;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Srch.Models;
using Briraria.Platform.GraphQL.CustomResolving;
using Briraria.Platform.Storage.Middleware;

namespace Briraria.Delo.Srch;

[ApiClass(DataContextType = typeof(IDataContext))]
public class CustomReportQueries(IReportClaimService reportService)
{
    [Api(RequestType.Query, FieldName = "claimReportComparison", Description = "Проверить, есть ли уже в БД под отчет отложенный запуск, но с другими значениями параметров самих отчетов")]
    public async Task<bool> ClaimReportComparisonAsync(MiddlewareContextBase baseContext, ComprasionRequest request)
    {
        // The middleware context's cancellation token is passed on so that cancelling the request
        // reaches the service call.
        return await reportService.ClaimComparisonAsync(request, baseContext.CancellationToken);
    }
}
