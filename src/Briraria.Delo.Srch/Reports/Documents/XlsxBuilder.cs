/*
 * Builds or edits a spreadsheet with Aspose.Cells. A workbook is loaded from a stream or a path,
 * or started empty; cell, row, style, range and chart operations then act on one active worksheet
 * held in a cache. SetActiveWorksheet must run before those operations, since they dereference the
 * cached worksheet without a check. Sheet creation and deletion work on the workbook directly, and
 * deletion keeps the cached index consistent. Saving clears document properties, records the
 * active sheet as selected and first visible, writes the output and then disposes the workbook, so
 * an instance serves one save.
 */
using System;
using System.IO;
using Aspose.Cells;
using Aspose.Cells.Charts;
using Aspose.Cells.Properties;
using Briraria.Delo.Srch.Reports.DocumentBuilders;
using Briraria.Delo.Srch.Reports.DocumentEnums;
using Briraria.Delo.Srch.Reports.DocumentFragments;
using Briraria.Platform.ThirdParty.AsposeLicense;
using AsposeRange = Aspose.Cells.Range;

namespace Briraria.Delo.Srch.Reports.Documents;

public class XlsxBuilder : IBuilder, IOfficeWorkbook
{
    private bool _disposed;
    private readonly Workbook _workbook;
    /// <summary>
    /// The index and name start as -1 and empty, which GetCurrentActiveWorksheet reports until a
    /// sheet is chosen.
    /// </summary>
    private int _cachedSheetId = -1;
    private string _cachedSheetName = string.Empty;
    private Worksheet? _cachedWorksheet;
    /// <summary>
    /// Set by CacheRange and read by CopyCachedRangeToDestinationRange; it stays on the sheet it
    /// was made from, even after the active sheet changes.
    /// </summary>
    private AsposeRange? _cachedRange;
    /// <summary>
    /// This is the Excel limit on sheet names; longer names are cut to their first 31 characters
    /// when a sheet is created.
    /// </summary>
    private const int _maxSheetNameLength = 31;

    /// <summary>
    /// Runs SetAsposeLicense.CellsLicense once, before the first builder is created.
    /// </summary>
    static XlsxBuilder()
    {
        SetAsposeLicense.CellsLicense();
    }

    private XlsxBuilder(Workbook workbook)
    {
        _workbook = workbook;
    }

    private XlsxBuilder(Stream templateStream)
        : this(new Workbook(templateStream))
    {
    }

    private XlsxBuilder(string path)
        : this(new Workbook(path))
    {
    }

    private XlsxBuilder()
        : this(new Workbook())
    { }

    /// <summary>
    /// Picks the constructor by runtime type: a Stream loads a workbook from it, a string is
    /// treated as a file path, and null or any other object yields an empty workbook.
    /// </summary>
    public static XlsxBuilder Create(object input = null)
        => input switch
        {
            Stream stream => new XlsxBuilder(stream),
            string path => new XlsxBuilder(path),
            _ => new XlsxBuilder()
        };

    /// <summary>
    /// Row and column are zero-based indices into the active worksheet; SetCellValue selects the
    /// typed PutValue overload.
    /// </summary>
    public void FillSheetCellWithValue(int rowNum, int cellNum, object text)
    {
        var cell = _cachedWorksheet!.Cells[rowNum, cellNum];
        SetCellValue(cell, text);
    }

    public void FillSheetCellWithValue(string cellName, object text)
    {
        var cell = _cachedWorksheet!.Cells[cellName];
        SetCellValue(cell, text);
    }

    public void InsertRows(int startRowIndex, int numberOfRows)
    {
        _cachedWorksheet!.Cells.InsertRows(startRowIndex, numberOfRows);
    }

    public void CopyRows(int sourceRowIndex, int destinationRowIndex)
    {
        _cachedWorksheet!.Cells.CopyRow(_cachedWorksheet.Cells, sourceRowIndex, destinationRowIndex);
    }

    public void SetActiveWorksheet(int sheetId = 0, string? sheetName = null)
    {
        // The cache matches by name when a name is given and by index otherwise. Calling
        // SetActiveWorksheet(2) after picking that same sheet by name returns without touching the
        // workbook.
        if (_cachedWorksheet is not null && (string.IsNullOrEmpty(sheetName) ? _cachedSheetId == sheetId : _cachedSheetName == sheetName))
        {
            return;
        }

        _cachedWorksheet = string.IsNullOrEmpty(sheetName)
            ? _workbook.Worksheets[sheetId]
            : _workbook.Worksheets[sheetName];

        // The index and name are read back from the worksheet itself, so both stay in step
        // whichever way the sheet was picked.
        _cachedSheetId = _cachedWorksheet.Index;
        _cachedSheetName = _cachedWorksheet.Name;

        // This also makes it the workbook's active sheet, which Save later marks as selected and
        // as the first visible tab.
        _workbook.Worksheets.ActiveSheetIndex = _cachedSheetId;
    }

    public (int sheetId, string sheetName) GetCurrentActiveWorksheet()
    {
        return (_cachedSheetId, _cachedSheetName);
    }


    public void MergeRows(int firstRow, int firstColumn, int totalRows, int totalColumns)
    {
        _cachedWorksheet!.Cells.Merge(firstRow, firstColumn, totalRows, totalColumns);
    }

    public void UnmergeRows(int firstRow, int firstColumn, int totalRows, int totalColumns)
    {
        _cachedWorksheet!.Cells.UnMerge(firstRow, firstColumn, totalRows, totalColumns);
    }

    /// <summary>
    /// With the defaults, only the single cell at row 1, column 1 is cleared.
    /// </summary>
    public void ClearSheetRange(int startRow = 1, int startColumn = 1, int endRow = 1, int endColumn = 1)
    {
        _cachedWorksheet!.Cells.ClearRange(startRow, startColumn, endRow, endColumn);
    }

    public int CreateWorksheet(string sheetName = "")
    {
        // The existence check uses the name already cut to 31 characters, so a 40-character name
        // clashes with an existing sheet named by its first 31 characters.
        if (IsWorksheetAlreadyExists(CropTheSheetNameIfTooManyCharacters(sheetName)))
        {
            throw new ArgumentException($"Лист с именем '{sheetName}' уже существует.");
        }

        if (IsSheetNameLengthMoreThanLimit(sheetName.Length, _maxSheetNameLength))
        {
            sheetName = CropTheSheetNameIfTooManyCharacters(sheetName);
        }

        // An empty name becomes "Sheet" plus a random number from 100 to 99999; the method returns
        // the new sheet's index.
        return _workbook.Worksheets.Add(string.IsNullOrEmpty(sheetName) ? $"Sheet{Random.Shared.Next(100, 100000)}" : sheetName).Index;
    }

    public int CreateWorksheet(string sheetName, int worksheetToCopy)
    {
        if (IsWorksheetAlreadyExists(CropTheSheetNameIfTooManyCharacters(sheetName)))
        {
            throw new ArgumentException($"Лист с именем '{sheetName}' уже существует.");
        }

        if (IsSheetNameLengthMoreThanLimit(sheetName.Length, _maxSheetNameLength))
        {
            sheetName = CropTheSheetNameIfTooManyCharacters(sheetName);
        }

        // Valid source indices run from 0 to Count - 1; with three sheets, index 3 is rejected.
        if ((worksheetToCopy < 0) || (worksheetToCopy >= _workbook.Worksheets.Count))
        {
            throw new ArgumentException($"Лист с индексом '{worksheetToCopy}' не существует.");
        }

        // AddCopy returns the copy's index, and the copy is then named the same way as in the
        // other overload.
        var newSheetIndex = _workbook.Worksheets.AddCopy(worksheetToCopy);
        _workbook.Worksheets[newSheetIndex].Name = string.IsNullOrEmpty(sheetName)
            ? $"Sheet{Random.Shared.Next(100, 100000)}"
            : sheetName;

        return newSheetIndex;
    }

    /// <summary>
    /// Builds a full style from the fragment, but only the properties switched on in the flag
    /// fragment are written to the range, such as "A1:C4".
    /// </summary>
    public void ApplyStyleToRange(StyleFlagFragment styleFlag, StyleFragment styleFragment, string address)
    {
        var range = _cachedWorksheet!.Cells.CreateRange(address);
        var style = CreateStyle(styleFlag, styleFragment);
        var styleFlagModel = GetStyleFlag(styleFlag);
        range.ApplyStyle(style, styleFlagModel);
    }

    public void ApplyStyleToRange(StyleFlagFragment styleFlag, StyleFragment styleFragment, int firstRow = 1, int firstColumn = 1, int totalRows = 1,
        int totalColumns = 1)
    {
        var range = _cachedWorksheet!.Cells.CreateRange(
            firstRow,
            firstColumn,
            totalRows,
            totalColumns);

        var style = CreateStyle(styleFlag, styleFragment);
        var styleFlagModel = GetStyleFlag(styleFlag);
        range.ApplyStyle(style, styleFlagModel);
    }

    public void ApplyStyleToCell(int row, int column, CellStyleFragment cellStyleFragment)
    {
        var cell = _cachedWorksheet!.Cells[row, column];
        if (cell is null)
        {
            return;
        }

        // Starts from the cell's current style and changes only bold, italic and indent level, so
        // borders, fill and other formatting stay as they were.
        var style = cell.GetStyle();
        style.Font.IsBold = cellStyleFragment.IsBold;
        style.Font.IsItalic = cellStyleFragment.IsItalic;
        style.IndentLevel = cellStyleFragment.IndentLevel;

        cell.SetStyle(style);
    }

    public void SetRowRangeBackgroundColor(int rowIndex, int startColumn, int endColumn, AvailableColors color)
    {
        // The range is one row tall and includes both end columns: startColumn 2 and endColumn 5
        // give 4 columns.
        var range = _cachedWorksheet!.Cells.CreateRange(rowIndex, startColumn, 1, endColumn - startColumn + 1);
        var style = _workbook.CreateStyle();

        style.ForegroundColor = color.ToColor();
        style.Pattern = BackgroundType.Solid;

        // The flag limits the update to shading, so the cells keep their other formatting.
        range.ApplyStyle(style, new StyleFlag { CellShading = true });
    }

    public void SetRowRangeTextColor(int rowIndex, int startColumn, int endColumn, AvailableColors color)
    {
        var range = _cachedWorksheet!.Cells.CreateRange(rowIndex, startColumn, 1, endColumn - startColumn + 1);
        var style = _workbook.CreateStyle();

        style.Font.Color = color.ToColor();

        range.ApplyStyle(style, new StyleFlag { FontColor = true });
    }

    /// <summary>
    /// Cell mode fits column widths, Row mode fits row heights, and All does both; any other mode
    /// does nothing.
    /// </summary>
    public void AutoFit(AutoFitMode mode, AutoFitFragment autoFitFragment)
    {
        switch (mode)
        {
            case AutoFitMode.Cell:
                AutoFitCell(autoFitFragment.StartColIndex, autoFitFragment.EndColIndex);
                break;
            case AutoFitMode.Row:
                AutoFitRow(autoFitFragment.StartRowIndex, autoFitFragment.EndRowIndex);
                break;
            case AutoFitMode.All:
                AutoFitCell(autoFitFragment.StartColIndex, autoFitFragment.EndColIndex);
                AutoFitRow(autoFitFragment.StartRowIndex, autoFitFragment.EndRowIndex);
                break;
            default:
                break;
        }
    }

    public void CopyCachedRangeToDestinationRange(int destinationFirstRow, int destinationFirstColumn, int destinationTotalRows,
        int destinationTotalColumns)
    {
        // Without a prior CacheRange call, the copy does nothing.
        if (_cachedRange is null)
        {
            return;
        }

        var destinationRange = _cachedWorksheet!.Cells.CreateRange(destinationFirstRow, destinationFirstColumn, destinationTotalRows, destinationTotalColumns);
        destinationRange.Copy(_cachedRange);
    }

    public void CacheRange(int firstRow, int firstColumn, int totalRows, int totalColumns)
    {
        _cachedRange = _cachedWorksheet!.Cells.CreateRange(firstRow, firstColumn, totalRows, totalColumns);
    }

    public void CopyRangeToDestinationRange(int sourceFirstRow, int sourceFirstColumn, int sourceTotalRows, int sourceTotalColumns,
        int destinationFirstRow, int destinationFirstColumn, int destinationTotalRows, int destinationTotalColumns)
    {
        var sourceRange = _cachedWorksheet!.Cells.CreateRange(sourceFirstRow, sourceFirstColumn, sourceTotalRows, sourceTotalColumns);
        var destinationRange = _cachedWorksheet.Cells.CreateRange(destinationFirstRow, destinationFirstColumn, destinationTotalRows, destinationTotalColumns);

        destinationRange.Copy(sourceRange);
    }

    public int CreateChart(ChartFragments parameters)
    {
        // The fragment's chart type is mapped to an Aspose type, and the corners are passed as
        // upper-left row and column, then lower-right row and column.
        var chartType = WorksheetBuilderHelper.GetAvailableChartType(parameters.ChartType);
        var chartIndex = _cachedWorksheet!.Charts.Add(
            chartType,
            parameters.UpperLeftRow,
            parameters.UpperLeftColumn,
            parameters.LowerRightRow,
            parameters.LowerRightColumn);

        var chart = _cachedWorksheet.Charts[chartIndex];

        // Установка NSERIES и CATEGORY.
        foreach (var seriesFragment in parameters.NSeriesSequency)
        {
            // Each series reference is added, and the returned index is used to name that series
            // from NSeriesText.
            var seriesIndex = chart.NSeries.Add(seriesFragment.NSeriesSequency, true, true);
            chart.NSeries[seriesIndex].Name = seriesFragment.NSeriesText;
        }

        // One category reference is set for the whole series collection added above.
        chart.NSeries.CategoryData = parameters.CategorySequency;

        // Установка Title.
        var title = parameters.Title;
        // A null Title leaves the chart's own title untouched.
        if (title is not null)
        {
            chart.Title.Text = title.TitleText;
            chart.Title.TextOptions.IsBold = title.IsBold;
            chart.Title.TextOptions.IsItalic = title.IsItalic;
            chart.Title.TextOptions.Size = title.TextSize;
        }

        // Отображение дополнительных параметров.
        foreach (var (key, value) in parameters.AdditionalParameters)
        {
            // Only two keys are acted on, and others are ignored. Values go through
            // Convert.ToBoolean, so true, "true" and 1 enable the option, while null disables it.
            switch (key)
            {
                case "ShowGridLines":
                    chart.CategoryAxis.MajorGridLines.IsVisible = Convert.ToBoolean(value);
                    break;
                case "ShowDataLabels":
                    var showLabels = Convert.ToBoolean(value);
                    // This runs after every series was added, so the labels switch for each of
                    // them.
                    foreach (Series series in chart.NSeries)
                    {
                        series.DataLabels.ShowValue = showLabels;
                    }
                    break;
                default:
                    break;
            }
        }

        return chartIndex;
    }

    public void DeleteColumn(int columnIndex)
    {
        _cachedWorksheet!.Cells.DeleteColumn(columnIndex);
    }

    public void DeleteRow(int rowIndex)
    {
        _cachedWorksheet!.Cells.DeleteRow(rowIndex);
    }

    public void DeleteRows(int rowIndex, int rowCount)
    {
        _cachedWorksheet!.Cells.DeleteRows(rowIndex, rowCount);
    }

    /// <summary>
    /// Sheets after the removed one move down by one index; with sheet 3 cached, deleting sheet 1
    /// leaves it at 2. Deleting the cached sheet itself drops the cached worksheet, so
    /// SetActiveWorksheet is needed before further cell work.
    /// </summary>
    public void DeleteSheet(int sheetIndex)
    {
        _workbook.Worksheets.RemoveAt(sheetIndex);
        if (_cachedSheetId == sheetIndex)
        {
            _cachedWorksheet = null;
        }
        else if (_cachedSheetId > sheetIndex)
        {
            _cachedSheetId--;
        }
    }

    /// <summary>
    /// Properties are cleared, the active sheet is selected and made the first visible tab, and the
    /// workbook is saved in the mapped format and then disposed, which ends this builder's use.
    /// </summary>
    public void Save(Stream outputStream, AvailableSaveFormats saveFormat)
    {
        ClearMetaDataDocument();

        var activeWorksheetIndex = _workbook.Worksheets.ActiveSheetIndex;
        _workbook.Worksheets[activeWorksheetIndex].IsSelected = true;
        _workbook.Settings.FirstVisibleTab = activeWorksheetIndex;
        _workbook.Save(outputStream, WorksheetBuilderHelper.GetSaveFormat(saveFormat));
        Dispose();
    }

    public void Save(string output, AvailableSaveFormats saveFormat)
    {
        ClearMetaDataDocument();

        var activeWorksheetIndex = _workbook.Worksheets.ActiveSheetIndex;
        _workbook.Worksheets[activeWorksheetIndex].IsSelected = true;
        _workbook.Settings.FirstVisibleTab = activeWorksheetIndex;
        _workbook.Save(output, WorksheetBuilderHelper.GetSaveFormat(saveFormat));
        Dispose();
    }

    private void ClearMetaDataDocument()
    {
        // All built-in properties are cleared, then the creation time is set to the current UTC
        // time.
        BuiltInDocumentPropertyCollection builtInDocumentPropertyCollection = _workbook.BuiltInDocumentProperties;
        builtInDocumentPropertyCollection.Clear();
        builtInDocumentPropertyCollection.CreatedTime = DateTime.UtcNow;
    }

    private static string CropTheSheetNameIfTooManyCharacters(string sheetName)
    {
        // Range syntax keeps the first 31 characters: a 40-character name loses its last 9.
        return sheetName.Length > _maxSheetNameLength ? sheetName[.._maxSheetNameLength] : sheetName;
    }

    private static bool IsSheetNameLengthMoreThanLimit(int length, int limit)
    {
        return length > limit;
    }

    private bool IsWorksheetAlreadyExists(string sheetName)
    {
        // An empty name never counts as existing; otherwise, a non-null lookup by name means the
        // sheet exists.
        return !string.IsNullOrEmpty(sheetName) && _workbook.Worksheets[sheetName] is not null;
    }

    private Style CreateStyle(StyleFlagFragment styleFlag, StyleFragment styleFragment)
    {
        var style = _workbook.CreateStyle();
        style.Font.Name = styleFragment.FontName;
        // Convert.ToInt32 rounds halves to the even neighbour: 10.5 becomes 10 and 11.5 becomes
        // 12.
        style.Font.Size = Convert.ToInt32(styleFragment.FontSize);

        // The fill pattern, alignments and borders pass through WorksheetBuilderHelper mappings
        // from the project's enums to Aspose values.
        style.Pattern = WorksheetBuilderHelper.GetAvailableBackgroundType(styleFragment.Pattern);

        style.HorizontalAlignment = WorksheetBuilderHelper.GetAvailableTextAlignment(styleFragment.HorizontalAlignment);
        style.VerticalAlignment = WorksheetBuilderHelper.GetAvailableTextAlignment(styleFragment.VerticalAlignment);

        style.Font.IsBold = styleFragment.IsBold;
        style.Font.IsItalic = styleFragment.IsItalic;
        style.IsTextWrapped = styleFragment.IsTextWrapped;

        style.RotationAngle = styleFragment.Rotation;

        style.Borders[BorderType.LeftBorder].LineStyle = WorksheetBuilderHelper.GetCellBorderType(styleFragment.LeftBorder);
        style.Borders[BorderType.RightBorder].LineStyle = WorksheetBuilderHelper.GetCellBorderType(styleFragment.RightBorder);
        style.Borders[BorderType.BottomBorder].LineStyle = WorksheetBuilderHelper.GetCellBorderType(styleFragment.BottomBorder);
        style.Borders[BorderType.TopBorder].LineStyle = WorksheetBuilderHelper.GetCellBorderType(styleFragment.TopBorder);

        return style;
    }

    private static void SetCellValue(Cell cell, object value)
    {
        // int is matched before double, so each listed type reaches its own PutValue overload;
        // anything else, including null, goes to the object overload.
        switch (value)
        {
            case int i:
                cell.PutValue(i);
                break;
            case double d:
                cell.PutValue(d);
                break;
            case bool bo:
                cell.PutValue(bo);
                break;
            case DateTime dt:
                cell.PutValue(dt);
                break;
            case string st:
                cell.PutValue(st);
                break;
            default:
                cell.PutValue(value);
                break;
        }
    }

    private static StyleFlag GetStyleFlag(StyleFlagFragment styleFlagFragment)
    {
        // Each of the seven flags is copied to the StyleFlag property of the same name; flags left
        // false keep that part of the target cells unchanged.
        return new StyleFlag
        {
            Font = styleFlagFragment.Font,
            Borders = styleFlagFragment.Borders,
            FontBold = styleFlagFragment.FontBold,
            HorizontalAlignment = styleFlagFragment.HorizontalAlignment,
            VerticalAlignment = styleFlagFragment.VerticalAlignment,
            WrapText = styleFlagFragment.WrapText,
            Rotation = styleFlagFragment.Rotation
        };
    }

    private void AutoFitCell(int startColIndex, int endColIndex)
    {
        // The value -1 means unset. Both at -1 fits every column, and only the end at -1 fits the
        // start column alone. A start above the end, such as 5 and 2, throws.
        if ((startColIndex != -1) && (endColIndex != -1) && (startColIndex > endColIndex))
        {
            throw new ArgumentException($"Неправильно задан диапазон выравнивания ширины столбцов: " +
                                        $"Стартовый индекс колонки({startColIndex})  >  конечного индекса колонки({endColIndex})");
        }

        if ((startColIndex == -1) && (endColIndex == -1))
        {
            _cachedWorksheet!.AutoFitColumns();
        }
        else if (endColIndex == -1)
        {
            _cachedWorksheet!.AutoFitColumn(startColIndex);
        }
        else
        {
            _cachedWorksheet!.AutoFitColumns(startColIndex, endColIndex);
        }
    }

    private void AutoFitRow(int startRowIndex, int endRowIndex)
    {
        // Rows follow the same scheme: both at -1 fits all rows, the end at -1 fits just the start
        // row, and a start greater than the end throws.
        if ((startRowIndex != -1) && (endRowIndex != -1) && (startRowIndex > endRowIndex))
        {
            throw new ArgumentException($"Неправильно задан диапазон выравнивания высоты строк: " +
                                        $"Стартовый индекс строки({startRowIndex})  >  конечного индекса строки({endRowIndex})");
        }

        if ((startRowIndex == -1) && (endRowIndex == -1))
        {
            _cachedWorksheet!.AutoFitRows();
        }
        else if (endRowIndex == -1)
        {
            _cachedWorksheet!.AutoFitRow(startRowIndex);
        }
        else
        {
            _cachedWorksheet!.AutoFitRows(startRowIndex, endRowIndex);
        }
    }

    ~XlsxBuilder()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The flag turns repeat calls, including the one inside Save, into no-ops; the workbook is
    /// disposed whatever the disposing argument is.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        _workbook.Dispose();

        _disposed = true;
    }
}
