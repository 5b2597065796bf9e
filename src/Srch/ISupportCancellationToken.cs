/*
 * Declares a settable CancellationToken through which callers pass cancellation to implementers.
 */
using System.Threading;
using System.Xml.Serialization;

namespace Briraria.Delo.Srch.Srch
{
    public interface ISupportCancellationToken
    {
        CancellationToken CancellationToken { get; set; }
    }
}
