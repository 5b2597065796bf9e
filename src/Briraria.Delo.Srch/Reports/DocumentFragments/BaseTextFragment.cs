/*
 * Holds shared font settings for text fragments, defaulting to Times New Roman at size 10, neither
 * bold nor italic; Reset restores those same defaults.
 */
using Briraria.Delo.Srch.Reports.DocumentEnums;

namespace Briraria.Delo.Srch.Reports.DocumentFragments;

public abstract class BaseTextFragment
{
    public virtual string FontName { get; set; } = "Times New Roman";
    public virtual double FontSize { get; set; } = 10;
    public virtual bool IsBold { get; set; }
    public virtual bool IsItalic { get; set; }

    public virtual void Reset()
    {
        FontName = "Times New Roman";
        IsBold = false;
        IsItalic = false;
        FontSize = 10;
    }
}
