/*
 * Abstract base for search processors. It holds the request parameters and the result control, and
 * leaves request loading and answer preparation to subclasses. Its helpers read request arguments
 * through the GetRequestParam delegate. Answer exposes ResultControl as an IResult.
 */
using System;
using System.Threading.Tasks;
using Briraria.Delo.Abstractions.Http;

namespace Briraria.Delo.Srch
{
    public abstract class ProtoSrchProcessor: ISrchProcessor, IPrepareData
    {
        /// <summary>
        /// GetArg calls this delegate directly, so it must be assigned before any argument helper
        /// runs.
        /// </summary>
        protected Func<string, string> GetRequestParam;

        public SrchReqParams SrchReqParams { get; set; }

        public Type SrchParamsType { get { return typeof(SrchReqParams); } }

        public IResult Answer { get { return ResultControl; } }

        public abstract Task LoadRequest(ISrchParams srchParams, Func<string, string> getRequestParam);

        public IViewResult ResultControl { get; set; }

        public abstract Task PrepareAnswerData(string method);

        protected int GetIntArg(string paramName, int defaultValue)
        {
            // A missing or non-integer argument yields defaultValue, because int.TryParse returns
            // false on null.
            if (!int.TryParse(GetArg(paramName), out var value))
                value = defaultValue;
            return value;
        }

        protected int? GetIntArgNull(string paramName)
        {
            return GetIntArgNull(paramName, null);
        }

        protected int? GetIntArgNull(string paramName, int? defaultValue)
        {
            if (!int.TryParse(GetArg(paramName), out var value))
                return defaultValue;
            return value;
        }

        protected string GetArg(string argName)
        {
            return GetRequestParam(argName);
        }
    }
}
