/*
 * Tests FeViewBuilder on search view 100, opened as user 1. It checks the header columns with
 * their sort keys and current-sort marks, and the expressions and templates built for view blocks,
 * including AR_DESCRIPT blocks per context.
 */
using Briraria.Delo.Common;
using Briraria.Delo96.Api.Entities;

namespace Briraria.Delo.Srch.Tests.Srch;

public class FeViewBuilderTests : IDisposable
{
    private readonly TestPlatform _platform = new();

    public void Dispose() => _platform.Dispose();

    [Fact]
    public void HeaderColumnsKeepTheirSortKeys()
    {
        _platform.OpenAs(1);
        var view = new SRCH_VIEW_Ref(100).Entity;
        var builder = new FeViewBuilder();

        var columns = new List<ColumnLabel>();
        builder.FillHeaderColumns(view, columns);
        // Both columns get docs.by_date as their sort key; the first also lists alternative sorts
        // with by_date marked current, and the second has none.
        Assert.Equal(new[] { ("Номер", "docs.by_date"), ("Дата", "docs.by_date") }, columns.Select(c => (c.Label, c.OrderBy)));
        Assert.Equal(new[] { ("по номеру", false), ("по дате", true) }, columns[0].ExtendedOrderBy.Select(o => (o.Label, o.CurrentSort)));
        Assert.Null(columns[1].ExtendedOrderBy);

        columns.Clear();
        // A sort argument with a leading minus still selects docs.by_num and marks it current.
        builder.FillHeaderColumns(view, columns, "-docs.by_num");
        Assert.Equal("docs.by_num", columns[0].OrderBy);
        Assert.True(columns[0].ExtendedOrderBy[0].CurrentSort);
    }

    [Fact]
    public void ColumnExpressionsIncludingArBlocks()
    {
        _platform.OpenAs(1);
        var builder = new FeViewBuilder();
        Assert.Equal("{NUM=>{.}}", builder.FeExp(new SRCH_VIEW_DESC_Entity { BLOCK_ID = "docs.num" }, "docs"));
        // PARAMS wrap the column expression in a $vdParams block; an unknown block gives null.
        Assert.Equal("{=>{$vdParams={'short'}}{=>{NUM=>{.}}}}", builder.FeExp(new SRCH_VIEW_DESC_Entity { BLOCK_ID = "docs.num", PARAMS = "short" }, "docs"));
        Assert.Null(builder.FeExp(new SRCH_VIEW_DESC_Entity { BLOCK_ID = "docs.none" }, "docs"));

        Assert.Equal("{Rc().AR_RC_VALUE_List.First().[\"SROK\"]=>{:{$d}}}", builder.FeExp(new SRCH_VIEW_DESC_Entity { BLOCK_ID = "AR_DESCRIPT.7" }, "docs"));
        // One AR_DESCRIPT item yields different order keys and sources per context; item 8 in
        // ufolder_item has no order key, and an unknown item gives null.
        var rc = builder.GetTemplate("AR_DESCRIPT.7", "docs");
        Assert.Equal(("DOC.AR_RC_VALUE.srok", "Срок"), (rc.OrderBy, rc.DesignerLabel));
        var prj = builder.GetTemplate("AR_DESCRIPT.7", "wsrch_prj");
        Assert.Equal(("AR_PRJ_VALUE.srok", "Rc().AR_PRJ_VALUE_List.First().[\"SROK\"]"), (prj.OrderBy, prj.SOURCE));
        var rubric = builder.GetTemplate("AR_DESCRIPT.8", "ufolder_item");
        Assert.Equal(("ArRubric(TEMA)", null, "{.}{br({', '})}"), (rubric.SOURCE, rubric.OrderBy, rubric.Body));
        Assert.Null(builder.GetTemplate("AR_DESCRIPT.99", "docs"));
    }
}
