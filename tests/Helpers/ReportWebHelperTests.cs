/*
 * Checks the HTML fragments ReportWebHelper builds for report pages. These are links to document,
 * project and resolution cards, tooltip spans for contacts, citizens, organizations and
 * departments, alternating row styles, cell padding and drill attributes. Every link and tooltip
 * method returns the fallback text unchanged when its display text is empty or null.
 */
using Briraria.Delo.Srch.Helpers;

namespace Briraria.Delo.Srch.Tests.Helpers;

public class ReportWebHelperTests
{
    [Fact]
    public void LinksCarryTheirIdsAndFallBackOnEmptyText()
    {
        // The query puts Я between a name and its value and Ч between pairs, in the order rc_id,
        // card_id, cabinet_id; the link opens in the window named popMan.
        Assert.Equal("<a target='popMan' href='../../WebRC/DOC_RC/DOC_RC.html?rc_idЯ5Чcard_idЯ0.1Чcabinet_idЯ7'>№ 1</a>",
            ReportWebHelper.GetDocumentHrefBaseOnDocumentType(5, "0.1", "7", "№ 1", "-"));
        // prj: true switches the target page to PRJ_RC.
        Assert.Contains("WebRC/PRJ_RC/PRJ_RC.html?rc_idЯ5", ReportWebHelper.GetDocumentHrefBaseOnDocumentType(5, "0.1", "7", "№ 1", "-", prj: true));
        // The resolution isn goes before rc_id in the resolution tree link.
        Assert.Contains("isn_resolutionЯ9Чrc_idЯ5", ReportWebHelper.GetResolutionTreeHref(9, 5, "0.1", "7", "рез.", "-"));
        // Contacts and citizens pass their number to showTooltipDialog, while organizations and
        // departments pass their due code; the last argument names the classifier.
        Assert.Contains("showTooltipDialog($(event.target), 3, 'CONTACT')", ReportWebHelper.GetContactShowTooltip(3, "Иванов", "-"));
        Assert.Contains("'CITIZEN'", ReportWebHelper.GetCitizenShowTooltip(3, "Петров", "-"));
        Assert.Contains("'0.2.', 'ORGANIZ_CL'", ReportWebHelper.GetOrganizShowTooltip("0.2.", "ООО", "-"));
        Assert.Contains("'0.3.', 'DEPARTMENT'", ReportWebHelper.GetDepartmentShowTooltip("0.3.", "Отдел", "-"));

        // With empty or null text, the fallback is returned bare, with no markup around it.
        Assert.Equal("нет", ReportWebHelper.GetDocumentHrefBaseOnDocumentType(5, "0.1", "7", "", "нет"));
        Assert.Equal("нет", ReportWebHelper.GetResolutionTreeHref(9, 5, "0.1", "7", null, "нет"));
        Assert.Equal("нет", ReportWebHelper.GetContactShowTooltip(3, "", "нет"));
        Assert.Equal("нет", ReportWebHelper.GetCitizenShowTooltip(3, "", "нет"));
        Assert.Equal("нет", ReportWebHelper.GetOrganizShowTooltip("0.2.", "", "нет"));
        Assert.Equal("нет", ReportWebHelper.GetDepartmentShowTooltip("0.3.", "", "нет"));
    }

    [Fact]
    public void RowStylesAlternateAndDrillAttributesJoin()
    {
        // By default odd rows get EEEEEE and even rows FBFBFB; isBold appends font-weight: bold.
        Assert.Equal("style='background-color:#EEEEEE; '", ReportWebHelper.SetTableRowStyle(1));
        Assert.Equal("style='background-color:#FBFBFB; font-weight: bold;'", ReportWebHelper.SetTableRowStyle(2, isBold: true));
        // Colours are given without #; odd row 3 takes the second colour, 111111.
        Assert.Equal("style='background-color:#111111; '", ReportWebHelper.SetTableRowStyle(3, "222222", "111111"));
        // The padding level maps straight to em units, so 2 gives 2em.
        Assert.Equal("style='padding-left:2em;'", ReportWebHelper.SetLeftPaddingForTableColumn(2));

        // The column name leads and the values follow, all joined by the separator. An empty
        // column name is dropped, and with no values the result is empty even though a column is
        // named.
        Assert.Equal("col;a;b", ReportWebHelper.SetDrillRedirectionAttribute("col", ";", "a", "b"));
        Assert.Equal("a,b", ReportWebHelper.SetDrillRedirectionAttribute("", ",", "a", "b"));
        Assert.Equal("", ReportWebHelper.SetDrillRedirectionAttribute("col", ","));
    }
}
