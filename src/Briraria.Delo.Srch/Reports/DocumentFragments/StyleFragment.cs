/*
 * Extends the shared font settings with a cell fill pattern, horizontal and vertical alignment,
 * text wrapping, four border line types and a rotation angle. The fill pattern defaults to Solid,
 * and wrapping starts switched on.
 */
using Briraria.Delo.Srch.Reports.DocumentEnums;

namespace Briraria.Delo.Srch.Reports.DocumentFragments;

public class StyleFragment : BaseTextFragment
{
    public AvailableBackgroundTypes Pattern { get; set; } = AvailableBackgroundTypes.Solid;
    public AvailableTextAlignmentTypes HorizontalAlignment { get; set; }
    public AvailableTextAlignmentTypes VerticalAlignment { get; set; }
    public bool IsTextWrapped { get; set; } = true;
    public AvailableBorderTypes LeftBorder { get; set; }
    public AvailableBorderTypes RightBorder { get; set; }
    public AvailableBorderTypes BottomBorder { get; set; }
    public AvailableBorderTypes TopBorder { get; set; }
    public int Rotation { get; set; }
}
