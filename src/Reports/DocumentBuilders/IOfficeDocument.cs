/*
 * Declares the contract for building Word documents with Aspose.Words: filling a keyed template,
 * binding data objects to a report engine, editing tables and writing formatted text. Tables are
 * addressed by an integer tableId, and rows and cells by integer indices. Output is produced
 * through the two Save overloads, to a file path or to a stream, in one of the
 * AvailableSaveFormats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Aspose.Words;
using Aspose.Words.Tables;
using Briraria.Delo.Srch.Reports.DocumentEnums;
using Briraria.Delo.Srch.Reports.Documents;
using Briraria.Delo.Srch.Reports.DocumentFragments;

namespace Briraria.Delo.Srch.Reports.DocumentBuilders
{
    /// <summary>
    /// Интерфейс для работы с Word документом.
    /// Позволяет заполнить данными документ-шаблон с ключами, создать новый документ,
    /// помещая в него текст разными способами. Позволяет создавать таблицы при помощи моделей таблиц.
    /// </summary>
    public interface IOfficeDocument
    {
        void SetDocumentNotification(bool enable);
        /// <summary>
        /// Per the interface summary, the template carries keys; each dictionary entry pairs such a
        /// key with the text for it.
        /// </summary>
        void ReplaceTextUsingPattern(Dictionary<string, string> texts);
        void InsertDataInDoc(string[] dataNames, object[] data);
        void InsertDataInDoc<T>(T Data) where T : class;
        /// <summary>
        /// A call that passes only the data object binds to the single-parameter overload above,
        /// because C# prefers the candidate that needs no default argument. This overload is
        /// reached only when DataClassName is given explicitly.
        /// </summary>
        void InsertDataInDoc<T>(T Data, string DataClassName = "Model") where T : class;
        void AddExternalTypesToReportEngine(Type[] types);
        /// <summary>
        /// With the default withReset of false, the given options are applied without asking for a
        /// reset first; ResetReportEngineOptions below is the separate call for that.
        /// </summary>
        void ConfigureReportEngineOptions(AvailableReportEngineOptions[] options, bool withReset = false);
        void ResetReportEngineOptions();
        /// <summary>
        /// Unlike the table methods below, this method and SetRowCellTextColor take no tableId,
        /// only row and column indices.
        /// </summary>
        void SetRowTextColor(int rowIndex, AvailableColors color);
        void SetRowCellTextColor(int rowIndex, int columnIndex, AvailableColors color);
        /// <summary>
        /// repeatTimes defaults to 1, so a call without it asks for a single copy of the row.
        /// </summary>
        void CreateCloneOfTableRow(int tableId, int rowToCopy, int repeatTimes = 1);
        void CreateRowsCopy(int tableId, int startIndex, int count, bool clearCellsContent = false);
        /// <summary>
        /// The border defaults to AvailableBorderLineTypes.None with width 1.
        /// </summary>
        void AddCellsAfter(int tableId, int rowIndex, int columnIndex, int numberOfCellsToAdd, AvailableBorderLineTypes borderStyle = AvailableBorderLineTypes.None,int borderWidth = 1);
        void MergeColumnRowCells(int tableId, int columnIndex, int startRowIndex, int rowsToMerge);
        void ExpandCell(int tableId, int rowIndex, int columnIndex, int colsToMerge, int rowsToMerge);
        void RemoveTableFromDocument(int tableId);
        void RemoveTableRow(int tableId, int rowId);
        void DeleteCellsFromTableRow(int tableId, int[] columns, int row);
        /// <summary>
        /// Only textFragment is required; cell and paragraph formatting are optional and default to
        /// null.
        /// </summary>
        void FillTableCellWithValue(int tableId, int rowNum, int cellNum, TextFragment textFragment, CellFragment cellFragment = null, ParagraphFragment paragraphFragments = null);
        /// <summary>
        /// By default clearCell is false, so nothing requires the cell to be emptied before the
        /// blocks are written.
        /// </summary>
        void WriteMultiParagraphsIntoTableCell(
                int tableId,
                int rowNum,
                int cellNum,
                IReadOnlyList<Briraria.Delo.Srch.Reports.DocumentFragments.ParagraphBlock> blocks,
                CellFragment cellFragment = null,
                bool clearCell = false
                );
        void WriteTextInDocument(TextFragment textFragment, ParagraphFragment paragraphFragments);
        void FitTable(int tableId, AvailableFitBehavior fitBehavior);
        void SetParagraphFormat(ParagraphFragment paragraphFragments);
        void InsertBreak(AvailableBreakTypes breakType);    
        void CreateTable(TableFragment tableModel);
        void RemoveEmptyPagesAfterPageBreaks();
        void MoveTableToNextPage();
        void Save(string outputPath, AvailableSaveFormats saveFormat);
        void Save(Stream outputStream, AvailableSaveFormats saveFormat);
    }
}
