/*
 * Describes the layout of one table cell: four paddings, width, vertical alignment, and horizontal
 * and vertical merge modes. Paddings can be set all at once or selectively, and Reset returns
 * every value to its starting state.
 */
using Briraria.Delo.Srch.Reports.DocumentEnums;

namespace Briraria.Delo.Srch.Reports.DocumentFragments;

public class CellFragment
{
    public double LeftPadding { get; set; }
    public double RightPadding { get; set; }
    public double TopPadding { get; set; }
    public double BottomPadding { get; set; }
    public double Width { get; set; }
    public AvailableCellVerticalAlignment CellVerticalAlignment { get; set; } = AvailableCellVerticalAlignment.Center;
    public AvailableCellMerge HorizontalCellMerge { get; set; }
    public AvailableCellMerge VerticalCellMerge { get; set; }

    public void SetSamePaddings(double paddingValue)
    {
        LeftPadding = paddingValue;
        RightPadding = paddingValue;
        TopPadding = paddingValue;
        BottomPadding = paddingValue;
    }

    /// <summary>
    /// Only the arguments that are given change their padding; for example, SetPaddings(top: 4)
    /// sets TopPadding to 4 and leaves the other three as they were.
    /// </summary>
    public void SetPaddings(double? left = null, double? right = null, double? top = null, double? bottom = null)
    {
        if (left is not null)
        {
            LeftPadding = (double)left;
        }

        if (right is not null)
        {
            RightPadding = (double)right;
        }

        if (top is not null)
        {
            TopPadding = (double)top;
        }

        if (bottom is not null)
        {
            BottomPadding = (double)bottom;
        }
    }

    /// <summary>
    /// Alignment returns to Center, matching the property initializer, and both merge modes return
    /// to None.
    /// </summary>
    public void Reset()
    {
        LeftPadding = 0;
        RightPadding = 0;
        TopPadding = 0;
        BottomPadding = 0;
        Width = 0;
        CellVerticalAlignment = AvailableCellVerticalAlignment.Center;
        HorizontalCellMerge = AvailableCellMerge.None;
        VerticalCellMerge = AvailableCellMerge.None;
    }
}
