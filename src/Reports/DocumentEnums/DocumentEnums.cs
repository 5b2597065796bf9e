/*
 * Layout enumerations for report builders: fit modes, border weights, named colors and text
 * alignment. IOfficeDocument takes AvailableColors from this namespace for row and cell text
 * color.
 */
namespace Briraria.Delo.Srch.Reports.DocumentEnums
{
    /// <summary>
    /// Numbering starts at 1, so default(AutoFitMode), which is 0, is not a named member.
    /// </summary>
    public enum AutoFitMode
    {
        Cell = 1,
        Row = 2,
        All = 3,
    }

    public enum AvailableBorderTypes
    {
        None = 0,
        Thin = 1,
        Medium = 2,
        Dashed = 3,
        Dotted = 4,
        Thick = 5,
        Double = 6,
    }

    /// <summary>
    /// Members run contiguously from 0 to 34, so Black is the default value.
    /// </summary>
    public enum AvailableColors
    {
        Black = 0,
        Blue = 1,
        Green = 2,
        Red = 3,
        Yellow = 4,
        Gray = 5,
        Gold = 6,
        AliceBlue = 7,
        AntiqueWhite = 8,
        Aqua = 9,
        Aquamarine = 10,
        Azure = 11,
        BlueViolet = 12,
        Brown = 13,
        Burlywood = 14,
        Coral = 15,
        Cyan = 16,
        DarkBlue = 17,
        DarkCyan = 18,
        DarkGoldenrod = 19,
        DarkGray = 20,
        DarkGreen = 21,
        DarkRed = 22,
        DarkSalmon = 23,
        DarkSeaGreen = 24,
        DarkSlateGray = 25,
        DarkTurquoise = 26,
        DarkViolet = 27,
        GreenYellow = 28,
        LightBlue = 29,
        LightGreen = 30,
        LightSteelBlue = 31,
        LightYellow = 32,
        White = 33,
        WhiteSmoke = 34,
    }

    /// <summary>
    /// This one enum mixes horizontal positions (Left, Right) and vertical ones (Top, Bottom), with
    /// Center shared by both.
    /// </summary>
    public enum AvailableTextAlignmentTypes
    {
        Left = 0,
        Right = 1,
        Top = 2,
        Bottom = 3,
        Center = 4,
    }
}
