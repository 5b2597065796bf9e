/*
 * Maps the project's AvailableColors enum to System.Drawing.Color through an extension method, one
 * fixed arm per supported colour. Any value without an arm falls back to black instead of
 * throwing.
 */
using Briraria.Delo.Srch.Reports.DocumentEnums;

using System.Drawing;

namespace Briraria.Delo.Srch.Reports.DocumentBuilders
{
    /// <summary>
    /// Holds only the colour conversion, so any AvailableColors value can call ToColor directly,
    /// for example the TextColor stored on a text fragment.
    /// </summary>
    public static class WorksheetBuilderExtensions
    {
        /// <summary>
        /// Each arm maps an enum member to the Color property of the same name, such as Gray to
        /// Color.Gray. The one spelling difference is Burlywood, which maps to Color.BurlyWood.
        /// </summary>
        public static Color ToColor(this AvailableColors availableColor)
        {
            // The discard arm returns Color.Black for any enum member not listed and for an
            // undefined value cast to the enum. A colour added to AvailableColors without an arm
            // here comes out black.
            return availableColor switch
            {
                AvailableColors.Blue => Color.Blue,
                AvailableColors.Green => Color.Green,
                AvailableColors.Red => Color.Red,
                AvailableColors.Yellow => Color.Yellow,
                AvailableColors.Gray => Color.Gray,
                AvailableColors.Gold => Color.Gold,
                AvailableColors.AliceBlue => Color.AliceBlue,
                AvailableColors.AntiqueWhite => Color.AntiqueWhite,
                AvailableColors.Aqua => Color.Aqua,
                AvailableColors.Aquamarine => Color.Aquamarine,
                AvailableColors.Azure => Color.Azure,
                AvailableColors.BlueViolet => Color.BlueViolet,
                AvailableColors.Brown => Color.Brown,
                AvailableColors.Burlywood => Color.BurlyWood,
                AvailableColors.Coral => Color.Coral,
                AvailableColors.Cyan => Color.Cyan,
                AvailableColors.DarkBlue => Color.DarkBlue,
                AvailableColors.DarkCyan => Color.DarkCyan,
                AvailableColors.DarkGoldenrod => Color.DarkGoldenrod,
                AvailableColors.DarkGray => Color.DarkGray,
                AvailableColors.DarkGreen => Color.DarkGreen,
                AvailableColors.DarkRed => Color.DarkRed,
                AvailableColors.DarkSalmon => Color.DarkSalmon,
                AvailableColors.DarkSeaGreen => Color.DarkSeaGreen,
                AvailableColors.DarkSlateGray => Color.DarkSlateGray,
                AvailableColors.DarkTurquoise => Color.DarkTurquoise,
                AvailableColors.DarkViolet => Color.DarkViolet,
                AvailableColors.GreenYellow => Color.GreenYellow,
                AvailableColors.LightBlue => Color.LightBlue,
                AvailableColors.LightGreen => Color.LightGreen,
                AvailableColors.LightSteelBlue => Color.LightSteelBlue,
                AvailableColors.LightYellow => Color.LightYellow,
                AvailableColors.White => Color.White,
                AvailableColors.WhiteSmoke => Color.WhiteSmoke,
                _ => Color.Black
            };
        }
    }


}
