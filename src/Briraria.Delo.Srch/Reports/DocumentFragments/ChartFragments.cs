/*
 * Describes a chart to be placed on a sheet: its type, the rectangle of cells it occupies, one
 * entry per data series, the category data, an optional title and a bag of extra options keyed by
 * name. Every constructor checks each series reference and the category reference for the '{...}'
 * form before storing anything. An instance built through a constructor therefore carries
 * references that passed this check.
 */
using Briraria.Delo.Srch.Reports.DocumentEnums;

namespace Briraria.Delo.Srch.Reports.DocumentFragments;

/// <summary>
/// Title text and formatting; TextSize is an integer point size that defaults to 10.
/// </summary>
public class TitleChartFragments
{
    public string TitleText { get; set; } = string.Empty;
    public bool IsBold { get; set; }
    public bool IsItalic { get; set; }
    public int TextSize { get; set; } = 10;

    public TitleChartFragments()
    {
    }

    public TitleChartFragments(string titleText, bool isBold = false, bool isItalic = false, int textSize = 10)
    {
        TitleText = titleText;
        IsBold = isBold;
        IsItalic = isItalic;
        TextSize = textSize;
    }
}

/// <summary>
/// One data series: NSeriesText becomes the series name and NSeriesSequency its data reference,
/// which the chart constructors require in the '{...}' form.
/// </summary>
public class NSeriesFragments
{
    public string NSeriesText { get; set; } = string.Empty;
    public string NSeriesSequency { get; set; } = string.Empty;
}

public class ChartFragments
{
    public AvailableChartTypes ChartType { get; set; }
    /// <summary>
    /// The four corner coordinates all default to 1, and every constructor overwrites them.
    /// </summary>
    public int UpperLeftRow { get; set; } = 1;
    public int UpperLeftColumn { get; set; } = 1;
    public int LowerRightRow { get; set; } = 1;
    public int LowerRightColumn { get; set; } = 1;
    public List<NSeriesFragments> NSeriesSequency { get; set; } = new();
    public string CategorySequency { get; set; } = string.Empty;
    /// <summary>
    /// Starts as a fresh instance rather than null, so constructors that take no title still give
    /// the chart an empty title text. Setting it to null makes XlsxBuilder skip title setup.
    /// </summary>
    public TitleChartFragments? Title { get; set; } = new();
    /// <summary>
    /// Free-form options keyed by name; the overloads without a parameters argument keep this empty
    /// dictionary.
    /// </summary>
    public Dictionary<string, object?> AdditionalParameters { get; set; } = new();

    /// <summary>
    /// Validation runs first, so a bad reference throws ArgumentException before any property is
    /// assigned.
    /// </summary>
    public ChartFragments(List<NSeriesFragments> nseriesSequence, string categorySequency, AvailableChartTypes chartType,
        int upperLeftRow, int upperLeftColumn, int lowerRightRow, int lowerRightColumn)
    {
        ValidateNSeriesSequence(nseriesSequence);
        ValidateCategorySequence(categorySequency);

        NSeriesSequency = nseriesSequence;
        CategorySequency = categorySequency;
        ChartType = chartType;
        UpperLeftRow = upperLeftRow;
        UpperLeftColumn = upperLeftColumn;
        LowerRightRow = lowerRightRow;
        LowerRightColumn = lowerRightColumn;
    }

    public ChartFragments(List<NSeriesFragments> nseriesSequence, string categorySequency, AvailableChartTypes chartType,
        Dictionary<string, object?> parameters, int upperLeftRow, int upperLeftColumn, int lowerRightRow, int lowerRightColumn)
    {
        ValidateNSeriesSequence(nseriesSequence);
        ValidateCategorySequence(categorySequency);

        NSeriesSequency = nseriesSequence;
        CategorySequency = categorySequency;
        ChartType = chartType;
        AdditionalParameters = parameters;
        UpperLeftRow = upperLeftRow;
        UpperLeftColumn = upperLeftColumn;
        LowerRightRow = lowerRightRow;
        LowerRightColumn = lowerRightColumn;
    }

    public ChartFragments(List<NSeriesFragments> nseriesSequence, string categorySequency,
        TitleChartFragments title, AvailableChartTypes chartType,
        Dictionary<string, object?> parameters, int upperLeftRow, int upperLeftColumn, int lowerRightRow, int lowerRightColumn)
    {
        ValidateNSeriesSequence(nseriesSequence);
        ValidateCategorySequence(categorySequency);

        NSeriesSequency = nseriesSequence;
        CategorySequency = categorySequency;
        Title = title;
        ChartType = chartType;
        AdditionalParameters = parameters;
        UpperLeftRow = upperLeftRow;
        UpperLeftColumn = upperLeftColumn;
        LowerRightRow = lowerRightRow;
        LowerRightColumn = lowerRightColumn;
    }

    public ChartFragments(List<NSeriesFragments> nseriesSequence, string categorySequency, TitleChartFragments title, AvailableChartTypes chartType,
        int upperLeftRow, int upperLeftColumn, int lowerRightRow, int lowerRightColumn)
    {
        ValidateNSeriesSequence(nseriesSequence);
        ValidateCategorySequence(categorySequency);

        NSeriesSequency = nseriesSequence;
        CategorySequency = categorySequency;
        Title = title;
        ChartType = chartType;
        UpperLeftRow = upperLeftRow;
        UpperLeftColumn = upperLeftColumn;
        LowerRightRow = lowerRightRow;
        LowerRightColumn = lowerRightColumn;
    }


    #region Методы для проверки значений параметров.

    /// <summary>
    /// An empty list passes. Series are checked in order, and the first bad reference stops the
    /// loop with the exception.
    /// </summary>
    private static void ValidateNSeriesSequence(List<NSeriesFragments> nseriesSequence)
    {
        foreach (var series in nseriesSequence)
        {
            ValidateFormat(series.NSeriesSequency, nameof(series.NSeriesSequency));
        }
    }

    private static void ValidateCategorySequence(string categorySequency)
    {
        ValidateFormat(categorySequency, nameof(CategorySequency));
    }

    private static void ValidateFormat(string value, string parameterName)
    {
        // The reference must be non-blank, start with '{', end with '}' and hold at least one
        // character between them. "{A}" passes, "{}" fails on length, and "A1:A5" fails on the
        // braces.
        if (string.IsNullOrWhiteSpace(value) || !value.StartsWith("{") || !value.EndsWith("}") || value.Length < 3)
        {
            throw new ArgumentException($"Параметр '{parameterName}' должен соответствовать формату '{{...}}'. Получено: '{value}'.");
        }
    }

    #endregion
}
