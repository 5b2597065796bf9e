/*
 * Holds an indentation level and bold and italic flags for a cell. Both flags default to off.
 */
namespace Briraria.Delo.Srch.Reports.DocumentFragments
{
    public class CellStyleFragment
    {
        public int IndentLevel { get; set; }

        public bool IsBold { get; set; } = false;

        public bool IsItalic { get; set; } = false;
    }
}
