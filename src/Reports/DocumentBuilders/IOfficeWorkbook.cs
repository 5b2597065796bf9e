/*
 * Declares the contract for filling, restructuring, styling, charting and saving a spreadsheet
 * workbook through Aspose.Cells types. Callers address cells by row and column numbers or by name
 * or address strings. Because it extends IDisposable, the caller owns an instance and should
 * dispose it after saving. Cell and range members take no sheet argument, so the target sheet
 * comes from state the implementation keeps, which SetActiveWorksheet sets and
 * GetCurrentActiveWorksheet reads.
 */
using System;
using System.IO;
using Aspose.Cells;
using Aspose.Cells.Charts;
using Briraria.Delo.Srch.Reports.DocumentEnums;
using Briraria.Delo.Srch.Reports.Documents;
using Briraria.Delo.Srch.Reports.DocumentFragments;

namespace Briraria.Delo.Srch.Reports.DocumentBuilders
{
    /// <summary>
    /// Интерфейс для работы с Excel документом.
    /// Позволяет записывать данные в таблицу, работать с заранее созданной,
    /// сохранять документ в разных форматах.
    /// </summary>
    public interface IOfficeWorkbook : IDisposable
    {
        /// <summary>
        /// Values are typed as object, so any value type can be written to a cell.
        /// </summary>
        void FillSheetCellWithValue(int rowNum, int cellNum, object text);
        void FillSheetCellWithValue(string cellName, object text);
        void InsertRows(int startRowIndex, int numberOfRows);
        void CopyRows(int sourceRowIndex, int destinationRowIndex);
        void CacheRange(int firstRow, int firstColumn, int totalRows, int totalColumns);
        /// <summary>
        /// Takes only destination bounds, so its source is the range stored by an earlier
        /// CacheRange call, which must come first.
        /// </summary>
        void CopyCachedRangeToDestinationRange(int destinationFirstRow, int destinationFirstColumn, int destinationTotalRows, int destinationTotalColumns);
        /// <summary>
        /// Takes source and destination bounds together, so it needs no prior CacheRange call.
        /// </summary>
        void CopyRangeToDestinationRange(
            int sourceFirstRow, 
            int sourceFirstColumn,
            int sourceTotalRows, 
            int sourceTotalColumns,
            int destinationFirstRow, 
            int destinationFirstColumn,
            int destinationTotalRows, 
            int destinationTotalColumns);
        /// <summary>
        /// With no arguments this passes sheetId 0 and a null name.
        /// </summary>
        void SetActiveWorksheet(int sheetId = 0, string sheetName = null);
        (int sheetId, string sheetName) GetCurrentActiveWorksheet();
        void MergeRows(int firstRow, int firstColumn, int totalRows, int totalColumns);
        void UnmergeRows(int firstRow, int firstColumn, int totalRows, int totalColumns);
        /// <summary>
        /// Every bound defaults to 1, so a call with no arguments covers only the single cell at
        /// row 1, column 1.
        /// </summary>
        void ClearSheetRange(int startRow = 1, int startColumn = 1, int endRow = 1, int endColumn = 1);
        int CreateWorksheet(string sheetName = "");
        /// <summary>
        /// Also takes the number of an existing worksheet to copy.
        /// </summary>
        int CreateWorksheet(string sheetName, int worksheetToCopy);
        void ApplyStyleToRange(DocumentFragments.StyleFlagFragment styleFlag, DocumentFragments.StyleFragment styleFragment, string address);
        void ApplyStyleToRange(DocumentFragments.StyleFlagFragment styleFlag, DocumentFragments.StyleFragment styleFragment,
            int firstRow = 1, int firstColumn = 1, int totalRows = 1, int totalColumns = 1
        );
        void ApplyStyleToCell(int row, int column, 
            CellStyleFragment cellStyleFragment
        );
        void SetRowRangeBackgroundColor(int rowIndex, int startColumn, int endColumn, AvailableColors color);
        void SetRowRangeTextColor(int rowIndex, int startColumn, int endColumn, AvailableColors color);
        void AutoFit(AutoFitMode mode, AutoFitFragment autoFitFragment);
        int CreateChart(ChartFragments parameters);
        void DeleteRow(int rowIndex);
        void DeleteRows(int rowIndex, int rowCount);
        void DeleteColumn(int columnIndex);
        void DeleteSheet(int sheetIndex);
        /// <summary>
        /// Writes to a caller-supplied stream, while the next overload writes to a path string.
        /// </summary>
        void Save(Stream outputStream, AvailableSaveFormats saveFormat);
        void Save(string output, AvailableSaveFormats saveFormat);
    }
}
