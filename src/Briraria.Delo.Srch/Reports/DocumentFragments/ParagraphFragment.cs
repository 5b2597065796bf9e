/*
 * Holds paragraph spacing and alignment. SetSpaces changes only the values that are not null, and
 * Reset zeroes both spaces and sets alignment to Left.
 */
using Briraria.Delo.Srch.Reports.DocumentEnums;

namespace Briraria.Delo.Srch.Reports.DocumentFragments;

public class ParagraphFragment
{
    public double SpaceBefore { get; set; }
    public double SpaceAfter { get; set; }
    /// <summary>
    /// There is no initializer, so a new instance starts with the enum's default value until Reset
    /// runs.
    /// </summary>
    public AvailableParagraphAlignments ParagraphAlignmet { get; set; }

    public void SetSpaces(double? before, double? after)
    {
        if (before is not null)
        {
            SpaceBefore = (double)before;
        }

        if (after is not null)
        {
            SpaceAfter = (double)after;
        }
    }

    public void Reset()
    {
        SpaceBefore = 0;
        SpaceAfter = 0;
        ParagraphAlignmet = AvailableParagraphAlignments.Left;
    }
}
