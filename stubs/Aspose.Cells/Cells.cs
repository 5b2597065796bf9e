// Stand-in for Aspose.Cells: the members XlsxBuilder, WorksheetBuilderHelper and CellsHelper use, handing on
// to NPOI (.xlsx and .xls): worksheets, cells, rows, ranges, merges, styles, autofit (in DejaVu Sans where
// a cell's font is not installed); saving converts between the two formats when asked for the other one.
// Charts are in Charts.cs.
using System.Drawing;
using Aspose.Cells.Charts;
using Aspose.Cells.Properties;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Aspose.Cells
{
    /// <summary>
    /// Only the two Excel formats exist in this stub, whereas Aspose.Cells can also save to formats
    /// such as Csv and Pdf.
    /// </summary>
    public enum SaveFormat
    {
        Xlsx,
        Excel97To2003,
    }

    public enum BackgroundType
    {
        None,
        Solid,
        HorizontalStripe,
        VerticalStripe,
    }

    public enum TextAlignmentType
    {
        Left,
        Right,
        Top,
        Bottom,
        Center,
    }

    public enum CellBorderType
    {
        None,
        Thin,
        Medium,
        Dashed,
        Dotted,
        Thick,
        Double,
    }

    public enum BorderType
    {
        LeftBorder,
        RightBorder,
        TopBorder,
        BottomBorder,
    }

    public class Font
    {
        public string Name { get; set; } = "Calibri";
        public double Size { get; set; } = 11;
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public Color Color { get; set; } = Color.Black;
    }

    public class Border
    {
        public CellBorderType LineStyle { get; set; }
    }

    public class BorderCollection
    {
        private readonly Dictionary<BorderType, Border> _borders = Enum.GetValues<BorderType>().ToDictionary(t => t, _ => new Border());

        public Border this[BorderType type] => _borders[type];
    }

    public class Style
    {
        public Font Font { get; } = new();
        public BackgroundType Pattern { get; set; }
        public Color ForegroundColor { get; set; } = Color.White;
        /// <summary>
        /// The default here is Left, the enum's first member, because this stub has no General
        /// member; in Aspose.Cells a new style's horizontal alignment is General.
        /// </summary>
        public TextAlignmentType HorizontalAlignment { get; set; }
        public TextAlignmentType VerticalAlignment { get; set; } = TextAlignmentType.Bottom;
        public bool IsTextWrapped { get; set; }
        public int RotationAngle { get; set; }
        public int IndentLevel { get; set; }
        public BorderCollection Borders { get; } = new();
        internal string NumberFormat { get; set; } = "General";

        internal string Signature => string.Join("|", Font.Name, Font.Size, Font.IsBold, Font.IsItalic, Font.Color.ToArgb(), Pattern,
            ForegroundColor.ToArgb(), HorizontalAlignment, VerticalAlignment, IsTextWrapped, RotationAngle, IndentLevel, NumberFormat,
            string.Join(",", Enum.GetValues<BorderType>().Select(b => Borders[b].LineStyle)));
    }

    /// <summary>Which parts of a style a range takes.</summary>
    public class StyleFlag
    {
        public bool Font { get; set; }
        public bool FontBold { get; set; }
        public bool FontColor { get; set; }
        public bool Borders { get; set; }
        public bool HorizontalAlignment { get; set; }
        public bool VerticalAlignment { get; set; }
        public bool WrapText { get; set; }
        public bool Rotation { get; set; }
        public bool CellShading { get; set; }
    }

    public class Cell
    {
        private readonly Worksheet _sheet;
        private readonly int _row;
        private readonly int _column;

        internal Cell(Worksheet sheet, int row, int column)
        {
            _sheet = sheet;
            _row = row;
            _column = column;
        }

        internal ICell Npoi(bool create = true)
        {
            var row = _sheet.Sheet.GetRow(_row) ?? (create ? _sheet.Sheet.CreateRow(_row) : null);
            return row?.GetCell(_column) ?? (create ? row.CreateCell(_column) : null);
        }

        public void PutValue(object value)
        {
            var cell = Npoi();
            switch (value)
            {
                case null:
                    cell.SetBlank();
                    break;
                case bool b:
                    cell.SetCellValue(b);
                    break;
                case DateTime d:
                    cell.SetCellValue(d);
                    var style = GetStyle();
                    style.NumberFormat = "dd.mm.yyyy";
                    SetStyle(style);
                    break;
                case string s:
                    cell.SetCellValue(s);
                    break;
                case IConvertible c when value is not char:
                    cell.SetCellValue(c.ToDouble(System.Globalization.CultureInfo.InvariantCulture));
                    break;
                default:
                    cell.SetCellValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                    break;
            }
        }

        public Style GetStyle() => StyleMap.Read(_sheet.Book, Npoi(false)?.CellStyle ?? _sheet.Book.GetCellStyleAt(0));

        public void SetStyle(Style style) => Npoi().CellStyle = StyleMap.Write(_sheet.Book, style);
    }

    public class Range
    {
        internal Range(Worksheet sheet, CellRangeAddress area)
        {
            Sheet = sheet;
            Area = area;
        }

        internal Worksheet Sheet { get; }
        internal CellRangeAddress Area { get; }

        internal IEnumerable<(int Row, int Column)> Positions()
        {
            for (var r = Area.FirstRow; r <= Area.LastRow; r++)
                for (var c = Area.FirstColumn; c <= Area.LastColumn; c++)
                    yield return (r, c);
        }

        public void ApplyStyle(Style style, StyleFlag flag)
        {
            foreach (var (r, c) in Positions())
            {
                var cell = Sheet.Cells[r, c];
                var s = cell.GetStyle();
                if (flag.Font)
                {
                    s.Font.Name = style.Font.Name;
                    s.Font.Size = style.Font.Size;
                    s.Font.IsItalic = style.Font.IsItalic;
                    s.Font.Color = style.Font.Color;
                }
                if (flag.Font || flag.FontBold)
                    s.Font.IsBold = style.Font.IsBold;
                if (flag.FontColor)
                    s.Font.Color = style.Font.Color;
                if (flag.Borders)
                    foreach (var b in Enum.GetValues<BorderType>())
                        s.Borders[b].LineStyle = style.Borders[b].LineStyle;
                if (flag.HorizontalAlignment)
                    s.HorizontalAlignment = style.HorizontalAlignment;
                if (flag.VerticalAlignment)
                    s.VerticalAlignment = style.VerticalAlignment;
                if (flag.WrapText)
                    s.IsTextWrapped = style.IsTextWrapped;
                if (flag.Rotation)
                    s.RotationAngle = style.RotationAngle;
                if (flag.CellShading)
                {
                    s.Pattern = style.Pattern;
                    s.ForegroundColor = style.ForegroundColor;
                }
                cell.SetStyle(s);
            }
        }

        /// <summary>Copies the values, styles and merges of the source range here, from the top left corner.</summary>
        public void Copy(Range source)
        {
            var copies = source.Positions().Select(p => (p, Cell: source.Sheet.Sheet.GetRow(p.Row)?.GetCell(p.Column))).ToList();
            foreach (var ((r, c), from) in copies)
            {
                var (row, column) = (Area.FirstRow + r - source.Area.FirstRow, Area.FirstColumn + c - source.Area.FirstColumn);
                if (from == null)
                    Sheet.Sheet.GetRow(row)?.GetCell(column)?.SetBlank();
                else
                    CellCopy.Copy(source.Sheet.Book, from, Sheet.Book, Sheet.Cells[row, column].Npoi());
            }
            foreach (var merged in source.Sheet.Sheet.MergedRegions.Where(m => source.Area.IsInRange(m.FirstRow, m.FirstColumn)).ToList())
                Sheet.Cells.Merge(Area.FirstRow + merged.FirstRow - source.Area.FirstRow, Area.FirstColumn + merged.FirstColumn - source.Area.FirstColumn,
                    merged.LastRow - merged.FirstRow + 1, merged.LastColumn - merged.FirstColumn + 1);
        }
    }

    public class Cells
    {
        private readonly Worksheet _sheet;

        internal Cells(Worksheet sheet)
        {
            _sheet = sheet;
        }

        private ISheet Sheet => _sheet.Sheet;

        public Cell this[int row, int column] => new(_sheet, row, column);

        public Cell this[string name]
        {
            get
            {
                var reference = new CellReference(name);
                return new(_sheet, reference.Row, reference.Col);
            }
        }

        public Range CreateRange(string address) => new(_sheet, CellRangeAddress.ValueOf(address));

        public Range CreateRange(int firstRow, int firstColumn, int totalRows, int totalColumns)
            => new(_sheet, new CellRangeAddress(firstRow, firstRow + totalRows - 1, firstColumn, firstColumn + totalColumns - 1));

        public void InsertRows(int rowIndex, int totalRows)
        {
            if (rowIndex <= Sheet.LastRowNum)
                Sheet.ShiftRows(rowIndex, Sheet.LastRowNum, totalRows);
        }

        /// <summary>Overwrites the destination row with the values and styles of the source row.</summary>
        public void CopyRow(Cells source, int sourceRowIndex, int destinationRowIndex)
        {
            var from = source.Sheet.GetRow(sourceRowIndex);
            var to = Sheet.GetRow(destinationRowIndex);
            if (to != null)
                Sheet.RemoveRow(to);
            to = Sheet.CreateRow(destinationRowIndex);
            if (from == null)
                return;
            to.Height = from.Height;
            foreach (var cell in from.Cells)
                CellCopy.Copy(source._sheet.Book, cell, _sheet.Book, to.CreateCell(cell.ColumnIndex));
        }

        public void Merge(int firstRow, int firstColumn, int totalRows, int totalColumns)
            => Sheet.AddMergedRegion(new CellRangeAddress(firstRow, firstRow + totalRows - 1, firstColumn, firstColumn + totalColumns - 1));

        public void UnMerge(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            var area = new CellRangeAddress(firstRow, firstRow + totalRows - 1, firstColumn, firstColumn + totalColumns - 1);
            for (var i = Sheet.NumMergedRegions - 1; i >= 0; i--)
                if (area.Intersects(Sheet.GetMergedRegion(i)))
                    Sheet.RemoveMergedRegion(i);
        }

        /// <summary>Clears the values and formats of the cells from the first to the last row and column.</summary>
        public void ClearRange(int startRow, int startColumn, int endRow, int endColumn)
        {
            for (var r = startRow; r <= endRow; r++)
                if (Sheet.GetRow(r) is { } row)
                    for (var c = startColumn; c <= endColumn; c++)
                        if (row.GetCell(c) is { } cell)
                            row.RemoveCell(cell);
        }

        public void DeleteRow(int rowIndex) => DeleteRows(rowIndex, 1);

        public void DeleteRows(int rowIndex, int totalRows)
        {
            for (var r = rowIndex; r < rowIndex + totalRows; r++)
                if (Sheet.GetRow(r) is { } row)
                    Sheet.RemoveRow(row);
            for (var i = Sheet.NumMergedRegions - 1; i >= 0; i--)
                if (Sheet.GetMergedRegion(i) is var m && m.FirstRow >= rowIndex && m.LastRow < rowIndex + totalRows)
                    Sheet.RemoveMergedRegion(i);
            if (rowIndex + totalRows <= Sheet.LastRowNum)
                Sheet.ShiftRows(rowIndex + totalRows, Sheet.LastRowNum, -totalRows);
        }

        /// <summary>One past the last column any row of the sheet uses.</summary>
        internal static int ColumnsUsed(ISheet sheet)
            => Enumerable.Range(0, sheet.LastRowNum + 1).Select(sheet.GetRow).Where(r => r != null).Select(r => (int)r.LastCellNum).DefaultIfEmpty(0).Max();

        public void DeleteColumn(int columnIndex)
        {
            var last = ColumnsUsed(Sheet);
            for (var r = 0; r <= Sheet.LastRowNum; r++)
            {
                if (Sheet.GetRow(r) is not { } row)
                    continue;
                for (var c = columnIndex; c < last; c++)
                {
                    if (row.GetCell(c) is { } old)
                        row.RemoveCell(old);
                    if (row.GetCell(c + 1) is { } next)
                        CellCopy.Copy(_sheet.Book, next, _sheet.Book, row.CreateCell(c));
                }
            }
            for (var c = columnIndex; c < last; c++)
                Sheet.SetColumnWidth(c, Sheet.GetColumnWidth(c + 1));
            for (var i = Sheet.NumMergedRegions - 1; i >= 0; i--)
            {
                var m = Sheet.GetMergedRegion(i);
                if (m.LastColumn < columnIndex)
                    continue;
                Sheet.RemoveMergedRegion(i);
                var first = m.FirstColumn > columnIndex ? m.FirstColumn - 1 : m.FirstColumn;
                if ((m.LastColumn - first) * (m.LastRow - m.FirstRow + 1) > 1)
                    Sheet.AddMergedRegion(new CellRangeAddress(m.FirstRow, m.LastRow, first, m.LastColumn - 1));
            }
        }
    }

    public class Worksheet
    {
        internal Worksheet(Workbook workbook, ISheet sheet)
        {
            Workbook = workbook;
            Sheet = sheet;
            Cells = new Cells(this);
            Charts = new ChartCollection();
        }

        internal Workbook Workbook { get; }
        internal ISheet Sheet { get; set; }
        internal IWorkbook Book => Workbook.Book;

        public Cells Cells { get; }
        public ChartCollection Charts { get; }
        public int Index => Book.GetSheetIndex(Sheet);

        public string Name
        {
            get => Sheet.SheetName;
            set => Book.SetSheetName(Index, value);
        }

        public bool IsSelected
        {
            get => Sheet.IsSelected;
            set => Sheet.IsSelected = value;
        }

        private IEnumerable<int> UsedColumns() => Enumerable.Range(0, Sheet.LastRowNum + 1).Select(Sheet.GetRow).Where(r => r != null)
            .SelectMany(r => r.Cells.Select(c => c.ColumnIndex)).Distinct();

        public void AutoFitColumns() => UsedColumns().ToList().ForEach(AutoFitColumn);

        /// <summary>Measured by NPOI in the cells' fonts; a font the machine lacks is measured as DejaVu Sans meanwhile.</summary>
        public void AutoFitColumn(int columnIndex)
        {
            var missing = Enumerable.Range(0, Sheet.LastRowNum + 1).Select(r => SheetUtil.GetCellWithMerges(Sheet, r, columnIndex)?.CellStyle.GetFont(Book))
                .Append(Book.GetFontAt(0)).Where(f => f != null && !SixLabors.Fonts.SystemFonts.TryGet(f.FontName, out _)).DistinctBy(f => f.Index)
                .Select(f => (Font: f, f.FontName)).ToList();
            missing.ForEach(m => m.Font.FontName = "DejaVu Sans");
            try
            {
                Sheet.AutoSizeColumn(columnIndex, true);
            }
            finally
            {
                missing.ForEach(m => m.Font.FontName = m.FontName);
            }
        }

        public void AutoFitColumns(int firstColumn, int lastColumn)
        {
            for (var c = firstColumn; c <= lastColumn; c++)
                AutoFitColumn(c);
        }

        public void AutoFitRows() => AutoFitRows(0, Sheet.LastRowNum);

        public void AutoFitRow(int rowIndex) => AutoFitRows(rowIndex, rowIndex);

        /// <summary>Each row as high as its tallest cell: its lines, wrapped text broken at the column's width.</summary>
        public void AutoFitRows(int firstRow, int lastRow)
        {
            for (var r = firstRow; r <= lastRow; r++)
            {
                if (Sheet.GetRow(r) is not { } row || row.Cells.Count == 0)
                    continue;
                // The height is an estimate, unlike Aspose.Cells, which measures the rendered
                // text. The column width in 1/256 character units gives the characters per line: a
                // width of 2560 allows 10, so a wrapped 23-character line counts as (23 + 9) / 10
                // = 3 lines, and with an 11 pt font the row becomes 3 × 11 × 1.3 = 42.9 pt.
                row.HeightInPoints = row.Cells.Max(cell =>
                {
                    var font = cell.CellStyle.GetFont(Book);
                    var lines = (cell.ToString() ?? "").Split('\n');
                    var charsPerLine = Math.Max(1, Sheet.GetColumnWidth(cell.ColumnIndex) / 256);
                    var count = cell.CellStyle.WrapText ? lines.Sum(l => Math.Max(1, (l.Length + charsPerLine - 1) / charsPerLine)) : lines.Length;
                    return (float)(count * font.FontHeightInPoints * 1.3);
                });
            }
        }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly Workbook _workbook;
        private readonly List<Worksheet> _sheets;

        internal WorksheetCollection(Workbook workbook)
        {
            _workbook = workbook;
            _sheets = Enumerable.Range(0, workbook.Book.NumberOfSheets).Select(i => new Worksheet(workbook, workbook.Book.GetSheetAt(i))).ToList();
        }

        public int Count => _sheets.Count;

        public Worksheet this[int index] => _sheets[index];

        public Worksheet this[string name] => _sheets.FirstOrDefault(s => s.Name == name);

        public int ActiveSheetIndex
        {
            get => _workbook.Book.ActiveSheetIndex;
            set => _workbook.Book.SetActiveSheet(value);
        }

        public Worksheet Add(string sheetName)
        {
            _sheets.Add(new Worksheet(_workbook, _workbook.Book.CreateSheet(sheetName)));
            return _sheets[^1];
        }

        public int AddCopy(int sheetIndex)
        {
            _sheets.Add(new Worksheet(_workbook, _workbook.Book.CloneSheet(sheetIndex)));
            return _sheets.Count - 1;
        }

        public void RemoveAt(int index)
        {
            _workbook.Book.RemoveSheetAt(index);
            _sheets.RemoveAt(index);
        }

        public IEnumerator<Worksheet> GetEnumerator() => _sheets.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class WorkbookSettings(Workbook workbook)
    {
        public int FirstVisibleTab
        {
            get => workbook.Book.FirstVisibleTab;
            set => workbook.Book.FirstVisibleTab = value;
        }
    }

    public class Workbook : IDisposable
    {
        public Workbook()
        {
            Book = new XSSFWorkbook();
            Book.CreateSheet("Sheet1");
            Worksheets = new WorksheetCollection(this);
        }

        public Workbook(Stream stream)
        {
            Book = WorkbookFactory.Create(stream);
            Worksheets = new WorksheetCollection(this);
        }

        public Workbook(string path)
        {
            using var file = File.OpenRead(path);
            Book = WorkbookFactory.Create(file);
            Worksheets = new WorksheetCollection(this);
        }

        internal IWorkbook Book { get; private set; }

        public WorksheetCollection Worksheets { get; }
        public WorkbookSettings Settings => new(this);
        public BuiltInDocumentPropertyCollection BuiltInDocumentProperties { get; } = new();

        public Style CreateStyle() => new();

        public void Save(string path, SaveFormat saveFormat)
        {
            using var file = File.Create(path);
            Save(file, saveFormat);
        }

        /// <summary>Writes the workbook as .xlsx or .xls, copying it into the other format when it is not in the one asked for.</summary>
        public void Save(Stream stream, SaveFormat saveFormat)
        {
            var target = saveFormat == SaveFormat.Xlsx
                ? Book as XSSFWorkbook ?? Convert(new XSSFWorkbook())
                : Book as HSSFWorkbook ?? Convert(new HSSFWorkbook());
            // Charts are written only into .xlsx output and are dropped from .xls, while
            // Aspose.Cells keeps charts in both formats.
            if (target is XSSFWorkbook)
                foreach (var sheet in Worksheets)
                    sheet.Charts.WriteTo((XSSFSheet)target.GetSheetAt(sheet.Index));
            BuiltInDocumentProperties.WriteTo(target);
            target.Write(stream, true);
        }

        private IWorkbook Convert(IWorkbook target)
        {
            foreach (var sheet in Worksheets)
            {
                var to = target.CreateSheet(sheet.Name);
                var from = sheet.Sheet;
                for (var r = 0; r <= from.LastRowNum; r++)
                {
                    if (from.GetRow(r) is not { } row)
                        continue;
                    var copy = to.CreateRow(r);
                    copy.Height = row.Height;
                    foreach (var cell in row.Cells)
                        CellCopy.Copy(Book, cell, target, copy.CreateCell(cell.ColumnIndex));
                }
                foreach (var merged in from.MergedRegions)
                    to.AddMergedRegion(merged);
                for (int c = 0, columns = Cells.ColumnsUsed(from); c < columns; c++)
                    to.SetColumnWidth(c, from.GetColumnWidth(c));
                to.IsSelected = from.IsSelected;
            }
            target.SetActiveSheet(Book.ActiveSheetIndex);
            target.FirstVisibleTab = Book.FirstVisibleTab;
            return target;
        }

        public void Dispose() => Book.Close();
    }

    internal static class CellCopy
    {
        public static void Copy(IWorkbook fromBook, ICell from, IWorkbook toBook, ICell to)
        {
            switch (from.CellType)
            {
                case CellType.Numeric:
                    to.SetCellValue(from.NumericCellValue);
                    break;
                case CellType.Boolean:
                    to.SetCellValue(from.BooleanCellValue);
                    break;
                case CellType.Formula:
                    to.SetCellFormula(from.CellFormula);
                    break;
                case CellType.String:
                    to.SetCellValue(from.StringCellValue);
                    break;
                default:
                    to.SetBlank();
                    break;
            }
            to.CellStyle = fromBook == toBook ? from.CellStyle : StyleMap.Write(toBook, StyleMap.Read(fromBook, from.CellStyle));
        }
    }

    /// <summary>Styles read from and written to NPOI cell styles; each workbook keeps one cell style per distinct style.</summary>
    internal static class StyleMap
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<IWorkbook, Dictionary<string, ICellStyle>> _made = new();

        private static readonly Dictionary<CellBorderType, BorderStyle> _borders = new()
        {
            [CellBorderType.None] = BorderStyle.None, [CellBorderType.Thin] = BorderStyle.Thin, [CellBorderType.Medium] = BorderStyle.Medium,
            [CellBorderType.Dashed] = BorderStyle.Dashed, [CellBorderType.Dotted] = BorderStyle.Dotted, [CellBorderType.Thick] = BorderStyle.Thick,
            [CellBorderType.Double] = BorderStyle.Double,
        };

        private static readonly Dictionary<BackgroundType, FillPattern> _patterns = new()
        {
            [BackgroundType.None] = FillPattern.NoFill, [BackgroundType.Solid] = FillPattern.SolidForeground,
            [BackgroundType.HorizontalStripe] = FillPattern.ThinHorizontalBands, [BackgroundType.VerticalStripe] = FillPattern.ThinVerticalBands,
        };

        public static Style Read(IWorkbook book, ICellStyle cs)
        {
            var style = new Style();
            var font = cs.GetFont(book);
            style.Font.Name = font.FontName;
            style.Font.Size = font.FontHeightInPoints;
            style.Font.IsBold = font.IsBold;
            style.Font.IsItalic = font.IsItalic;
            style.Font.Color = font is XSSFFont xf ? ToColor(xf.GetXSSFColor()?.RGB, Color.Black) : ToColor(Palette(book)?.GetColor(font.Color)?.RGB, Color.Black);
            style.Pattern = _patterns.FirstOrDefault(p => p.Value == cs.FillPattern).Key;
            style.ForegroundColor = cs is XSSFCellStyle xs ? ToColor(xs.FillForegroundXSSFColor?.RGB, Color.White) : ToColor(Palette(book)?.GetColor(cs.FillForegroundColor)?.RGB, Color.White);
            style.HorizontalAlignment = cs.Alignment switch { HorizontalAlignment.Right => TextAlignmentType.Right, HorizontalAlignment.Center => TextAlignmentType.Center, _ => TextAlignmentType.Left };
            style.VerticalAlignment = cs.VerticalAlignment switch { VerticalAlignment.Top => TextAlignmentType.Top, VerticalAlignment.Center => TextAlignmentType.Center, _ => TextAlignmentType.Bottom };
            style.IsTextWrapped = cs.WrapText;
            style.RotationAngle = cs.Rotation;
            style.IndentLevel = cs.Indention;
            style.NumberFormat = cs.GetDataFormatString();
            style.Borders[BorderType.LeftBorder].LineStyle = BorderOf(cs.BorderLeft);
            style.Borders[BorderType.RightBorder].LineStyle = BorderOf(cs.BorderRight);
            style.Borders[BorderType.TopBorder].LineStyle = BorderOf(cs.BorderTop);
            style.Borders[BorderType.BottomBorder].LineStyle = BorderOf(cs.BorderBottom);
            return style;
        }

        public static ICellStyle Write(IWorkbook book, Style style)
        {
            var made = _made.GetOrCreateValue(book);
            if (made.TryGetValue(style.Signature, out var existing))
                return existing;
            var cs = book.CreateCellStyle();
            var font = book.CreateFont();
            font.FontName = style.Font.Name;
            font.FontHeightInPoints = style.Font.Size;
            font.IsBold = style.Font.IsBold;
            font.IsItalic = style.Font.IsItalic;
            if (font is XSSFFont xf)
                xf.SetColor(new XSSFColor(Rgb(style.Font.Color)));
            else
                font.Color = Palette(book).FindSimilarColor(style.Font.Color.R, style.Font.Color.G, style.Font.Color.B).Indexed;
            cs.SetFont(font);
            cs.FillPattern = _patterns[style.Pattern];
            if (cs is XSSFCellStyle xs)
                xs.SetFillForegroundColor(new XSSFColor(Rgb(style.ForegroundColor)));
            else
                cs.FillForegroundColor = Palette(book).FindSimilarColor(style.ForegroundColor.R, style.ForegroundColor.G, style.ForegroundColor.B).Indexed;
            cs.Alignment = style.HorizontalAlignment switch { TextAlignmentType.Right => HorizontalAlignment.Right, TextAlignmentType.Center => HorizontalAlignment.Center, _ => HorizontalAlignment.Left };
            cs.VerticalAlignment = style.VerticalAlignment switch { TextAlignmentType.Top => VerticalAlignment.Top, TextAlignmentType.Center => VerticalAlignment.Center, _ => VerticalAlignment.Bottom };
            cs.WrapText = style.IsTextWrapped;
            cs.Rotation = (short)style.RotationAngle;
            cs.Indention = (short)style.IndentLevel;
            cs.DataFormat = book.CreateDataFormat().GetFormat(style.NumberFormat ?? "General");
            cs.BorderLeft = _borders[style.Borders[BorderType.LeftBorder].LineStyle];
            cs.BorderRight = _borders[style.Borders[BorderType.RightBorder].LineStyle];
            cs.BorderTop = _borders[style.Borders[BorderType.TopBorder].LineStyle];
            cs.BorderBottom = _borders[style.Borders[BorderType.BottomBorder].LineStyle];
            made[style.Signature] = cs;
            return cs;
        }

        private static CellBorderType BorderOf(BorderStyle border) => _borders.FirstOrDefault(b => b.Value == border).Key;

        private static HSSFPalette Palette(IWorkbook book) => (book as HSSFWorkbook)?.GetCustomPalette();

        private static byte[] Rgb(Color color) => new[] { color.R, color.G, color.B };

        private static Color ToColor(byte[] rgb, Color fallback) => rgb is { Length: >= 3 } ? Color.FromArgb(rgb[^3], rgb[^2], rgb[^1]) : fallback;
    }
}

namespace Aspose.Cells.Properties
{
    /// <summary>The document's built-in properties, written into the file when it is saved.</summary>
    public class BuiltInDocumentPropertyCollection
    {
        public DateTime? CreatedTime { get; set; }

        public bool IsCleared { get; private set; }

        public void Clear() => IsCleared = true;

        internal void WriteTo(IWorkbook book)
        {
            if (book is XSSFWorkbook xssf)
            {
                var core = xssf.GetProperties().CoreProperties;
                if (IsCleared)
                {
                    core.Creator = null;
                    core.Title = null;
                    core.Subject = null;
                    core.Description = null;
                    core.Keywords = null;
                }
                if (CreatedTime != null)
                    core.Created = CreatedTime;
            }
            else if (book is HSSFWorkbook hssf)
            {
                hssf.CreateInformationProperties();
                if (IsCleared)
                    hssf.SummaryInformation.Author = null;
                if (CreatedTime != null)
                    hssf.SummaryInformation.CreateDateTime = CreatedTime;
            }
        }
    }
}
