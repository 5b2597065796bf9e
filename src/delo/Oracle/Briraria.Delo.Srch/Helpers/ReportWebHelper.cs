/*
 * Builds HTML fragments for report output. These are inline style attributes for padding and
 * alternating row colours, a separator-joined drill-down value, links that open document or
 * resolution cards from WebRC in the "popMan" window, and links that call the client-side
 * showTooltipDialog for contacts, citizens, organisations and departments. Each link builder
 * returns the given empty value instead of markup when the link text is null or empty.
 */
using System.Text;

namespace Briraria.Delo.Srch.Helpers;

public static class ReportWebHelper
{
    #region передача на html
    /// <summary>
    /// Padding is in em units: 2 gives "style='padding-left:2em;'".
    /// </summary>
    public static string SetLeftPaddingForTableColumn(int padding)
    {
        return $"style='padding-left:{padding}em;'";
    }

    /// <summary>
    /// coll, when present, goes first, followed by the items joined by separator: ("c", ",", "a",
    /// "b") gives "c,a,b". No items gives "", even when coll is set.
    /// </summary>
    public static string SetDrillRedirectionAttribute(string coll = "", string separator = ",", params string[] items)
    {
        if (items == null || items.Length == 0)
        {
            return "";
        }

        StringBuilder sb = new StringBuilder();
        if (!string.IsNullOrEmpty(coll))
        {
            sb.Append(coll);
            sb.Append(separator);
        }

        sb.Append(string.Join(separator, items));

        return sb.ToString();
    }

    /// <summary>
    /// Раскрашивает четные и нечетные строки в таблице
    /// </summary>
    /// <param name="value">Проверяемое значение</param>
    /// <param name="evenHexCode">Цвет для четной</param>
    /// <param name="notEvenHexCode">Цвет для нечетной</param>
    /// <param name="isBold">Выделит строку жирным шрифтом</param>
    public static string SetTableRowStyle(int value, string evenHexCode = "FBFBFB", string notEvenHexCode = "EEEEEE",
        bool isBold = false)
    {
        string strBold = isBold ? "font-weight: bold;" : string.Empty;
        // Odd values take notEvenHexCode, so by default row 3 gets "#EEEEEE" and row 4 gets
        // "#FBFBFB". A negative odd value also counts as odd, because its remainder is -1. Colours
        // are passed without the "#".
        if (value % 2 != 0)
        {
            return $"style='background-color:#{notEvenHexCode}; {strBold}'";
        }
        else
        {
            return $"style='background-color:#{evenHexCode}; {strBold}'";
        }
    }

    public static string GetDocumentHrefBaseOnDocumentType(long doc, string card, string cabinet, string text,
        string empty, bool prj = false)
    {
        if (string.IsNullOrEmpty(text))
        {
            return empty;
        }
        // prj chooses the project card page over the document card page. The query string puts "Я"
        // between each name and its value and "Ч" between pairs, as in "rc_idЯ10Чcard_idЯ…".
        string typeDocPath = prj ? "PRJ_RC/PRJ_RC" : "DOC_RC/DOC_RC";
        return
            $"<a target='popMan' href='../../WebRC/{typeDocPath}.html?rc_idЯ{doc.ToString()}Чcard_idЯ{card.ToString()}Чcabinet_idЯ{cabinet.ToString()}'>{text}</a>";
    }

    public static string GetResolutionTreeHref(long res, long doc, string card, string cabinet, string text,
        string empty)
    {
        if (string.IsNullOrEmpty(text))
        {
            return empty;
        }

        // Adds an isn_resolution pair before the document, card and cabinet ids, and a final Tab
        // pair with the value ResTree.
        return
            $"<a target='popMan' href='../../WebRC/DOC_RC/DOC_RC.html?isn_resolutionЯ{res.ToString()}Чrc_idЯ{doc.ToString()}Чcard_idЯ{card.ToString()}Чcabinet_idЯ{cabinet.ToString()}ЧTabЯResTree'>{text}</a>";
    }

    public static string GetContactShowTooltip(long due, string text, string empty)
    {
        if (string.IsNullOrEmpty(text))
        {
            return empty;
        }

        // Contact and citizen ids are numbers written unquoted into the script call; the
        // organisation and department variants below take string ids and quote them.
        return
            $"<a onclick=\"showTooltipDialog($(event.target), {due.ToString()}, 'CONTACT')\" class=\"info\">{text}</a>";
    }

    public static string GetCitizenShowTooltip(long due, string text, string empty)
    {
        if (string.IsNullOrEmpty(text))
        {
            return empty;
        }

        return
            $"<a onclick=\"showTooltipDialog($(event.target), {due.ToString()}, 'CITIZEN')\" class=\"info\">{text}</a>";
    }

    public static string GetOrganizShowTooltip(string due, string text, string empty)
    {
        if (string.IsNullOrEmpty(text))
        {
            return empty;
        }

        return
            $"<a onclick=\"showTooltipDialog($(event.target), '{due}', 'ORGANIZ_CL')\" class=\"info\">{text}</a>";
    }

    public static string GetDepartmentShowTooltip(string due_person, string text, string empty)
    {
        if (string.IsNullOrEmpty(text))
        {
            return empty;
        }

        return
            $"<a onclick=\"showTooltipDialog($(event.target), '{due_person}', 'DEPARTMENT')\" class=\"info\">{text}</a>";
    }
    #endregion
}
