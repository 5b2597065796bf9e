/*
 * A result that also prepares data, and that exposes its SearchArguments through Args.
 */
using Briraria.Delo.Abstractions.Http;
using Briraria.Delo.Common;

namespace Briraria.Delo.Srch
{
    public interface IViewResult : IResult, IPrepareData
    {
        SearchArguments Args { get; }
    }
}
