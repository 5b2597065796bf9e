/*
 * Runs the report base classes through ISrchRenderService.GetAnswer, which looks a processor up by
 * name in SrchFactory, prepares it with the given method and request, and returns an answer to
 * render. The report classes above keep what each step did in fields or in their output, so the
 * tests can tell which path ran. Each test gets its own TestPlatform, with the reports registered
 * in the constructor and the platform released in Dispose.
 */
using System.Text;
using Briraria.Delo.Abstractions.Http;
using Briraria.Delo.Abstractions.Render;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Srch.Models;
using Briraria.Delo.Srch.Mount;
using Briraria.Delo.Srch.Reports;
using Briraria.Delo.Srch.Rz;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using NPOI.XSSF.UserModel;
using static Briraria.Delo.Srch.Tests.Answers;

namespace Briraria.Delo.Srch.Tests.Reports;

public class SummaryView : RzWriter
{
    public Summary Model { get; set; }
}

public class BytesView : RzWriter, IStreamRenderer
{
    public Task Render(object model, Stream stream) => stream.WriteAsync(Encoding.UTF8.GetBytes("bytes of " + model.GetType().Name)).AsTask();
}

public class Summary : ProtoReport<Summary, SrchReqParams>
{
    public int Count;

    /// <summary>
    /// Prepare stores the length of the method name, so a Fill call gives Count 4, the number in
    /// the expected "Итого: 4".
    /// </summary>
    public Summary() => Prepare = method => Task.FromResult(Count = method.Length);
}

public class Picture : Report<SrchReqParams>;

/// <summary>
/// Records in Done which preparation step ran, then writes Done and the criteria count as its whole
/// output.
/// </summary>
public class Sales : ProtoRep, ICriteriesForm, IMount
{
    public string Done;
    public int Version = 2;

    /// <summary>
    /// DEP has no default while YEAR has a value and display text; only YEAR turns into a
    /// UodWithVal and is copied into the registered requests.
    /// </summary>
    public Uod[] GetUods() => new[] { Uod("DEP", "Подразделение", "uod_dep", ""), Uod("YEAR", "Год", "uod_num", "", "2026", "2026 год") };

    /// <summary>
    /// Expected to produce the params srch_group(5)ver(2)extensions(xls)disable_page(true); raising
    /// Version to 3 later counts as an update of the stored request.
    /// </summary>
    public void AutoReg() => AutoReg("Продажи", 5, Version, "xls", disable_page: true);

    /// <summary>
    /// Covers the other AutoReg overloads: without a version the params show ver(1), and the long
    /// argument sets ver(4).
    /// </summary>
    public void RegisterAllWays()
    {
        AutoReg("a", 6);
        AutoReg("b", 6, "pdf");
        AutoReg("c", 6, 4L);
    }

    /// <summary>
    /// Exposes the data context's tracking mode and the YEAR value, which the tests expect from the
    /// request, not the uod default.
    /// </summary>
    public override Task FillAsync(string method, IDataContext dc, IServiceScope scope)
        => Task.FromResult(Done = $"{method}:{dc.ChangeTracker.QueryTrackingBehavior}:{GetCritValue("YEAR")}");

    public override Task ValidateAsync(IDataContext context, IServiceScope scope) => Task.FromResult(Done = "valid");

    public override void MakeDrillAnswer(string token) => Done = "drill " + token;

    /// <summary>
    /// Criteries.Uods.Length is 2 here, hence the ";2" ending every expected Sales text.
    /// </summary>
    public override Task ExecuteAsync()
    {
        WriteLiteral($"{Done};{Criteries.Uods.Length}");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Rewinds a given stream before reading it back; with a null stream the JSON goes through the
    /// request's FilePath, and the tests expect null when none is set.
    /// </summary>
    public List<string> RoundTrip(object value, Stream stream)
    {
        SerializeObjectToJson(value, stream);
        if (stream != null)
            stream.Position = 0;
        return DeserializeJsonToObject<List<string>>(stream);
    }

    public bool FromFile => IsDeserializationFromFile();
}

/// <summary>
/// Signals Started, then waits on Gate before querying, so a test can cancel while the fill is in
/// progress.
/// </summary>
public class SlowFill : ProtoRep
{
    public readonly TaskCompletionSource Started = new(), Gate = new();
    public Task<int> Counted;

    /// <summary>
    /// Counted keeps the inner task so the count can be awaited after Fill itself has thrown.
    /// </summary>
    public override Task FillAsync(string method, IDataContext dc, IServiceScope scope) => Counted = CountAfterGate(dc);

    private async Task<int> CountAfterGate(IDataContext dc)
    {
        Started.SetResult();
        await Gate.Task;
        return await dc.ReportClaims.CountAsync();
    }
}

public class SalesExcel : ProtoRepExcel, ICriteriesForm
{
    public bool Debugged;

    public Uod[] GetUods() => new[] { Uod("YEAR", "Год", "uod_num", "") };

    /// <summary>
    /// Expected to run for a request without SrchRequest and not for one built by WithRequest.
    /// </summary>
    protected override void DebugRequest() => Debugged = true;

    public override void Fill(string method)
    {
        LoadTemplate("Report.xlsx", "Продажи.xlsx");
        eh.Workbook.Worksheets[0].Cells["A1"].PutValue(method);
    }
}

public class Letter : RepAnswer
{
    public override void Fill(string method)
    {
        // A .xlsx method loads the workbook template and anything else the Word one; the branch
        // below writes to Book when present and otherwise edits Document.
        LoadTemplate(method.EndsWith(".xlsx") ? "Report.xlsx" : "Report.docx", method);
        if (Book != null)
            Book.Worksheets[0].Cells["A1"].PutValue("письмо");
        else
            Document.Range.Replace("{total}", "150");
    }
}

public class ReportProcessorsTests : IDisposable
{
    private readonly TestPlatform _platform = new();
    private ISrchRenderService Service => _platform.Get<ISrchRenderService>();

    public ReportProcessorsTests()
    {
        var factory = _platform.Get<SrchFactory>();
        factory.Register<Sales>();
        factory.Register<SalesExcel>();
        factory.Register<Letter>();
        factory.Register<Summary>();
        factory.Register("Picture", Task.FromResult<Func<ISrchProcessor>>(() => new Picture { Prepare = _ => Task.CompletedTask }));
    }

    public void Dispose() => _platform.Dispose();

    /// <summary>
    /// Adds a search request whose YEAR differs from the uod default; Sales.FillAsync reports that
    /// value, and SalesExcel is expected not to call DebugRequest for it.
    /// </summary>
    private static SrchReqParams WithRequest(params (string, string)[] values)
    {
        var request = Request(values);
        request.SrchRequest = new() { SRCH_REQ_DESC_List = { new() { CRITERY_NAME = "YEAR", VALUE = "2025" } } };
        return request;
    }

    private static byte[] Bytes(IResult answer)
    {
        var output = new MemoryStream();
        answer.Render(new PumpWriter(output)).Wait();
        return output.ToArray();
    }

    [Fact]
    public async Task ProtoRepPreparesByMethodAndRendersItsBody()
    {
        // The method name picks the step: Drill builds the drill answer from the drill parameter,
        // validate runs ValidateAsync, and Fill runs FillAsync with tracking turned off.
        Assert.Equal("drill t1;2", (await Service.GetAnswer("Sales", "Drill", WithRequest(("drill", "t1")), 1, default)).Text());
        Assert.Equal("valid;2", (await Service.GetAnswer("Sales", "validate", WithRequest(), 1, default)).Text());
        var answer = (Sales)await Service.GetAnswer("Sales", "Fill", WithRequest(), 1, default);
        Assert.Equal("Fill:NoTracking:2025;2", answer.Text());
        Assert.Equal(("YEAR", "2026", "2026 год"), answer.Criteries.Uods.OfType<UodWithVal>().Select(u => (u.CRITERY_NAME, u.VALUE, u.DISP_VALUE)).Single());
        Assert.IsNotType<UodWithVal>(answer.Criteries.Uods[0]);
        Assert.Same(answer.SrchParams, answer.Criteries.SrchParams);
    }

    /// <summary>
    /// Cancelling while FillAsync waits on Gate still makes the fill throw, yet the count query
    /// started afterwards completes, which shows the data context outlived the cancellation.
    /// </summary>
    [Fact]
    public async Task ACancelledFillKeepsItsDataContextUntilItEnds()
    {
        using var cancel = new CancellationTokenSource();
        var report = new SlowFill { CancellationToken = cancel.Token };
        var fill = Task.Run(() => report.Fill("Fill"));
        await report.Started.Task;
        cancel.Cancel();
        await Task.Delay(100);
        report.Gate.SetResult();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => fill);
        Assert.Equal(0, await report.Counted);
    }

    [Fact]
    public void JsonGoesToTheFileOrTheStream()
    {
        var sales = new Sales();
        var path = Path.Combine(_platform.Folder, "rows.json");
        // With FilePath set and no stream, the JSON is written to that file and read back from it,
        // which FromFile reports.
        sales.LoadRequest(new SrchReqParams { FilePath = path }, _ => null);
        Assert.Equal(new[] { "один", "два" }, sales.RoundTrip(new[] { "один", "два" }, null));
        Assert.True(File.Exists(path) && sales.FromFile);
        Assert.Equal(new[] { "три" }, sales.RoundTrip(new[] { "три" }, new MemoryStream()));

        // No FilePath and no stream leave nothing to read, so the round trip returns null.
        sales.LoadRequest(new SrchReqParams(), _ => null);
        Assert.Null(sales.RoundTrip(new[] { "x" }, null));
        Assert.False(sales.FromFile);
    }

    [Fact]
    public void AutoRegRemembersTheReportsRequests()
    {
        var sales = new Sales();
        // Registering runs the report's own AutoReg, giving the first of the four expected
        // requests; RegisterAllWays adds the rest in call order.
        SrchRegistrator.Register(sales);
        sales.RegisterAllWays();
        var requests = _platform.Get<SrchMemoryStore>().GetAllRequests();
        Assert.Equal(new[] { "srch_group(5)ver(2)extensions(xls)disable_page(true)", "srch_group(6)ver(1)", "srch_group(6)ver(1)extensions(pdf)", "srch_group(6)ver(4)" },
            requests.Select(r => r.PARAMS));
        // Every request names Sales as kind and base control, is not personal, has utility kind 1
        // and carries only YEAR with its default.
        Assert.All(requests, r => Assert.Equal((typeof(Sales).FullName, typeof(Sales).FullName, 0, 1, "YEAR", "2026"),
            (r.SRCH_KIND_NAME, r.BASE_CONTROL, r.PERSONAL, r.UTILITY_KIND, r.SRCH_REQ_DESC_List.Single().CRITERY_NAME, r.SRCH_REQ_DESC_List.Single().VALUE)));
    }

    [Fact]
    public async Task ExcelReportsAnswerAFilledTemplate()
    {
        var made = new List<SalesExcel>();
        // Overrides the constructor's SalesExcel registration with a factory that keeps each
        // instance for inspection.
        _platform.Get<SrchFactory>().Register("SalesExcel", Task.FromResult<Func<ISrchProcessor>>(() =>
        {
            made.Add(new SalesExcel());
            return made[^1];
        }));
        var answer = await Service.GetAnswer("SalesExcel", "Fill", Request(), 1, default);
        await Service.GetAnswer("SalesExcel", "Fill", WithRequest(), 1, default);
        Assert.Equal(new[] { true, false }, made.Select(r => r.Debugged));
        Assert.Equal("attachment; filename=\"Продажи.xlsx\"", answer.ResultHeaders.Headers["Content-Disposition"]);
        var sheet = new XSSFWorkbook(new MemoryStream(Bytes(answer))).GetSheetAt(0);
        Assert.Equal(("Fill", "Бумага"), (sheet.GetRow(0).GetCell(0).StringCellValue, sheet.GetRow(2).GetCell(0).StringCellValue));
    }

    [Fact]
    public async Task RepAnswerLoadsATemplateForItsFileType()
    {
        var docx = await Service.GetAnswer("Letter", "письмо.docx", Request(), 1, default);
        // The .pdf method converts the filled Word template, so both outputs carry the replaced
        // total.
        Assert.Equal("application/vnd.openxmlformats-officedocument.wordprocessingml.document", docx.ResultHeaders.ContentType);
        Assert.Contains("Итого: 150", WordprocessingDocument.Open(new MemoryStream(Bytes(docx)), false).MainDocumentPart.Document.Body.InnerText);
        var pdf = new MemoryStream(Bytes(await Service.GetAnswer("Letter", "письмо.pdf", Request(), 1, default)));
        Assert.Contains("Итого: 150", DocxPdfBuilderTests.PdfText(pdf));
        var xlsx = Bytes(await Service.GetAnswer("Letter", "письмо.xlsx", Request(), 1, default));
        Assert.Equal("письмо", new XSSFWorkbook(new MemoryStream(xlsx)).GetSheetAt(0).GetRow(0).GetCell(0).StringCellValue);
        var e = await Assert.ThrowsAsync<ArgumentException>(() => Service.GetAnswer("Letter", "письмо.txt", Request(), 1, default));
        Assert.Equal("Не найден формат файла.", e.Message);
    }

    [Fact]
    public async Task ProtoReportsRenderTheirEmbeddedViews()
    {
        Assert.Equal("Итого: 4", (await Service.GetAnswer("Summary", "Fill", Request(), 1, default)).Text().Trim());
        Assert.Equal("bytes of Picture", (await Service.GetAnswer("Picture", "Fill", Request(), 1, default)).Text());

        // Compiles a view from inline source inheriting ProtoRep and wraps it in a Report;
        // preparing with validate makes Answer render the literal body.
        var renderer = (await _platform.Get<RendererFactory>().GetRenderer(() => "@inherits Briraria.Delo.Srch.Reports.ProtoRep\nготово", null, "joined"))();
        var report = Report<SrchReqParams>.Create(renderer, typeof(Report<SrchReqParams>));
        await report.LoadRequest(Request(), _ => null);
        await report.PrepareAnswerData("validate");
        Assert.Equal("готово", report.Answer.Text());
    }

    [Fact]
    public async Task KnownReportsAreRegisteredAndPutIntoTheirGroups()
    {
        SrchRegistrator.Register(new Sales());
        var registration = _platform.Get<ISrchProcessorRegistration>();
        // Register stores the report's AutoReg data as the only known report, with group 5 and
        // version 2.
        var known = registration.GetSystemKnowReports().Single();
        Assert.Equal((typeof(Sales).FullName, "Продажи", 5L, 2L), (known.SrchKindName, known.RequestName, known.SrchGroup, known.Version));

        var user = new User { IsnUser = 1 };
        Assert.Equal(RegistrationResult.Added, (await registration.RegisterReportsInDb(user, default)).Single().Result);
        Assert.Equal(RegistrationResult.Unchanged, (await registration.RegisterReportsInDb(user, default)).Single().Result);
        // A second AutoReg with version 3 adds another known report; the next pass sees the old
        // entry unchanged and the new one as an update of the same row.
        new Sales { Version = 3 }.AutoReg();
        var statuses = await registration.RegisterReportsInDb(user, default);
        Assert.Equal(new[] { RegistrationResult.Unchanged, RegistrationResult.Updated }, statuses.Select(s => s.Result));

        var db = _platform.Get<IDataContext>();
        var stored = await db.SrchRequests.SingleAsync();
        Assert.Equal((0, "srch_group(5)ver(3)extensions(xls)disable_page(true)", 1L), (stored.Personal, stored.Params, stored.IsnUser));
        Assert.Equal(("YEAR", "2026"), (await db.SrchReqDescs.Select(d => new { d.CriteryName, d.Value }).SingleAsync()) is var d ? (d.CriteryName, d.Value) : default);

        // Appending puts the request into group 5 once; a repeat adds nothing.
        Assert.Equal(1, (await registration.AppendReportsToGroups(user, default)).Added);
        Assert.Equal(0, (await registration.AppendReportsToGroups(user, default)).Added);
        Assert.Equal((5L, stored.IsnRequest), (await db.SrchGroupRequests.SingleAsync()) is var g ? (g.IsnGroup, g.IsnRequest) : default);
    }
}
