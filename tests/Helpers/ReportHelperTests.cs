/*
 * Tests ReportHelper's static methods. Some of them depend on the user opened on the platform with
 * OpenAs: card rights, stored commands and department lookups. Others only build strings: SQL
 * IN/LIKE filters, date text and due lists. xUnit creates a new instance for each test, so each
 * test gets its own TestPlatform, released through Dispose.
 */
using Briraria.Delo.Srch.Helpers;
using Briraria.Delo96.Api;
using Briraria.Delo96.Api.Entities;

namespace Briraria.Delo.Srch.Tests.Helpers;

public class ReportHelperTests : IDisposable
{
    private readonly TestPlatform _platform = new();

    public void Dispose() => _platform.Dispose();

    [Fact]
    public void CardRightsChecks()
    {
        // User 1 holds the report right on card 0.1. alone, so "%" and null both collapse to that
        // one card, and an empty list passes ValidateCards.
        _platform.OpenAs(1);
        Assert.Equal("0.1.", ReportHelper.GetReportCards("%"));
        Assert.Equal("0.1.", ReportHelper.GetReportCards("0.1."));
        Assert.Equal("0.1.", ReportHelper.GetReportCards(null));
        ReportHelper.ValidateCards("0.1.");
        ReportHelper.ValidateCards("");

        // GetReportCards throws only when none of the requested cards carries the right.
        // ValidateCards throws when any one lacks it and names that card in the message.
        var e = Assert.Throws<Exception>(() => ReportHelper.GetReportCards("0.2."));
        Assert.Equal("Нет выбранных картотек с правом получения отчетов!", e.Message);
        e = Assert.Throws<Exception>(() => ReportHelper.ValidateCards("0.1.|0.2."));
        Assert.Equal("Выбраны картотеки без права получения отчетов:<br />Картотека бухгалтерии. <br />Удалите их из параметров!", e.Message);

        // User 2 has no report right at all, so even card 0.1. is refused with the user-level
        // message.
        _platform.OpenAs(2);
        e = Assert.Throws<Exception>(() => ReportHelper.ValidateCards("0.1."));
        Assert.Equal("У пользователя нет прав на получение отчетов!", e.Message);
    }

    [Fact]
    public void InLikeFilters()
    {
        // Items ending in % become LIKE clauses and the rest gather into one IN list, all joined
        // by or; a single quote is doubled, so o'k becomes 'o''k'.
        Assert.Equal("(DOC.DUE like '0.1.%' or DOC.DUE in ('0.2.', 'o''k'))", ReportHelper.SubReplace_InLike("@DOC.DUE@", "0.1.%|0.2.|o'k"));
        Assert.Equal("(ISN in (1, 2.5))", ReportHelper.SubReplace_InLike("@ISN@", "1|2.5", numeric: true));
        // Numbers stay bare only when every item parses; one non-number such as x makes the whole
        // list quoted.
        Assert.Equal("(ISN in ('1', 'x'))", ReportHelper.SubReplace_InLike("@ISN@", "1|x", numeric: true));
        // Empty or null values give the always-true (1=1), with or without numeric.
        Assert.Equal("(1=1)", ReportHelper.SubReplace_InLike("@ISN@", ""));
        Assert.Equal("(1=1)", ReportHelper.SubReplace_InLike("@ISN@", null, numeric: true));
        // A "not " prefix inside the @…@ marker wraps the clause in not (…).
        Assert.Equal("(not (DUE in ('0.1.')))", ReportHelper.SubReplace_InLike("@not DUE@", "0.1."));

        // 1801 values are split into IN lists of 900: 1..900, 901..1800 and 1801, so " in ("
        // appears three times and the first list ends at 900.
        var many = string.Join("|", Enumerable.Range(1, 1801));
        var filter = ReportHelper.SubReplace_InLike("@ISN@", many, numeric: true);
        Assert.Equal(3, filter.Split(" in (").Length - 1);
        Assert.Contains("900) or ISN in (901, ", filter);
    }

    [Fact]
    public void CommandsClassifiersDatesAndDues()
    {
        _platform.OpenAs(1);
        // GetCommand returns the stored text with its {kind} and {due} placeholders, and
        // ViewCommand fills them by name from CmdArguments.
        Assert.Equal("select * from DOC where KIND = '{kind}' and DUE like '{due}'", ReportHelper.GetCommand("docs_by_kind"));
        Assert.Equal("select * from DOC where KIND = 'П' and DUE like '0.1.%'",
            ReportHelper.ViewCommand("docs_by_kind", new CmdArguments { ["kind"] = "П", ["due"] = "0.1.%" }));

        // Isns of departments whose due matches 0.1.% come back joined by the given separator;
        // names are looked up per due in the same way.
        Assert.Equal("11,13", ReportHelper.GetIsnsFromDues<DEPARTMENT_Entity>("0.1.%", ","));
        Assert.Equal("Канцелярия; Бухгалтерия", ReportHelper.GetClassifNamesFromDues<DEPARTMENT_Entity>("0.1.|0.2.", "; ", "-"));
        Assert.Equal("-", ReportHelper.GetClassifNamesFromDues<DEPARTMENT_Entity>("", "; ", "-"));

        // The date argument is split on ':', and "null" turns into the fallback "-"; a value with
        // no colon leaves both places as "-".
        Assert.Equal("с 01.01.2026 по -", ReportHelper.GetFormatedDataText("с {0} по {1}", "01.01.2026:null"));
        Assert.Equal("с - по -", ReportHelper.GetFormatedDataText("с {0} по {1}", "01.01.2026"));
        // Each due without a trailing % gets one, dues that have it are left alone, and null gives
        // an empty string.
        Assert.Equal("0.1.%|0.2.%", ReportHelper.AddPercentToDues("0.1.%|0.2."));
        Assert.Equal("", ReportHelper.AddPercentToDues(null));
    }
}
