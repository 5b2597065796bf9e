/*
 * Translates the project's own option enums into the matching Aspose.Words enums used when
 * building tables, paragraphs, saved files and reports. Each conversion pairs a private static
 * lookup table with a public extension method. The method looks its value up with TryGetValue and
 * returns a fixed default when there is no entry, so an unmapped value never throws. The tables
 * are built once when the type initializes and are only read afterwards.
 */
using System.Collections.Generic;
using Aspose.Words;
using Aspose.Words.Reporting;
using Aspose.Words.Tables;

namespace Briraria.Delo.Srch.Reports.Documents;

public static class DocumentBuilderHelper
{
    /// <summary>
    /// There are four rows here. A member added to the source enum without a row here will come out
    /// left-aligned without any error.
    /// </summary>
    private static readonly Dictionary<AvailableParagraphAlignments, ParagraphAlignment>
        ParagraphAlignmentMap =
            new Dictionary<AvailableParagraphAlignments, ParagraphAlignment>
            {
                { AvailableParagraphAlignments.Left, ParagraphAlignment.Left },
                { AvailableParagraphAlignments.Right, ParagraphAlignment.Right },
                { AvailableParagraphAlignments.Center, ParagraphAlignment.Center },
                { AvailableParagraphAlignments.Justify, ParagraphAlignment.Justify }
            };

    /// <summary>
    /// Returns Left for any value that is not a key. One example is an integer cast to the enum
    /// that matches none of the four entries.
    /// </summary>
    public static ParagraphAlignment GetParagraphAlignment(this AvailableParagraphAlignments paragraphAlignments)
    {
        if (!ParagraphAlignmentMap.TryGetValue(paragraphAlignments, out var alignment))
            return ParagraphAlignment.Left;

        return alignment;
    }

    /// <summary>
    /// This table has no Both or Justify style entry, only the three listed positions.
    /// </summary>
    private static readonly Dictionary<AvailableCellVerticalAlignment, CellVerticalAlignment>
        CellVerticalAlignmentMap =
            new Dictionary<AvailableCellVerticalAlignment, CellVerticalAlignment>
            {
                { AvailableCellVerticalAlignment.Center, CellVerticalAlignment.Center },
                { AvailableCellVerticalAlignment.Top, CellVerticalAlignment.Top },
                { AvailableCellVerticalAlignment.Bottom, CellVerticalAlignment.Bottom }
            };

    /// <summary>
    /// An unmapped value falls back to Center, not Top. Cell content is then centred vertically
    /// instead of the call failing.
    /// </summary>
    public static CellVerticalAlignment GetCellVerticalAlignment(this AvailableCellVerticalAlignment cellVerticalAlignment)
    {
        if (!CellVerticalAlignmentMap.TryGetValue(cellVerticalAlignment, out var alignment))
            return CellVerticalAlignment.Center;

        return alignment;
    }

    /// <summary>
    /// Each row maps to the Aspose member of the same name. This keeps callers from referencing
    /// Aspose.Words.Tables directly for this choice.
    /// </summary>
    private static readonly Dictionary<AvailableFitBehavior, AutoFitBehavior>
        AutoFitBehaviorMap =
            new Dictionary<AvailableFitBehavior, AutoFitBehavior>
            {
                { AvailableFitBehavior.AutoFitToWindow, AutoFitBehavior.AutoFitToWindow },
                { AvailableFitBehavior.AutoFitToContents, AutoFitBehavior.AutoFitToContents },
                { AvailableFitBehavior.FixedColumnWidths, AutoFitBehavior.FixedColumnWidths }
            };

    /// <summary>
    /// The default is FixedColumnWidths. An unrecognised choice then keeps columns at their set
    /// widths rather than resizing them to the window or the content.
    /// </summary>
    public static AutoFitBehavior GetAutoFitBehavior(this AvailableFitBehavior fitBehavior)
    {
        if (!AutoFitBehaviorMap.TryGetValue(fitBehavior, out var behavior))
            return AutoFitBehavior.FixedColumnWidths;

        return behavior;
    }

    /// <summary>
    /// Only Docx and Pdf are mapped. Every other source value takes the fallback below.
    /// </summary>
    private static readonly Dictionary<AvailableSaveFormats, SaveFormat>
        SaveFormatMap =
            new Dictionary<AvailableSaveFormats, SaveFormat>
            {
                { AvailableSaveFormats.Docx, SaveFormat.Docx },
                { AvailableSaveFormats.Pdf, SaveFormat.Pdf }
            };

    /// <summary>
    /// Any value without an entry yields Docx. A document saved with the result is then written in
    /// Word format whatever was requested.
    /// </summary>
    public static SaveFormat GetSaveFormat(this AvailableSaveFormats saveFormat)
    {
        if (!SaveFormatMap.TryGetValue(saveFormat, out var format))
            return SaveFormat.Docx;

        return format;
    }

    /// <summary>
    /// Covers the three break kinds that DocumentBuilder.InsertBreak is commonly given here.
    /// Section and column breaks have no row.
    /// </summary>
    private static readonly Dictionary<AvailableBreakTypes, BreakType>
        BreakTypeMap =
            new Dictionary<AvailableBreakTypes, BreakType>
            {
                { AvailableBreakTypes.ParagraphBreak, BreakType.ParagraphBreak },
                { AvailableBreakTypes.LineBreak, BreakType.LineBreak },
                { AvailableBreakTypes.PageBreak, BreakType.PageBreak }
            };

    /// <summary>
    /// Falls back to ParagraphBreak. An unknown value then starts a new paragraph rather than a new
    /// line or page.
    /// </summary>
    public static BreakType GetBreakType(this AvailableBreakTypes breakType)
    {
        if (!BreakTypeMap.TryGetValue(breakType, out var type))
            return BreakType.ParagraphBreak;

        return type;
    }

    /// <summary>
    /// Previous and First are the horizontal or vertical merge markers. First opens a merged range
    /// and Previous joins the cell to the one before it.
    /// </summary>
    private static readonly Dictionary<AvailableCellMerge, CellMerge>
        CellMergeMap =
            new Dictionary<AvailableCellMerge, CellMerge>
            {
                { AvailableCellMerge.None, CellMerge.None },
                { AvailableCellMerge.Previous, CellMerge.Previous },
                { AvailableCellMerge.First, CellMerge.First }
            };

    /// <summary>
    /// An unmapped value returns CellMerge.None, which leaves the cell unmerged.
    /// </summary>
    public static CellMerge GetCellMerge(this AvailableCellMerge cellsMerge)
    {
        if (!CellMergeMap.TryGetValue(cellsMerge, out var merge))
            return CellMerge.None;

        return merge;
    }

    /// <summary>
    /// Eleven styles are listed, each mapped to the Aspose LineStyle of the same name.
    /// </summary>
    private static readonly Dictionary<AvailableBorderLineTypes, LineStyle>
        BorderLineTypeMap =
            new Dictionary<AvailableBorderLineTypes, LineStyle>
            {
                { AvailableBorderLineTypes.None, LineStyle.None },
                { AvailableBorderLineTypes.Single, LineStyle.Single },
                { AvailableBorderLineTypes.Thick, LineStyle.Thick },
                { AvailableBorderLineTypes.Double, LineStyle.Double },
                { AvailableBorderLineTypes.Hairline, LineStyle.Hairline },
                { AvailableBorderLineTypes.Dot, LineStyle.Dot },
                { AvailableBorderLineTypes.Triple, LineStyle.Triple },
                { AvailableBorderLineTypes.Wave, LineStyle.Wave },
                { AvailableBorderLineTypes.DoubleWave, LineStyle.DoubleWave },
                { AvailableBorderLineTypes.Outset, LineStyle.Outset },
                { AvailableBorderLineTypes.Inset, LineStyle.Inset }
            };

    /// <summary>
    /// The fallback is LineStyle.None, so an unmapped type draws no border at all instead of
    /// failing.
    /// </summary>
    public static LineStyle GetBorderLineStyle(this AvailableBorderLineTypes borderLineTypes)
    {
        if (!BorderLineTypeMap.TryGetValue(borderLineTypes, out var lineType))
            return LineStyle.None;

        return lineType;
    }

    /// <summary>
    /// Each key maps to exactly one build option.
    /// </summary>
    private static readonly Dictionary<AvailableReportEngineOptions, ReportBuildOptions>
        ReportBuildOptionsMap =
            new Dictionary<AvailableReportEngineOptions, ReportBuildOptions>
            {
                { AvailableReportEngineOptions.None, ReportBuildOptions.None },
                { AvailableReportEngineOptions.AllowMissingMembers, ReportBuildOptions.AllowMissingMembers },
                { AvailableReportEngineOptions.RemoveEmptyParagraphs, ReportBuildOptions.RemoveEmptyParagraphs },
                { AvailableReportEngineOptions.InlineErrorMessages, ReportBuildOptions.InlineErrorMessages },
                {
                    AvailableReportEngineOptions.UseLegacyHeaderFooterVisiting,
                    ReportBuildOptions.UseLegacyHeaderFooterVisiting
                },
                {
                    AvailableReportEngineOptions.RespectJpegExifOrientation,
                    ReportBuildOptions.RespectJpegExifOrientation
                },
                { AvailableReportEngineOptions.UpdateFieldsSyntaxAware, ReportBuildOptions.UpdateFieldsSyntaxAware }
            };

    /// <summary>
    /// A value that is not present as a key returns None, and this includes one formed by combining
    /// several members. The report engine is then set up with no extra options.
    /// </summary>
    public static ReportBuildOptions GetReportBuildOptions(this AvailableReportEngineOptions engineOption)
    {
        if (!ReportBuildOptionsMap.TryGetValue(engineOption, out var reportBuildOptions))
            return ReportBuildOptions.None;

        return reportBuildOptions;
    }
}
