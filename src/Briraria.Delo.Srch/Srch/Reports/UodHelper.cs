/*
 * Turns stored search-criterion values into Russian display text for report output.
 * DispValueToView dispatches on the criterion kind to a date or numeric-operator formatter, which
 * split colon-separated dispValue/critValue strings through SplitPair. The "isdatanull" marker
 * from BetweenDate suppresses output entirely. Any other empty result falls back to dispValue,
 * with "notnull"/"null" mapped to words. DispValueToViewByUod maps "un_flag" values through the
 * rb_data/val lists in the criterion properties.
 */
namespace Briraria.Delo.Srch.Reports;

public static class UodHelper
{
    /// <summary>
    /// Group 1 captures the value list and group 2 the display list, as in
    /// "rb_data(1;0)val(Yes;No)".
    /// </summary>
    private static readonly Regex _regexRbData = new Regex(@"rb_data\((.+?)\)val\((.+?)\)");

    public static string DispValueToView(string uod, string dispValue, string critValue)
    {
        string val = uod switch
        {
            "un_period_date_srch" or "un_period_date_srch_null" => DispDateValueToView(dispValue, critValue),
            "uod_em_rb" => DispEmRbValueToView(dispValue, critValue),
            "uod_num" => critValue,
            _ => string.Empty
        };
        // An empty or colon-less date range shows nothing, not the dispValue fallback.
        if (val == "isdatanull")
            return string.Empty;
        // Null from a formatter, or the empty string for an unlisted kind, falls through to
        // dispValue.
        if (!String.IsNullOrEmpty(val))
            return val;
        switch (dispValue)
        {
            case "notnull":
                return "не пусто";
            case "null":
                return "пусто";
            default:
                return dispValue;
        }
    }

    public static string DispValueToViewByUod(string uod, string uodProp, string critValue)
    {
        return uod == "un_flag"
            ? DispEnumDataToView(uodProp, critValue)
            : critValue;
    }

    private static string DispEnumDataToView(string uodProp, string critValue)
    {
        Match match = _regexRbData.Match(uodProp);
        if (!match.Success)
            return critValue;

        var values = match.Groups[1].Value.Split(';');
        var displayValues = match.Groups[2].Value.Split(';');

        // Zip pairs entries by position and stops at the shorter list; blank pairs are dropped.
        // Keys are display entries and values are stored entries, so with
        // "rb_data(1;0)val(Yes;No)" a critValue of "Yes" becomes "1". A duplicate display entry
        // makes ToDictionary throw.
        var dict = displayValues.Zip(values)
            .Where(x => !string.IsNullOrWhiteSpace(x.First) && !string.IsNullOrWhiteSpace(x.Second))
            .ToDictionary(x => x.First, y => y.Second);
        if (!dict.TryGetValue(critValue, out var convertedValue))
            return critValue;

        return convertedValue;
    }


    private static string DispEmRbValueToView(string dispValue, string critValue)
    {
        // dispValue holds "operator:value", for example "2:5".
        var (dv1, dv2) = SplitPair(dispValue);

        // "^" markers are removed before the range is split.
        if(!string.IsNullOrEmpty(critValue) && critValue.Contains("^"))
            critValue = critValue.Replace("^", "");
        
        // Without a colon both bounds stay null and the cases below keep dv2.
        var (cv1, cv2) = SplitRange(critValue);
        
        // With no value part in dispValue, the raw critValue is shown instead.
        if (string.IsNullOrEmpty(dv2)) dv2 = critValue;

        switch (dv1)
        {
            case "1": return $"равно {dv2}"; // =
            // The stored lower bound is one above the shown number: critValue "6:null" gives cv1
            // "6" and "больше 5". int.Parse throws on a non-numeric bound.
            case "2":
                if (!string.IsNullOrEmpty(cv1) && cv1 != "null")
                    dv2 = (int.Parse(cv1) - 1).ToString();
                return $"больше {dv2}"; // >
            case "3":
                // Mirrors case 2: upper bound "4" is shown as "меньше 5".
                if (!string.IsNullOrEmpty(cv2) && cv2 != "null")
                    dv2 = (int.Parse(cv2) + 1).ToString();
                return $"меньше {dv2}"; // <
            case "4":
                if (!string.IsNullOrEmpty(cv1) && cv1 != "null")
                    dv2 = cv1;
                return $"больше или равно {dv2}"; // >=
            case "5":
                if (!string.IsNullOrEmpty(cv2) && cv2 != "null")
                    dv2 = cv2;
                return $"меньше или равно {dv2}"; // <=
            case "6":
                dv2 = "";
                // Bounds "3" and "7" give "c 3 по 7"; a "null" bound drops its half.
                if (!string.IsNullOrEmpty(cv1) && cv1 != "null")
                    dv2 += $"c {cv1} ";
                if (!string.IsNullOrEmpty(cv2) && cv2 != "null")
                    dv2 += $"по {cv2}";
                return dv2; // ..
            case "7":
                // critValue "null:4|6" gives cv2 "4|6", so the first part 4 plus one is shown: "не
                // равно 5".
                if (!string.IsNullOrEmpty(cv2) && cv2.Contains('|'))
                {
                    cv1 = cv2.Split('|')[0];
                    dv2 = (int.Parse(cv1) + 1).ToString();
                }
                return $"не равно {dv2}";
            case "8":
                // cv2 "2|9" narrows to 3 and 8, giving "вне диапазона c 3 по 8".
                if (!string.IsNullOrEmpty(cv2) && cv2.Contains('|'))
                {
                    var arr = cv2.Split('|');
                    cv1 = (int.Parse(arr[0]) + 1).ToString();
                    cv2 = (int.Parse(arr[1]) - 1).ToString();
                }
                dv2 = "";
                if (!string.IsNullOrEmpty(cv1) && cv1 != "null")
                    dv2 += $"c {cv1} ";
                if (!string.IsNullOrEmpty(cv2) && cv2 != "null")
                    dv2 += $"по {cv2}";
                return $"вне диапазона {dv2}";
            case "9":
                return $"есть значение {dv2}";
            case "10":
                return $"нет значения {dv2}";
        }
        // Unknown operators return null so the caller falls back to dispValue.
        return null;
    }

    private static string DispDateValueToView(string dispValue, string critValue)
    {
        var (dv1, dv2) = SplitPair(dispValue);

        switch (dv1)
        {
            case "date.hnd":
                return BetweenDate(critValue);
            case "date.not_in_range":
                // The "^" markers are stripped before the range is formatted.
                return $"Вне диапазона дат {BetweenDate(critValue.Replace("^",""))}";
            case "date.now":
                return "сегодня";
            case "date.equal":
                // Shows only the text before the first colon of critValue.
                if (critValue?.Split(':')?.Length > 0)
                    return critValue?.Split(':')[0];
                // Falling out of the switch returns null, which triggers the caller's fallback.
                break;
            case "date.n_today":
                return $"сегодня + {dv2} дней";
            case "date.n_before":
                return $"+ {dv2} дней и ранее";
            case "date.n_after":
                return $"+ {dv2} дней и позднее";

            case "cur_week" or "date.cur_week":
                return "текущая неделя";
            case "date.cur_month" or "cur_month":
                return "текущий месяц";
            case "date.cur_quarter" or "cur_quarter":
                return "текущий квартал";
            case "cur_year" or "date.cur_year":
                return "текущий год";

            case "date.prev_week" or "prev_week":
                return "пред-щая неделя";
            case "prev_month" or "date.prev_month":
                return "пред-щий месяц";
            case "date.prev_quarter" or "prev_quarter":
                return "пред-щий квартал";
            case "prev_year" or "date.prev_year":
                return "пред-щий год";

            case "date.week":
                return "последняя неделя";
            case "date.month":
                return "последний месяц";
            case "date.quarter":
                return "последний квартал";
            case "date.year":
                return "последний год";
            case "date.notnull":
                return "не пусто";
            case "date.null":
                return "пусто";
        }
        return null;
    }

    private static string BetweenDate(string dateCrit)
    {
        // Returns the "isdatanull" marker, which DispValueToView turns into an empty display.
        if (String.IsNullOrEmpty(dateCrit)
            || !dateCrit.Contains(':'))
            return "isdatanull";

        // "a:b" becomes "c a по b"; a bound equal to "null" is left out.
        var (cd1, cd2) = SplitPair(dateCrit);

        var result = "";
        if (!string.IsNullOrEmpty(cd1) && cd1 != "null")
            result += $"c {cd1} ";
        if (!string.IsNullOrEmpty(cd2) && cd2 != "null")
            result += $"по {cd2}";
        return result;
    }

    /// <summary>
    /// An escaped "\:" is swapped for a placeholder before splitting and restored in the first two
    /// parts, so "x\:y:z" yields ("x:y", "z"). Parts past the second are dropped, and null or empty
    /// input yields (null, null).
    /// </summary>
    private static (string, string) SplitPair(string value)
    {
        if (!string.IsNullOrEmpty(value) && value.Contains("\\:"))
            value = value.Replace("\\:", "dPt");
        var arr = !string.IsNullOrEmpty(value) ? value.Split(':') : Array.Empty<string>();
        if (arr.Length != 0 && value.Contains("dPt"))
        {
            arr[0] = arr[0].Replace("dPt", ":");
            if (arr.Length > 1) arr[1] = arr[1].Replace("dPt", ":");
        }
        var val1 = arr.Length != 0 ? arr[0] : null;
        var val2 = arr.Length > 1 ? arr[1] : null;
        return (val1, val2);
    }

    private static (string, string) SplitRange(string value)
    {
        // A value with no colon is treated as having no bounds.
        if (string.IsNullOrEmpty(value) || !value.Contains(':'))
            return (null, null);

        return SplitPair(value);
    }
}
