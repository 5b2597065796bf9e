/*
 * Checks how ISrchRenderService finds a processor by name: by registered type name, by full type
 * name, by factory key, or by a .cshtml source compiled from the platform folder. It then runs the
 * processor as a given user, writes to an answer or a PumpWriter and honours cancellation.
 */
using System.Text;
using Briraria.Delo.Abstractions.Http;
using Briraria.Delo.Common;
using Briraria.Delo.Srch.Mount;
using Briraria.Delo.Srch.Reports;
using static Briraria.Delo.Srch.Tests.Answers;

namespace Briraria.Delo.Srch.Tests.Srch;

public class DispatchTests : IDisposable
{
    private readonly TestPlatform _platform = new();

    public void Dispose() => _platform.Dispose();

    /// <summary>
    /// During Fill, records the current user's ISN_LCLASSIF and whether its token can be cancelled,
    /// then writes the user and the x parameter.
    /// </summary>
    public class Echo : ProtoRep, IMount
    {
        public long? User;
        public bool Cancellable;

        public void AutoReg() => AutoReg("Эхо", 3);

        public override void Fill(string method)
        {
            User = WorkContext.Current.User()?.ISN_LCLASSIF;
            Cancellable = CancellationToken.CanBeCanceled;
        }

        public override Task ExecuteAsync()
        {
            WriteLiteral($"{User}:{GetRequestParam("x")}");
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task ProcessorsRegisteredByTypeOrFactoryAnswerAsTheGivenUser()
    {
        var factory = _platform.Get<SrchFactory>();
        factory.Register<Echo>();
        SrchRegistrator.Register(new Echo());
        // Both registrators are called, and the store ends with exactly two Echo requests.
        Briraria.Delo.Abstractions.Srch.SrchRegistrator.Register(new Echo());
        factory.Register("echo.factory", Task.FromResult<Func<ISrchProcessor>>(() => new Echo()));
        var service = _platform.Get<ISrchRenderService>();

        // Short name, full type name and factory key all resolve; the user argument 2 appears in
        // the text, and the current user is cleared afterwards.
        foreach (var name in new[] { "Echo", typeof(Echo).FullName, "echo.factory" })
            Assert.Equal("2:a", (await service.GetAnswer(name, "Fill", Request(("x", "a")), 2, default)).Text());
        Assert.Equal(2, _platform.Get<SrchMemoryStore>().GetAllRequests().Count(r => r.SRCH_KIND_NAME == typeof(Echo).FullName));
        Assert.Null(WorkContext.Current.User());
    }

    [Fact]
    public async Task AnUnknownProcessorIsCompiledOnceFromItsSource()
    {
        var source = Path.Combine(_platform.Folder, "hello.cshtml");
        File.WriteAllText(source, "@inherits Briraria.Delo.Srch.Reports.ProtoRep\n<b class=\"c @GetRequestParam(\"who\")\">@GetRequestParam(\"who\")</b>");
        var service = _platform.Get<ISrchRenderService>();

        // Compiled from hello.cshtml on first use; request values are HTML-encoded, also inside
        // the attribute.
        var first = await service.GetAnswer("hello", "validate", Request(("who", "<мир>")), 1, default);
        Assert.Equal("<b class=\"c &lt;мир&gt;\">&lt;мир&gt;</b>", first.Text());
        // The changed source is not picked up: a new answer object still renders the first markup.
        File.WriteAllText(source, "@inherits Briraria.Delo.Srch.Reports.ProtoRep\nchanged");
        var second = await service.GetAnswer("hello", "validate", Request(("who", "вам")), 1, default);
        Assert.NotSame(first, second);
        Assert.Equal("<b class=\"c вам\">вам</b>", second.Text());

        // A name with no registration and no source file throws KeyNotFoundException.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => service.GetAnswer("missing", "Fill", Request(), 1, default));
    }

    [Fact]
    public async Task RenderingToAPumpWriterAndCancellation()
    {
        var service = _platform.Get<ISrchRenderService>();
        _platform.Get<WapiSes>().UserIsn = 2;
        var output = new MemoryStream();
        // Without a user argument the user comes from WapiSes, and the processor's token can be
        // cancelled even though the caller passed default.
        var answer = await service.RenderToPumpWr(new Echo(), "Fill", Request(("x", "b")), new PumpWriter(output), default);
        Assert.Equal("2:b", Encoding.UTF8.GetString(output.ToArray()));
        Assert.True(((Echo)answer).Cancellable);

        output = new MemoryStream();
        await service.RenderToPumpWr(new Echo(), "Fill", Request(("x", "c")), 1, new PumpWriter(output), default);
        Assert.Equal("1:c", Encoding.UTF8.GetString(output.ToArray()));

        _platform.Get<SrchFactory>().Register<Echo>();
        using var cancelled = new CancellationTokenSource();
        // An already-cancelled token aborts both entry points.
        cancelled.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => service.GetAnswer("Echo", "Fill", Request(), 1, cancelled.Token));
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            service.RenderToPumpWr(new Echo(), "Fill", Request(), 1, new PumpWriter(new MemoryStream()), cancelled.Token));
    }
}
