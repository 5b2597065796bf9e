/*
 * Builds a table as rows of cells, where each cell carries required layout settings and optional
 * text and paragraph settings. Rows and cells are kept in private lists that are exposed
 * read-only. They change only through the add and remove methods, so callers cannot replace the
 * collections.
 */
namespace Briraria.Delo.Srch.Reports.DocumentFragments;

public class TableFragment
{
    public bool AllowAutoFit { get; set; } = true;

    private readonly List<RowModel> _rows = new();
    /// <summary>
    /// The read-only view wraps the same list, so rows added later show up through it.
    /// </summary>
    public IReadOnlyList<RowModel> Rows => _rows;

    public bool ClearBoarders { get; private set; }

    public void SetClearBoarders(bool clear)
    {
        ClearBoarders = clear;
    }

    public void AddRow(RowModel row)
    {
        _rows.Add(row);
    }

    /// <summary>
    /// Removes the first matching row only. RowModel does not override equality, so the match is by
    /// reference, and a row not in the table is ignored.
    /// </summary>
    public void RemoveRow(RowModel row)
    {
        _rows.Remove(row);
    }

    /// <summary>
    /// Clears the rows and the border flag but leaves AllowAutoFit unchanged.
    /// </summary>
    public void Reset()
    {
        _rows.Clear();
        ClearBoarders = false;
    }
}

public class RowModel
{
    private readonly List<CellModel> _cells = new();
    public IReadOnlyList<CellModel> Cells => _cells;

    public void AddCell(CellModel cell)
    {
        _cells.Add(cell);
    }

    public void RemoveCell(CellModel cell)
    {
        _cells.Remove(cell);
    }

    public void Reset()
    {
        _cells.Clear();
    }
}

/// <summary>
/// Null is rejected for the cell settings both in the constructors and in the setter. The text and
/// paragraph settings may stay null, as the overloads without them leave them.
/// </summary>
public class CellModel
{
    private CellFragment _cellFragments;
    public CellFragment CellFragments
    {
        get => _cellFragments;
        set => _cellFragments = value ?? throw new ArgumentNullException(nameof(value), "CellFragments cannot be null.");
    }

    private TextFragment? _textFragments;
    public TextFragment? TextFragments
    {
        get => _textFragments;
        set => _textFragments = value;
    }

    private ParagraphFragment? _paragraphFragments;
    public ParagraphFragment? ParagraphFragment
    {
        get => _paragraphFragments;
        set => _paragraphFragments = value;
    }

    public CellModel(CellFragment cellFragment, TextFragment? textFragment, ParagraphFragment? paragraphFragments)
    {
        _cellFragments = cellFragment ?? throw new ArgumentNullException(nameof(cellFragment));
        _textFragments = textFragment;
        _paragraphFragments = paragraphFragments;
    }

    public CellModel(CellFragment cellFragment)
    {
        _cellFragments = cellFragment ?? throw new ArgumentNullException(nameof(cellFragment));
    }

    public CellModel(CellFragment cellFragment, TextFragment? textFragment)
    {
        _cellFragments = cellFragment ?? throw new ArgumentNullException(nameof(cellFragment));
        _textFragments = textFragment;
    }

    public CellModel(CellFragment cellFragment, ParagraphFragment? paragraphFragments)
    {
        _cellFragments = cellFragment ?? throw new ArgumentNullException(nameof(cellFragment));
        _paragraphFragments = paragraphFragments;
    }
}
