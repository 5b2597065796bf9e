/*
 * Enumerations IOfficeDocument uses from this namespace for border lines, breaks, fit behavior,
 * report engine options and save formats, plus background, cell merge, vertical alignment, chart
 * and paragraph alignment choices. AvailableBorderLineTypes here is distinct from
 * AvailableBorderTypes in the DocumentEnums namespace.
 */
namespace Briraria.Delo.Srch.Reports.Documents
{
    public enum AvailableBackgroundTypes
    {
        None = 0,
        Solid = 1,
        HorizontalStripe = 2,
        VerticalStripe = 3,
    }

    public enum AvailableBorderLineTypes
    {
        None = 0,
        Single = 1,
        Thick = 2,
        Double = 3,
        Hairline = 4,
        Dot = 5,
        Triple = 6,
        Wave = 7,
        DoubleWave = 8,
        Outset = 9,
        Inset = 10,
    }

    public enum AvailableBreakTypes
    {
        ParagraphBreak = 0,
        PageBreak = 1,
        LineBreak = 2,
    }

    public enum AvailableCellMerge
    {
        None = 0,
        First = 1,
        Previous = 2,
    }

    public enum AvailableCellVerticalAlignment
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
    }

    public enum AvailableChartTypes
    {
        Bar = 0,
        Pyramid = 1,
        Line = 2,
    }

    public enum AvailableFitBehavior
    {
        AutoFitToContents = 0,
        AutoFitToWindow = 1,
        FixedColumnWidths = 2,
    }

    public enum AvailableParagraphAlignments
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Justify = 3,
    }

    /// <summary>
    /// Values are powers of two, so they can be combined bitwise even without a Flags attribute.
    /// ConfigureReportEngineOptions receives them as an array instead. None is 0 and adds nothing
    /// to a combination.
    /// </summary>
    public enum AvailableReportEngineOptions
    {
        None = 0,
        AllowMissingMembers = 1,
        RemoveEmptyParagraphs = 2,
        InlineErrorMessages = 4,
        UseLegacyHeaderFooterVisiting = 8,
        RespectJpegExifOrientation = 16,
        UpdateFieldsSyntaxAware = 32,
    }

    public enum AvailableSaveFormats
    {
        Docx = 0,
        Pdf = 1,
        Xlsx = 2,
        Excel97To2003 = 3,
    }
}
