// Stand-in for Briraria.Delo.Abstractions (DI, Http): the static service provider the host sets, and the
// answer a processor gives (IResult) with the output the host renders it to (IPumpWriter).
using System.Collections.Specialized;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Abstractions.DI
{
    public static class StaticServiceProvider
    {
        public static IServiceProvider ServiceProvider { get; set; }

        public static T GetService<T>() => ServiceProvider.GetService<T>();
    }
}

namespace Briraria.Delo.Abstractions.Http
{
    public interface IResponseHeaders
    {
        int StatusCode { get; }
        string ContentType { get; }
        NameValueCollection Headers { get; }
    }

    public class ResponseHeaders : IResponseHeaders
    {
        public int StatusCode { get; set; }
        public string ContentType { get; set; }
        public NameValueCollection Headers { get; set; } = new();

        public static IResponseHeaders Html200 { get; } = new ResponseHeaders { StatusCode = 200, ContentType = "text/html; charset=utf-8" };
    }

    /// <summary>One output, written as text or as bytes.</summary>
    public interface IPumpWriter
    {
        TextWriter TextWriter { get; }
        Stream Stream { get; }
    }

    public class PumpWriter : IPumpWriter
    {
        public PumpWriter(Stream stream)
        {
            Stream = stream;
            TextWriter = new StreamWriter(stream, leaveOpen: true) { AutoFlush = true };
        }

        public TextWriter TextWriter { get; }
        public Stream Stream { get; }
    }

    public interface IResult
    {
        IResponseHeaders ResultHeaders { get; }
        Task Render(IPumpWriter rw);
    }
}
