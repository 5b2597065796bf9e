/*
 * Runs a search processor method with request parameters, either writing output to an IPumpWriter
 * or, in GetAnswer, naming the processor by string. Every call is asynchronous and takes a
 * CancellationToken. One RenderToPumpWr overload adds a userIsn, which GetAnswer requires.
 */
using System.Threading;
using System.Threading.Tasks;

using Briraria.Delo.Abstractions.Http;
using Briraria.Delo96.Api.Entities;

namespace Briraria.Delo.Srch
{
    public interface ISrchRenderService
    {
        Task<IResult> RenderToPumpWr(ISrchProcessor srchProcessor, string method, SrchReqParams srp, IPumpWriter pumpWr, CancellationToken cancellationToken);
        Task<IResult> RenderToPumpWr(ISrchProcessor srchProcessor, string method, SrchReqParams srp, long userIsn, IPumpWriter pumpWr, CancellationToken cancellationToken);
        Task<IResult> GetAnswer(string processor, string method, SrchReqParams srp, long userIsn, CancellationToken cancellationToken);
    }
}
