/*
 * A piece of report text with caps, underline and optional color settings, which Reset returns to
 * empty defaults.
 */
using Briraria.Delo.Srch.Reports.DocumentEnums;

namespace Briraria.Delo.Srch.Reports.Documents
{
    public sealed class TextFragment: BaseTextFragment
    {
        public string Text { get; set; } = string.Empty;

        public bool AllCaps { get; set; }
        public bool IsUnderline { get; set; }
        public AvailableColors? TextColor { get; set; }

        public override void Reset()
        {
            Text = string.Empty;
            AllCaps = false;
            IsUnderline = false;
            TextColor = null;
            // The base class's inherited state is cleared too, after this class's own fields.
            base.Reset();
        }

    }
}
