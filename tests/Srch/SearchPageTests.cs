/*
 * Drives SrchProtoPage through the render service over five docs (ids 5,2,3,1,4 in default order).
 * It checks the rendered HTML, the chosen view, how sort keys become OrderBy, paging, marked rows,
 * decor paging and an added sort handler. Each test gets its own TestPlatform. The nested controls
 * are re-registered as the base control for docs to fix the marking key, set a decor page size or
 * expose SetOrderBy, and TitleSort supplies the extra sort.
 */
using System.Text.Json;
using Briraria.Delo.Common;
using Briraria.Delo.Srch.AdditionalSort;
using Briraria.Delo96.Api.Entities;
using static Briraria.Delo.Srch.Tests.Answers;

namespace Briraria.Delo.Srch.Tests.Srch;

public class SearchPageTests : IDisposable
{
    /// <summary>
    /// A new platform per test, so its database and folder belong to this test alone.
    /// </summary>
    private readonly TestPlatform _platform = new();

    public SearchPageTests()
    {
        // Later tests re-register docs with their own control, and the control Page returns is
        // then of that type.
        _platform.Get<SrchViewFactory>().RegisterBaseControl<SrchViewBaseControl>("docs");
        _platform.Get<SrchFactory>().Register<SrchProtoPage>();
    }

    public void Dispose() => _platform.Dispose();

    /// <summary>
    /// The answer is the result control itself, so tests read its Args, paging and view after it
    /// ran; without a request the docs kind is asked for.
    /// </summary>
    private SrchViewBaseControl Page(string method, long user = 1, SrchReqParams request = null)
        => (SrchViewBaseControl)_platform.Get<ISrchRenderService>().GetAnswer("SrchProtoPage", method, request ?? Request(("srch_kind_name", "docs")), user, default).Result;

    /// <summary>
    /// Keys of the current page's rows, comma-joined, e.g. "3,1" for page 2 of the date-descending
    /// sort.
    /// </summary>
    private static string Ids(SrchViewBaseControl control) => string.Join(",", control.DataSource.Cast<EntityBase>().Select(e => e.Key));

    public class MarkedControl : SrchViewBaseControl
    {
        public MarkedControl()
        {
            // A fixed key lets a second request read back the ids the first one stored, and
            // marking uses entity keys as row ids.
            MarkedIds.StoreKey = "marked-page";
            GetID = row => ((EntityBase)row).Key;
        }
    }

    public class DecorControl : SrchViewBaseControl
    {
        public DecorControl() => DecorPageSize = 2;
    }

    public class OrderProbe : SrchViewBaseControl
    {
        /// <summary>
        /// Sets the sort key and the control's Args.OrderBy, then runs SetOrderBy on fresh
        /// arguments, so a test sees the OrderBy and RecordsPerPage the control writes.
        /// </summary>
        public SearchArguments Order(string sort, string argsOrder = null)
        {
            SSort = sort;
            Args.OrderBy = argsOrder;
            var args = new SearchArguments { Result = "DOC_RC", OrderBy = "ISN_DOC ASC" };
            SetOrderBy(args);
            return args;
        }
    }

    public class TitleSort : IAdditionalSortHandler
    {
        private bool _descending;

        public void Init(SrchResult srchResult, bool isDescending) => _descending = isDescending;

        public void PrepareSort()
        {
        }

        public List<EntityBaseRef> Execute(List<EntityBaseRef> entities)
        {
            // Loads each ref to read TITLE and compares ordinally; descending is the ascending
            // order reversed.
            var sorted = entities.OrderBy(r => (string)EntityHelper.Load<EntityBase>(r).GetValue("TITLE"), StringComparer.Ordinal);
            return (_descending ? sorted.Reverse() : sorted).ToList();
        }
    }

    [Fact]
    public void TheWholeTableOfAKindsDefaultView()
    {
        var html = Page("html").Text();
        // Default docs view: a row-number column, then Номер and Дата, both classed sortdn when no
        // sort is given.
        Assert.StartsWith("<table class=\"srch\"><tr class=\"head\"><th></th><th class=\"muted sortdn\">Номер</th><th class=\"muted sortdn\">Дата</th></tr>", html);
        Assert.Contains("<tr class=\"body\" data-id=\"5\"><td>1</td><td><div class=\"cCont\">2-Вх</div></td><td><div class=\"cCont\">25.11.2026</div></td></tr>"
            + "<tr class='body itemFooter'><td></td><td colspan = '2'>Содержание&colon;&nbsp;<i>Запрос</i>&nbsp;</td></tr>", html);
        Assert.EndsWith("</table>", html);
        // Only 2 rows, since the default page holds 2 of the 5 docs.
        Assert.Equal(2, html.Split("data-id=").Length - 1);

        // allids lists every id of the result regardless of page, rows gives body rows without the
        // table, and print renders all 5 with the content text HTML-encoded.
        Assert.Equal("5;2;3;1;4", Page("allids").Text());
        Assert.StartsWith("<tr class=\"body\" data-id=\"5\">", Page("rows").Text());
        var print = Page("print").Text();
        Assert.Equal(5, print.Split("data-id=").Length - 1);
        Assert.Contains("&lt;отпусков&gt;", print);

        using var cancelled = new CancellationTokenSource();
        // A token cancelled before the call makes RenderToPumpWr throw instead of writing.
        cancelled.Cancel();
        Assert.ThrowsAny<OperationCanceledException>(() => _platform.Get<ISrchRenderService>()
            .RenderToPumpWr(new SrchProtoPage(), "html", Request(("srch_kind_name", "docs")), 1, new Briraria.Delo.Abstractions.Http.PumpWriter(new MemoryStream()), cancelled.Token).GetAwaiter().GetResult());
    }

    [Fact]
    public void RequestViewAndResultControlAreChosen()
    {
        // User 2 gets view 110, a single № column in which id 3 comes first.
        var usersView = Page("html", user: 2);
        Assert.Equal(110, usersView.CurrentView.ISN_VIEW);
        Assert.StartsWith("<table class=\"srch\"><tr class=\"head\"><th></th><th class=\"muted sortup\">№</th></tr><tr class=\"body\" data-id=\"3\"><td>1</td><td><div class=\"cCont\">1-Вх</div></td>", usersView.Text());
        // Asking for view 100 once sticks: the next request of user 2 without isn_view also gets
        // 100.
        Assert.Equal(100, Page("html", user: 2, request: Request(("srch_kind_name", "docs"), ("isn_view", "100"))).CurrentView.ISN_VIEW);
        Assert.Equal(100, Page("html", user: 2).CurrentView.ISN_VIEW);

        // Saved request 500 supplies the kind and a KIND criterion П, leaving only ids 2 and 1.
        var fromRequest = Page("html", request: Request(("isn_request", "500")));
        Assert.Equal(("docs", "П"), (fromRequest.Args.Result, fromRequest.Args.Criteria["KIND"]));
        Assert.Equal("2,1", Ids(fromRequest));

        Assert.Equal(120, Page("html", request: Request(("srch_kind_name", "armfilter1"))).CurrentView.ISN_VIEW);
        Assert.Equal(130, Page("html", request: Request(("srch_kind_name", "mtg_meeting"))).CurrentView.ISN_VIEW);
        Assert.Equal("Rc().FREE_NUM_Repeat", Page("html", request: Request(("isn_request", "510"))).CurrentView.SRCH_VIEW_DESC_List.Single().BLOCK_ID);
        Assert.Equal("Rc().FREE_NUM", Page("html", request: Request(("srch_kind_name", "wfolderA"))).CurrentView.SRCH_VIEW_DESC_List.Single().BLOCK_ID);
    }

    [Fact]
    public void SortingAndPages()
    {
        var byNumber = Request(("srch_kind_name", "docs"));
        byNumber.SortOrder = "docs.by_num";
        var page = Page("html", request: byNumber);
        Assert.Equal(("NUM ASC", 2, 5), (page.Args.OrderBy, page.Args.RecordsPerPage, page.Args.TotalRecords));
        Assert.Contains("<th class=\"muted sortup\">Номер</th><th class=\"muted\">Дата</th>", page.Text());

        // A leading minus sorts descending, applied to each part of a compound order; page 2 then
        // holds the 3rd and 4th rows, ids 3 and 1.
        byNumber.SortOrder = "-docs.by_date";
        byNumber.PageNum = 2;
        page = Page("html", request: byNumber);
        Assert.Equal(("DOC_DATE DESC|NUM DESC", "3,1"), (page.Args.OrderBy, Ids(page)));

        // Page 4 is past the end: 5 rows at 2 a page make 3 pages, so PageNum becomes 3, holding
        // id 4 alone.
        byNumber.PageNum = 4;
        page = Page("html", request: byNumber);
        Assert.Equal((3, "4"), (page.PageNum, Ids(page)));

        byNumber.PageNum = 1;
        byNumber.PageSize = 3;
        Assert.Equal("5,2,3", Ids(Page("html", request: byNumber)));
    }

    [Fact]
    public void OrderByRules()
    {
        _platform.Get<SrchViewFactory>().RegisterBaseControl<OrderProbe>("docs");
        // OpenAs opens a work context for the Order calls made directly, outside the render
        // service.
        var probe = (OrderProbe)Page("html");
        _platform.OpenAs(1);
        // A key that names no sort passes through as a field path, the minus becoming DESC;
        // RecordsPerPage is copied onto the fresh arguments.
        Assert.Equal(("DOC.AR_RC_VALUE.srok DESC", 2), (probe.Order("-DOC.AR_RC_VALUE.srok").OrderBy, probe.Order("x").RecordsPerPage));
        Assert.Equal("DOC.KIND_DOC ASC|DOC.DUE_DOCGROUP ASC|DOC.ORDER_NUM ASC", probe.Order("unknown").OrderBy);
        var card = probe.Order("docs.by_card");
        // docs.by_card orders by a join: alias vc over REF_ACCESS_CARD with DUE 0.1., sorted by
        // vc.DUE.
        Assert.Equal(("vc.DUE ASC", "REF_ACCESS_CARD", "0.1."), (card.OrderBy, card.Joins["vc"].Path, card.Joins["vc"].Args.Criteria["DUE"]));
        Assert.Equal("DOC.FILE_COUNT DESC", probe.Order("-docs.by_files").OrderBy);
        // With BY_ARGS in the control's Args.OrderBy, docs.by_num yields ISN_REF_SEND ASC instead
        // of NUM ASC.
        Assert.Equal("ISN_REF_SEND ASC", probe.Order("docs.by_num", "BY_ARGS").OrderBy);
    }

    [Fact]
    public void MarkedRowsFollowTheResult()
    {
        _platform.Get<SrchViewFactory>().RegisterBaseControl<MarkedControl>("docs");
        var request = Request(("srch_kind_name", "docs"));
        request.SortOrder = "docs.by_num";
        // The first request stores the NUM ASC id list under marked-page.
        Page("html", request: request);

        request.SortOrder = "-docs.by_num";
        request.MarkedValue = "2:3";
        request.PageNum = 0;
        // With the order reversed, id 2 marked and PageNum 0, the page shown is 1, the one holding
        // id 2 after 4.
        var page = Page("html", request: request);
        Assert.Equal((1, "4,2"), (page.PageNum, Ids(page)));
        var result = JsonSerializer.Deserialize<SrchResultParams>(page.SrchResultParams());
        // Id 2 is the current row at index 1 of its page.
        Assert.Equal((100L, "2:3", "2", 1, 5, "NUM DESC"), (result.IsnView, result.MarkedValue, result.CurrentRowID, result.CurrentRowNumInPage, result.TotalRecords, result.OrderBy));
        Assert.Equal(new long[] { 4, 2 }, page.PageRowsPK(isn => isn));
        // PageRowsPK follows PageNum: page 3 of five rows holds one.
        page.PageNum = 3;
        Assert.Single(page.PageRowsPK(isn => isn));
    }

    [Fact]
    public void DecorPagesMakeUpTheWholePage()
    {
        _platform.Get<SrchViewFactory>().RegisterBaseControl<DecorControl>("docs");
        int Rows(string method)
        {
            var output = new MemoryStream();
            _platform.Get<ISrchRenderService>().RenderToPumpWr(new SrchProtoPage(), method, Request(("srch_kind_name", "docs")), 1, new Briraria.Delo.Abstractions.Http.PumpWriter(output), default).Wait();
            // Counts rendered rows; with DecorPageSize 2 html still shows its 2 rows and print all
            // 5.
            return System.Text.Encoding.UTF8.GetString(output.ToArray()).Split("data-id=").Length - 1;
        }
        Assert.Equal((2, 5), (Rows("html"), Rows("print")));
    }

    [Fact]
    public void AnAdditionalSortHandlerOrdersThePage()
    {
        AdditionalSortService.Register<TitleSort>("docs", "docs.by_title");
        var request = Request(("srch_kind_name", "docs"));
        request.SortOrder = "-docs.by_title";
        request.PageSize = 5;
        // With the minus, TitleSort is initialised descending, and PageSize 5 shows the whole
        // reversed title order.
        Assert.Equal("3,2,4,1,5", Ids(Page("html", request: request)));
    }
}
