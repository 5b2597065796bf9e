/*
 * Translates the report layer's own formatting enums for borders, backgrounds, chart types, text
 * alignment and save formats into Aspose.Cells enum values through private static lookup tables.
 * Each public getter does a single dictionary lookup and returns a fixed default when the value
 * has no entry, so an unmapped member never raises an error. The tables are only read after type
 * initialization and hold no per-call state.
 */
using Aspose.Cells;
using Aspose.Cells.Charts;
using Briraria.Delo.Srch.Reports.DocumentEnums;

namespace Briraria.Delo.Srch.Reports.Documents;

public static class WorksheetBuilderHelper
{
    /// <summary>
    /// Only the six listed border styles map to Aspose values; every other member goes through the
    /// fallback in GetCellBorderType.
    /// </summary>
    private static readonly Dictionary<AvailableBorderTypes, CellBorderType> BorderTypeMap = new()
    {
        { AvailableBorderTypes.Thin, CellBorderType.Thin },
        { AvailableBorderTypes.Thick, CellBorderType.Thick },
        { AvailableBorderTypes.Medium, CellBorderType.Medium },
        { AvailableBorderTypes.Dashed, CellBorderType.Dashed },
        { AvailableBorderTypes.Dotted, CellBorderType.Dotted },
        { AvailableBorderTypes.Double, CellBorderType.Double },
    };

    public static CellBorderType GetCellBorderType(AvailableBorderTypes borders)
    {
        // Any value not in BorderTypeMap yields CellBorderType.None instead of throwing.
        return BorderTypeMap.TryGetValue(borders, out var value) 
            ? value 
            : CellBorderType.None;
    }
    
    private static readonly Dictionary<AvailableBackgroundTypes, BackgroundType> BackgroundTypeMap = new()
    {
        { AvailableBackgroundTypes.Solid, BackgroundType.Solid },
        { AvailableBackgroundTypes.HorizontalStripe, BackgroundType.HorizontalStripe },
        { AvailableBackgroundTypes.VerticalStripe, BackgroundType.VerticalStripe },
    };

    private static readonly Dictionary<AvailableChartTypes, ChartType> ChartTypeMap = new()
    {
        { AvailableChartTypes.Line, ChartType.Line },
        { AvailableChartTypes.Bar, ChartType.Bar },
        { AvailableChartTypes.Pyramid, ChartType.Pyramid },
    };

    /// <summary>
    /// Left has no entry; it is produced only by the fallback in GetAvailableTextAlignment, so any
    /// unlisted value resolves to Left.
    /// </summary>
    private static readonly Dictionary<AvailableTextAlignmentTypes, TextAlignmentType> TextAlignmentMap = new()
    {
        { AvailableTextAlignmentTypes.Right, TextAlignmentType.Right },
        { AvailableTextAlignmentTypes.Top, TextAlignmentType.Top },
        { AvailableTextAlignmentTypes.Bottom, TextAlignmentType.Bottom },
        { AvailableTextAlignmentTypes.Center, TextAlignmentType.Center },
    };

    public static TextAlignmentType GetAvailableTextAlignment(AvailableTextAlignmentTypes textAlignment)
    {
        return TextAlignmentMap.TryGetValue(textAlignment, out var alignment)
            ? alignment
            : TextAlignmentType.Left;
    }
    
    public static BackgroundType GetAvailableBackgroundType(AvailableBackgroundTypes backgroundType)
    {
        // Unlisted background values resolve to BackgroundType.None.
        return BackgroundTypeMap.TryGetValue(backgroundType, out var type) 
            ? type 
            : BackgroundType.None;
    }

    public static ChartType GetAvailableChartType(AvailableChartTypes chartType)
    {
        // Unlisted chart types fall back to Line, so a chart type is still returned rather than an
        // error.
        return ChartTypeMap.TryGetValue(chartType, out var type)
            ? type
            : ChartType.Line;
    }

    private static readonly Dictionary<AvailableSaveFormats, SaveFormat> SaveFormatMap = new()
    {
        { AvailableSaveFormats.Xlsx, SaveFormat.Xlsx },
        { AvailableSaveFormats.Excel97To2003, SaveFormat.Excel97To2003 },
    };

    public static SaveFormat GetSaveFormat(AvailableSaveFormats saveFormat)
    {
        // Unlisted formats resolve to Xlsx, the same result as an explicit Xlsx request.
        return SaveFormatMap.TryGetValue(saveFormat, out var format)
            ? format
            : SaveFormat.Xlsx;
    }
}
