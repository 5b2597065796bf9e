// Stand-in for Aspose.Words.Tables: tables, rows and cells over OpenXml, with cell formats (paddings,
// widths, merges, borders, vertical alignment) and table fitting.
using System.Globalization;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words.Tables
{
    public enum CellMerge { None, First, Previous }

    public enum CellVerticalAlignment { Top, Center, Bottom }

    public enum AutoFitBehavior { AutoFitToContents, AutoFitToWindow, FixedColumnWidths }

    public class PreferredWidth
    {
        private PreferredWidth(double? percent)
        {
            Percent = percent;
        }

        internal double? Percent { get; }

        public static PreferredWidth Auto { get; } = new(null);

        public static PreferredWidth FromPercent(double percent) => new(percent);

        /// <summary>A width in fiftieths of a percent, else automatic.</summary>
        internal static PreferredWidth Read(W.TableWidthType width) => width is { Type.Value: var t, Width.Value: var w } && t == W.TableWidthUnitValues.Pct
            ? FromPercent(double.Parse(w, CultureInfo.InvariantCulture) / 50) : Auto;

        /// <summary>
        /// Only percent and automatic widths exist in this stub: a width stored in another unit,
        /// such as dxa, reads back as Auto, whereas Aspose's PreferredWidth also has a points type.
        /// </summary>
        internal T Write<T>() where T : W.TableWidthType, new() => Percent is { } percent
            ? new T { Type = W.TableWidthUnitValues.Pct, Width = ((int)Math.Round(percent * 50)).ToString(CultureInfo.InvariantCulture) }
            : new T { Type = W.TableWidthUnitValues.Auto, Width = "0" };
    }

    public class Border
    {
        private readonly W.TableCellProperties _properties;

        internal Border(W.TableCellProperties properties)
        {
            _properties = properties;
        }

        private IEnumerable<W.BorderType> Sides()
        {
            var borders = _properties.TableCellBorders ??= new W.TableCellBorders();
            return new W.BorderType[]
            {
                borders.TopBorder ??= new W.TopBorder(), borders.LeftBorder ??= new W.LeftBorder(),
                borders.BottomBorder ??= new W.BottomBorder(), borders.RightBorder ??= new W.RightBorder(),
            };
        }

        private static readonly Dictionary<LineStyle, W.BorderValues> _styles = new()
        {
            [LineStyle.None] = W.BorderValues.Nil, [LineStyle.Single] = W.BorderValues.Single, [LineStyle.Thick] = W.BorderValues.Thick,
            [LineStyle.Double] = W.BorderValues.Double, [LineStyle.Hairline] = W.BorderValues.Single, [LineStyle.Dot] = W.BorderValues.Dotted,
            [LineStyle.Triple] = W.BorderValues.Triple, [LineStyle.Wave] = W.BorderValues.Wave, [LineStyle.DoubleWave] = W.BorderValues.DoubleWave,
            [LineStyle.Outset] = W.BorderValues.Outset, [LineStyle.Inset] = W.BorderValues.Inset,
        };

        public LineStyle LineStyle
        {
            get => _properties.TableCellBorders?.TopBorder?.Val?.Value is { } v ? _styles.FirstOrDefault(s => s.Value == v && s.Key != LineStyle.Hairline).Key : LineStyle.None;
            set
            {
                foreach (var side in Sides())
                    side.Val = _styles[value];
            }
        }

        public double LineWidth
        {
            get => (_properties.TableCellBorders?.TopBorder?.Size?.Value ?? 0) / 8.0;
            set
            {
                foreach (var side in Sides())
                    side.Size = (uint)Math.Round(value * 8);
            }
        }
    }

    public class CellFormat
    {
        private readonly Func<W.TableCellProperties> _properties;

        internal CellFormat(Func<W.TableCellProperties> properties)
        {
            _properties = properties;
        }

        private W.TableCellProperties P => _properties();

        public Border Borders => new(P);

        public void SetPaddings(double leftPadding, double topPadding, double rightPadding, double bottomPadding)
        {
            static string Twips(double points) => ((int)Math.Round(points * 20)).ToString(CultureInfo.InvariantCulture);
            P.TableCellMargin = new W.TableCellMargin(
                new W.TopMargin { Width = Twips(topPadding), Type = W.TableWidthUnitValues.Dxa },
                new W.LeftMargin { Width = Twips(leftPadding), Type = W.TableWidthUnitValues.Dxa },
                new W.BottomMargin { Width = Twips(bottomPadding), Type = W.TableWidthUnitValues.Dxa },
                new W.RightMargin { Width = Twips(rightPadding), Type = W.TableWidthUnitValues.Dxa });
        }

        internal double Padding(Func<W.TableCellMargin, OpenXmlElement> side)
            => P.TableCellMargin != null && side(P.TableCellMargin) is W.TableWidthType { Width.Value: var w } ? double.Parse(w, CultureInfo.InvariantCulture) / 20 : 0;

        public double LeftPadding => Padding(m => m.LeftMargin);
        public double TopPadding => Padding(m => m.TopMargin);

        public CellVerticalAlignment VerticalAlignment
        {
            get => P.TableCellVerticalAlignment?.Val?.Value is { } v
                ? (v == W.TableVerticalAlignmentValues.Top ? CellVerticalAlignment.Top : v == W.TableVerticalAlignmentValues.Bottom ? CellVerticalAlignment.Bottom : CellVerticalAlignment.Center)
                : CellVerticalAlignment.Top;
            set => P.TableCellVerticalAlignment = new W.TableCellVerticalAlignment
            {
                Val = value switch { CellVerticalAlignment.Top => W.TableVerticalAlignmentValues.Top, CellVerticalAlignment.Bottom => W.TableVerticalAlignmentValues.Bottom, _ => W.TableVerticalAlignmentValues.Center }
            };
        }

        public PreferredWidth PreferredWidth
        {
            get => PreferredWidth.Read(P.TableCellWidth);
            set => P.TableCellWidth = value.Write<W.TableCellWidth>();
        }

        public CellMerge HorizontalMerge
        {
            get => P.HorizontalMerge == null ? CellMerge.None : P.HorizontalMerge.Val?.Value == W.MergedCellValues.Restart ? CellMerge.First : CellMerge.Previous;
            set => P.HorizontalMerge = value == CellMerge.None ? null : new W.HorizontalMerge { Val = value == CellMerge.First ? W.MergedCellValues.Restart : W.MergedCellValues.Continue };
        }

        public CellMerge VerticalMerge
        {
            get => P.VerticalMerge == null ? CellMerge.None : P.VerticalMerge.Val?.Value == W.MergedCellValues.Restart ? CellMerge.First : CellMerge.Previous;
            set => P.VerticalMerge = value == CellMerge.None ? null : new W.VerticalMerge { Val = value == CellMerge.First ? W.MergedCellValues.Restart : W.MergedCellValues.Continue };
        }
    }

    public class Cell : CompositeNode
    {
        internal Cell(Document document, W.TableCell cell) : base(document, cell)
        {
        }

        private W.TableCell C => (W.TableCell)Element;

        public CellFormat CellFormat => new(() => C.TableCellProperties ??= new W.TableCellProperties());
        public Paragraph FirstParagraph => Paragraphs[0];
        public ParagraphCollection Paragraphs => new(Document, Element);
        public Row ParentRow => Wrap(Document, Element.Parent) as Row;

        /// <summary>A cell holds at least one paragraph.</summary>
        public void EnsureMinimum()
        {
            if (!Element.Elements<W.Paragraph>().Any())
                Element.AppendChild(new W.Paragraph());
        }
    }

    public class CellCollection : TypedCollection<Cell, W.TableCell>
    {
        internal CellCollection(Document document, OpenXmlElement row) : base(document, row)
        {
        }
    }

    public class Row : CompositeNode
    {
        internal Row(Document document, W.TableRow row) : base(document, row)
        {
        }

        public CellCollection Cells => new(Document, Element);
        public bool IsLastRow => Element.ElementsAfter().OfType<W.TableRow>().FirstOrDefault() == null;
        public Table ParentTable => Wrap(Document, Element.Parent) as Table;
    }

    public class RowCollection : TypedCollection<Row, W.TableRow>
    {
        internal RowCollection(Document document, OpenXmlElement table) : base(document, table)
        {
        }

        public void Add(Row row) => Parent.AppendChild(row.Element);

        public void Insert(int index, Row row)
        {
            var rows = Parent.Elements<W.TableRow>().ToList();
            if (index >= rows.Count)
                Add(row);
            else
                rows[index].InsertBeforeSelf(row.Element);
        }
    }

    public class Table : CompositeNode
    {
        internal Table(Document document, W.Table table) : base(document, table)
        {
        }

        private W.TableProperties P => ((W.Table)Element).GetFirstChild<W.TableProperties>() ?? Element.PrependChild(new W.TableProperties());

        public RowCollection Rows => new(Document, Element);

        public bool AllowAutoFit
        {
            get => P.TableLayout?.Type?.Value != W.TableLayoutValues.Fixed;
            set => P.TableLayout = new W.TableLayout { Type = value ? W.TableLayoutValues.Autofit : W.TableLayoutValues.Fixed };
        }

        public PreferredWidth PreferredWidth
        {
            get => PreferredWidth.Read(P.TableWidth);
            set => P.TableWidth = value.Write<W.TableWidth>();
        }

        /// <summary>Fits the table: to its contents (automatic widths), to the page (full width) or to fixed column widths.</summary>
        public void AutoFit(AutoFitBehavior behavior)
        {
            switch (behavior)
            {
                case AutoFitBehavior.AutoFitToContents:
                    AllowAutoFit = true;
                    PreferredWidth = PreferredWidth.Auto;
                    foreach (var width in Element.Descendants<W.TableCellWidth>().ToList())
                        width.Remove();
                    break;
                case AutoFitBehavior.AutoFitToWindow:
                    // Here only the table width becomes 100% and the cells keep their preferred
                    // widths, unlike Aspose, which also removes the preferred widths of all cells
                    // for this behavior.
                    AllowAutoFit = true;
                    PreferredWidth = PreferredWidth.FromPercent(100);
                    break;
                default:
                    // Fixed column widths only switch the layout to fixed here and leave the
                    // table's preferred width in place, whereas Aspose also removes the preferred
                    // width from the table.
                    AllowAutoFit = false;
                    break;
            }
        }

        /// <summary>Removes the borders of the table and of its cells.</summary>
        public void ClearBorders()
        {
            P.TableBorders = new W.TableBorders(new W.TopBorder { Val = W.BorderValues.Nil }, new W.LeftBorder { Val = W.BorderValues.Nil },
                new W.BottomBorder { Val = W.BorderValues.Nil }, new W.RightBorder { Val = W.BorderValues.Nil },
                new W.InsideHorizontalBorder { Val = W.BorderValues.Nil }, new W.InsideVerticalBorder { Val = W.BorderValues.Nil });
            foreach (var borders in Element.Descendants<W.TableCellBorders>().ToList())
                borders.Remove();
        }

        internal bool HasBorders => P.TableBorders?.TopBorder?.Val?.Value is { } v && v != W.BorderValues.Nil && v != W.BorderValues.None;
    }
}
