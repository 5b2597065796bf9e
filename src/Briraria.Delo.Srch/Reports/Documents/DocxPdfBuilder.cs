using Aspose.Words;
using Aspose.Words.Reporting;
using Aspose.Words.Tables;
using Briraria.Delo.Srch.Reports.DocumentBuilders;
using Briraria.Delo.Srch.Reports.DocumentEnums;
using Briraria.Delo.Srch.Reports.DocumentFragments;
using System.Data;
using Briraria.Platform.ThirdParty.AsposeLicense;
using System.Drawing;

namespace Briraria.Delo.Srch.Reports.Documents;

public class DocxPdfBuilder : IBuilder, IOfficeDocument
{
    private readonly Document _document;
    private readonly DocumentBuilder _builder;
    private readonly ReportingEngine _engine;
    
    private Table _cachedTable = null;
    private int _cachedTableId = -1;

    static DocxPdfBuilder()
    {
        // The Words licence is applied once per process, before the first instance is created.
        SetAsposeLicense.WordsLicense();
    }
    
    private DocxPdfBuilder(Document document)
    {
        _document = document ?? throw new ArgumentNullException(nameof(document));
        _builder = new DocumentBuilder(_document);
        _engine = new ReportingEngine();
    }

    private DocxPdfBuilder(Stream templateStream) : this(new Document(templateStream))
    {
    }

    private DocxPdfBuilder(string path) : this(new Document(path))
    {
    }

    private DocxPdfBuilder() : this(new Document())
    {
    }

    /// <summary>
    /// Создает экземпляр DocxPdfBuilder на основе входных данных.
    /// </summary>
    /// <param name="input">Входные данные (строка пути или поток).</param>
    /// <returns>DocxPdfBuilder.</returns>
    public static DocxPdfBuilder Create(object input = null)
    {
        // Any other input, including null, produces a blank new document.
        return input switch
        {
            Stream stream => new DocxPdfBuilder(stream),
            string templateFile => new DocxPdfBuilder(templateFile),
            _ => new DocxPdfBuilder()
        };
    }

    /// <summary>
    /// Устанавливает цвет текста для строки таблицы.
    /// </summary>
    /// <param name="rowIndex">Индекс строки.</param>
    /// <param name="color">Элемент перечисления AvailableColors.</param>
    public void SetRowTextColor(int rowIndex, AvailableColors color)
    {
        //Строка таблицы
        Row row = (_cachedTable ?? GetDocumentTable(0)).Rows[rowIndex];
        Color textColor = color.ToColor();
        //Устанавливаем цвет
        foreach (Cell cell in row.Cells)
        {
            // Only runs that exist now are recoloured; text added later keeps its own colour.
            foreach (Run run in cell.GetChildNodes(NodeType.Run, true))
            {
                run.Font.Color = textColor;
            }
        }
    }
    
    /// <summary>
    /// Устанавливает цвет текста для ячейки строки таблицы.
    /// </summary>
    /// <param name="rowIndex">Индекс строки.</param>
    /// <param name="color">Элемент перечисления AvailableColors.</param>
    public void SetRowCellTextColor(int rowIndex, int columnIndex, AvailableColors color)
    {
        //Строка таблицы
        Row row = (_cachedTable ?? GetDocumentTable(0)).Rows[rowIndex];
        Cell cell = row.Cells[columnIndex];
        Color textColor = color.ToColor();
        //Устанавливаем цвет
        foreach (Run run in cell.GetChildNodes(NodeType.Run, true))
        {
            run.Font.Color = textColor;
        }
    }

    
    /// <summary>
    /// Вставляет данные из репозитория в ключи в документе.
    /// Для каждого ключа, найденного в документе, Aspose.Words.Reporting.ReportingEngine вызывает свойство GetValue на репозитории данных, чтобы извлечь соответствующее значение.
    /// </summary>
    /// <param name="dataNames">Имена соорентствующие Object[] data.</param>
    /// <param name="data">Массив данных.</param>
    /// <exception cref="SyntaxErrorException"></exception>
    public void InsertDataInDoc(string[] dataNames, object[] data)
    {
        // Вставляем данные из репозитория в ключи. Для кадого ключа, найденного в документе,
        // Aspose.Words.Reporting.ReportingEngine вызывает свойство GetValue на репозитории данных, 
        // чтобы извлечь соответствующее значение.
        if (!_engine.BuildReport(_document, data, dataNames))
        {
            throw new SyntaxErrorException("Синтаксическая ошибка в шаблоне документа AttachedTemplate");
        }
    }
    
    /// <summary>
    /// Вставляет данные модели
    /// </summary>
    /// <param name="@Data">Экземпляр модели</param>
    /// <typeparam name="T">Любой объект класса</typeparam>
    /// <exception cref="SyntaxErrorException">Выбрасывает исключение "Синтаксическая ошибка в шаблоне документа AttachedTemplate" </exception>
    public void InsertDataInDoc<T>(T Data) where T : class
    {
        // Вставляем данные из repository в ключи. Для каждого ключа, находимого в документе,
        // Aspose.Words.Reporting.ReportingEngine вызывает свойство GetValue на репозитории данных,
        // чтобы извлечь соответствующее значение.
        if (!_engine.BuildReport(_document, Data))
        {   
            throw new SyntaxErrorException("Синтаксическая ошибка в шаблоне документа AttachedTemplate");
        }
    }

    /// <summary>
    /// A call with only the model binds to the single-parameter overload above, so the data source
    /// is unnamed there. The name used in the template applies only when DataClassName is passed
    /// explicitly.
    /// </summary>
    public void InsertDataInDoc<T>(T Data, string DataClassName = "Model") where T : class
    {
        if (!_engine.BuildReport(_document, Data, DataClassName))
        {
            throw new SyntaxErrorException("Синтаксическая ошибка в шаблоне документа AttachedTemplate");
        }
    }

    public void AddExternalTypesToReportEngine(Type[] types)
    {
        foreach (var type in types)
        {
            // Registering a type lets template expressions refer to it.
            _engine.KnownTypes.Add(type);
        }
    }

    public void ConfigureReportEngineOptions(AvailableReportEngineOptions[] options, bool withReset = false)
    {
        if (withReset)
        {
            _engine.Options = ReportBuildOptions.None;
        }
        
        // Options are added to the current set with a bitwise OR. Without withReset, earlier
        // options stay on.
        foreach (var option in options)
        {
            _engine.Options |= option.GetReportBuildOptions();
        }
    }

    public void ResetReportEngineOptions()
    {
        _engine.Options = ReportBuildOptions.None;
    }

    public void SetDocumentNotification(bool enable)
    {
        // Both the checked state and the display of spelling and grammar marks follow the same
        // flag.
        _document.ShowSpellingErrors = enable;
        _document.GrammarChecked = enable;
        _document.ShowGrammaticalErrors = enable;
        _document.SpellingChecked = enable;
    }


    /// <summary>
    /// Заменяет текст в документе, используя регулярное выражение.
    /// </summary>
    /// <param name="texts">Словарь пар ключ-значение с текст_для_замены и текст_на_который_надо_заменить</param>
    public void ReplaceTextUsingPattern(Dictionary<string, string> texts)
    {
        foreach (var (textToFind, textToReplace) in texts)
        {
            // The string overload matches keys as literal text. Replacements run in dictionary
            // order, so text inserted by one pair can be matched by a later key.
            _document.Range.Replace(textToFind, textToReplace);
        }
    }

    /// <summary>
    /// Создает клон строки таблицы и добавляет его в конец таблицы для указанного количества повторений.
    /// </summary>
    /// <param name="tableId">ID таблицы</param>
    /// <param name="rowToCopy">Номер строки, которую надо скопировать</param>
    /// <param name="repeatTimes">Количество повторений</param>
    public void CreateCloneOfTableRow(
        int tableId,
        int rowToCopy,
        int repeatTimes = 1)
    {
        var table = GetDocumentTable(tableId);
        var copyRow = table.Rows[rowToCopy];

        for (var i = 0; i < repeatTimes; i++)
        {
            var clonedRow = (Row)copyRow.Clone(true);
        
            foreach (var cell in clonedRow.Cells.Cast<Cell>())
            {
                // The clone keeps the row and cell formatting but drops the content. EnsureMinimum
                // puts back the empty paragraph that every cell must contain.
                cell.RemoveAllChildren();
                cell.EnsureMinimum();
            }
            
            table.Rows.Add(clonedRow);
        }
    }

    /// <summary>
    /// Создает копию строки таблицы для указанного количества повторений.
    /// </summary>
    /// <param name="tableId">ID таблицы</param>
    /// <param name="startIndex">Индекс, с какой начать копирование</param>
    /// <param name="count">количество копий</param>
    /// <param name="clearCellsContent">очистить или нет контент ячеек</param>
    public void CreateRowsCopy(int tableId, int startIndex, int count, bool clearCellsContent = false)
    {
        var table = GetDocumentTable(tableId);
        // Each copy is inserted directly after the row just read, and the next pass reads that
        // copy. So starting with rows [A, B] and startIndex 0, count 2, the table becomes [A, A',
        // A'', B]. The result is count copies of the start row, not copies of count different
        // rows.
        for (var index = startIndex; index < startIndex + count; index++)
        {
            var clonedRow = (Row) table.Rows[index].Clone(true);
            if (clearCellsContent)
            {
                foreach (var cell in clonedRow.Cells.Cast<Cell>())
                {
                    if ((cell.FirstParagraph != null) && (cell.FirstParagraph.Runs.Count > 0))
                    {
                        // Only the first paragraph is cleared, keeping its first run with empty
                        // text so the run formatting survives. Any other paragraphs in the cell
                        // keep their content.
                        cell.FirstParagraph.Runs[0].Text = "";
                        while (cell.FirstParagraph.Runs.Count > 1)
                        {
                            cell.FirstParagraph.Runs[1].Remove();
                        }
                    }
                }
            }
            table.Rows.Insert(index + 1, clonedRow);
        }
    }
    
    /// <summary>
    /// Удалить строку с определенным ID из таблицы
    /// </summary>
    /// <param name="tableId">ID таблицы</param>
    /// <param name="rowId">ID строки</param>
    public void RemoveTableRow(int tableId, int rowId)
    {
        var table = GetDocumentTable(tableId);
        if (table == null) return;
        
        var rowToRemove = table.Rows[rowId];
        if (rowToRemove == null) return;
        
        // Removing a row shifts the indices of the rows below it up by one.
        rowToRemove.Remove();
    }

    /// <summary>
    /// Удалить таблицу у которой ID.
    /// Удаляется вся таблица на всех страницах
    /// </summary>
    /// <param name="tableId">ID таблицы</param>
    public void RemoveTableFromDocument(int tableId)
    {
        var table = GetDocumentTable(tableId);
        table.Remove();
        
        // Removing a table shifts the positions of every later table down by one, so the cached
        // position no longer points to the same table.
        ResetTableCache();
    }
    
    /// <summary>
    /// Удалить ячейки из строки таблицы
    /// </summary>
    /// <param name="tableId">ID таблицы</param>
    /// <param name="columns">Номера ячеек, которые надо удалить</param>
    /// <param name="row">Номер ряда таблицы</param>
    public void DeleteCellsFromTableRow(int tableId, int[] columns, int row)
    {
        var table = GetDocumentTable(tableId);
        var currentRow = table.Rows[row];
        
        // Cells are removed from the highest index down so that each removal leaves the lower
        // indices unchanged. For example, columns {1, 3} removes cell 3 and then cell 1; removing
        // cell 1 first would turn the old cell 4 into index 3.
        foreach (var cellIndex in columns.OrderByDescending(c => c))
        {
            currentRow.Cells[cellIndex].Remove();
        }
    }

    /// <summary>
    /// Объединить ячейки одного столбца
    /// </summary>
    /// <param name="tableId">ID таблицы</param>
    /// <param name="columnIndex">Индекс столбца</param>
    /// <param name="startRowIndex">Индекс строки начала объединения ячеек</param>
    /// <param name="rowsToMerge">Количество строк, которое надо объединить</param>
    public void MergeColumnRowCells(
        int tableId,
        int columnIndex,
        int startRowIndex,
        int rowsToMerge)
    {
        var table = GetDocumentTable(tableId);
        var firstCell = table.Rows[startRowIndex].Cells[columnIndex];
        
        firstCell.CellFormat.VerticalMerge = CellMerge.First;

        for (var i = startRowIndex + 1; i < startRowIndex + rowsToMerge; i++)
        {
            // A row with too few cells, for example after DeleteCellsFromTableRow, is skipped and
            // not merged. When rowsToMerge is 1 or less, only the first cell is marked.
            if (columnIndex >= table.Rows[i].Cells.Count) continue;
            
            var cell = table.Rows[i].Cells[columnIndex];
            cell.CellFormat.VerticalMerge = CellMerge.Previous;
        }
    }

    /// <summary>
    /// Добавляет новые ячейки в указанную строку таблицы после указанного индекса столбца.
    /// Новые ячейки создаются на основе выбранной ячейки с очисткой содержимого и новыми границами.
    /// </summary>
    /// <param name="tableId">ID таблицы</param>
    /// <param name="rowIndex">Индекс строки таблицы, в которую добавляются новые ячейки</param>
    /// <param name="columnIndex">Индекс столбца, после которого добавляются новые ячейки</param>
    /// <param name="numberOfCellsToAdd">Количество новых ячеек для добавления</param>
    /// <param name="borderStyle">Стиль границы для новых ячеек</param>
    /// <param name="borderWidth">Ширина границы для новых ячеек</param>
    public void AddCellsAfter(
        int tableId,
        int rowIndex,
        int columnIndex,
        int numberOfCellsToAdd,
        AvailableBorderLineTypes borderStyle = AvailableBorderLineTypes.None,
        int borderWidth = 1)
    {
        var table = GetDocumentTable(tableId);
        var row = table.Rows[rowIndex];
        var selectedCell = row.Cells[columnIndex];
        
        for (int i = 0; i < numberOfCellsToAdd; i++)
        {
            var clonedCell = (Cell)selectedCell.Clone(true);
            if ((clonedCell.FirstParagraph != null) && (clonedCell.FirstParagraph.Runs.Count > 0))
            {
                // Only runs in the first paragraph are emptied, so text in any further paragraphs
                // of the source cell is copied into the new cells.
                foreach (Run run in clonedCell.FirstParagraph.Runs)
                {
                    run.Text = "";
                }
            }
                
            row.InsertAfter(clonedCell, selectedCell);
            // The next clone goes after this one, so the new cells appear in order to the right of
            // the chosen cell. Each clone copies the previous clone, including its cleared text
            // and new borders.
            selectedCell = clonedCell;

            clonedCell.CellFormat.Borders.LineStyle = borderStyle.GetBorderLineStyle();
            clonedCell.CellFormat.Borders.LineWidth = borderWidth;
        }
    }

    /// <summary>
    /// Объединить ячейки таблицы. Объединение идет по горизонтали и верктикали.
    /// </summary>
    /// <param name="tableId">ID таблицы</param>
    /// <param name="rowIndex">Строка, с которой начинается объединение ячеек таблицы</param>
    /// <param name="columnIndex">Колонка, с которой начинается объединение ячеек таблицы</param>
    /// <param name="colsToMerge">Количество столбцов ячеек таблицы, которые нужно объединить</param>
    /// <param name="rowsToMerge">Количество строк ячеек таблицы, которые нужно объединить</param>
    public void ExpandCell(
        int tableId,
        int rowIndex,
        int columnIndex,
        int colsToMerge,
        int rowsToMerge)
    {
        // Find the cell that will be horizontally merged.
        var table = GetDocumentTable(tableId);
        
        var currentRow = table.Rows[rowIndex];
        var currentCell = currentRow.Cells[columnIndex];

        // Горизонтальное объединение ячеек
        currentCell.CellFormat.HorizontalMerge = CellMerge.First;
        for (var i = 1; i < colsToMerge; i++)
        {
            var next = currentRow.Cells[columnIndex + i];
            next.CellFormat.HorizontalMerge = CellMerge.Previous;
        }

        // Вертикальное объединение ячеек
        currentCell.CellFormat.VerticalMerge = CellMerge.First;
        for (var i = 1; i < rowsToMerge; i++)
        {
            var mergedRow = table.Rows[rowIndex + i];
            var mergedCell = mergedRow.Cells[columnIndex];

            mergedCell.CellFormat.VerticalMerge = CellMerge.Previous;

            // Cells to the right in each merged row are also marked as horizontally merged, so the
            // merged area is a full rectangle of colsToMerge by rowsToMerge. No bounds are checked
            // here, so a range past the end of a row or of the table throws.
            for (int j = 1; j < colsToMerge; j++)
            {
                var next = mergedRow.Cells[columnIndex + j];
                next.CellFormat.HorizontalMerge = CellMerge.Previous;
            }
        }
    }

    /// <summary>
    /// Вставляет информацию в ячейку таблицы
    /// </summary>
    /// <param name="tableId">Id таблицы</param>
    /// <param name="rowNum">Номер строки</param>
    /// <param name="cellNum">НОмер ячейки</param>
    /// <param name="textFragment">Текст введенный в ячейку таблицы</param>
    /// <param name="cellFragment">Фрагмент ячейки таблицы</param>
    /// <param name="paragraphFragments">Параграф текст ячейки</param>
    public void FillTableCellWithValue(
        int tableId,
        int rowNum,
        int cellNum,
        TextFragment textFragment,
        CellFragment? cellFragment=null,
        ParagraphFragment? paragraphFragments = null)
    {
        var table = GetDocumentTable(tableId);
        
        var cell = table.Rows[rowNum].Cells[cellNum];
        
        var run = CreateTextRun(textFragment);
        
        var paragraph = cell.FirstParagraph;
        // A cell left without paragraphs gets a new one, so the formatting below always has a
        // first paragraph to act on.
        if (paragraph == null)
        {
            paragraph = new Paragraph(_document);
            cell.AppendChild(paragraph);
        }
        
        if (cellFragment != null)
        {
            cell.CellFormat.SetPaddings(cellFragment.LeftPadding, cellFragment.TopPadding, cellFragment.RightPadding, cellFragment.BottomPadding);
        }

        if (paragraphFragments != null)
        {
            cell.FirstParagraph.ParagraphFormat.SpaceBefore = paragraphFragments.SpaceBefore;
            cell.FirstParagraph.ParagraphFormat.SpaceAfter = paragraphFragments.SpaceAfter;
            cell.FirstParagraph.ParagraphFormat.Alignment = paragraphFragments.ParagraphAlignmet.GetParagraphAlignment();
        }
        
        // The run is appended after any text already in the first paragraph; existing text is not
        // replaced.
        paragraph.AppendChild(run);
    }

    /// <summary>
    /// Вставляет информацию в ячейку таблицы
    /// </summary>
    /// <param name="tableId">Id таблицы</param>
    /// <param name="rowNum">Номер строки</param>
    /// <param name="cellNum">НОмер ячейки</param>
    /// <param name="blocks">Параграфы с текстом</param>
    /// <param name="cellFragment">Фрагмент ячейки таблицы</param>
    /// <param name="clearCell">При записи новых данных, очитсить ли ячейку таблицы перед записью новых данных</param>
    public void WriteMultiParagraphsIntoTableCell(
        int tableId,
        int rowNum,
        int cellNum,
        IReadOnlyList<ParagraphBlock> blocks,
        CellFragment? cellFragment = null,
        bool clearCell = false
    )
    {
        Table table = GetDocumentTable(tableId);
        Cell cell = table.Rows[rowNum].Cells[cellNum];
        
        if (clearCell)
        {
            cell.RemoveAllChildren(); // Очистка ячейки таблицы перед началом записи во избежание ошибок
        }

        
        // After clearCell, the cell has no paragraphs, so one is created here. Without clearCell,
        // the first block is appended to the existing first paragraph. An empty blocks list still
        // leaves one paragraph and applies the paddings.
        Paragraph paragraph = cell.FirstParagraph;
        if (paragraph == null)
        {
            paragraph = new Paragraph(_document);
            cell.AppendChild(paragraph);
        }

        if (cellFragment != null)
        {
            cell.CellFormat.SetPaddings(cellFragment.LeftPadding, cellFragment.TopPadding, cellFragment.RightPadding, cellFragment.BottomPadding);
        }
        
        //блоки-параграфы
        for (int b = 0; b < blocks.Count; b++)
        {
            ParagraphBlock block = blocks[b];

            //создаем новый параграф, не нужно нового параграфа для первого (0 индекса) блока, в ячейке уже минимум 1 параграф.
            if (b > 0)
            {
                paragraph = new Paragraph(_document);
                cell.AppendChild(paragraph);
            }

            if (block.Format != null)
            {
                paragraph.ParagraphFormat.SpaceBefore = block.Format.SpaceBefore;
                paragraph.ParagraphFormat.SpaceAfter = block.Format.SpaceAfter;
                paragraph.ParagraphFormat.Alignment = block.Format.ParagraphAlignmet.GetParagraphAlignment();
            }
            
            foreach (var fragment in block.Runs)
            {
                paragraph.AppendChild(CreateTextRun(fragment));
            }
        }
    }

    /// <summary>
    /// Форматирует текст (жирный, курсив, подчеркнутый ...) и записывает его в документ Word. Перед этим настраивает формат параграфа.
    /// </summary>
    /// <param name="textFragment">Элемент для расширений текста</param>
    public void WriteTextInDocument(TextFragment textFragment, ParagraphFragment paragraphFragments)
    {
        //Форматирование параграфа
        SetParagraphFormat(paragraphFragments);
        
        //Форматирование текста
        ApplyTextFormatting(textFragment);
        
        _builder.Writeln(textFragment.Text);
    }

    /// <summary>
    /// Подогнать написанную таблицу по определенному типу: авто или фиксированное 
    /// </summary>
    /// <param name="tableId">Id таблицы</param>
    /// <param name="fitBehavior">Тип выравнивания таблицы</param>
    public void FitTable(int tableId, AvailableFitBehavior fitBehavior)
    {
        var table= GetDocumentTable(tableId);
        
        table.AutoFit(fitBehavior.GetAutoFitBehavior());
    }

    /// <summary>
    /// Настраивает формат параграфа, такие как SpaceBefore, SpaceAfter и выравнивание.
    /// </summary>
    public void SetParagraphFormat(ParagraphFragment paragraphFragments)
    {
        _builder.ParagraphFormat.SpaceBefore = paragraphFragments.SpaceBefore;
        _builder.ParagraphFormat.SpaceAfter = paragraphFragments.SpaceAfter;
        _builder.ParagraphFormat.Alignment = paragraphFragments.ParagraphAlignmet.GetParagraphAlignment();
    }

    /// <summary>
    /// Вставляет различные разрывы в документ, такие как Column, Page или Section.
    /// </summary>
    public void InsertBreak(AvailableBreakTypes breakType)
    {
        _builder.InsertBreak(breakType.GetBreakType());
    }

    /// <summary>
    /// Создает таблицу в документе, используя предоставленную модель таблицы.
    /// Программа заполняет ячейки данными и применяет форматирование параграфов, такое как SpaceBefore, SpaceAfter и выравнивание.
    /// Потом таблицу записываем в документ Word.
    ///
    /// Установка ячеек необходима для повторения контента в ячейках таблицы при ее переносе на другую страницу.
    /// </summary>
    /// <param name="tableModel">Параметры: Имеет ли таблица авто размер, убрать ли обводку ячеек, данные в ячейках таблицы</param>
    public void CreateTable(TableFragment tableModel)
    {
        // The builder keeps the cell, paragraph and font settings it was given last. A cell that
        // leaves a setting out inherits it from the previous cell.
        var table = _builder.StartTable();
        
        var firstRow = tableModel.Rows.FirstOrDefault();
        var totalWidth = firstRow?.Cells.Sum(c => c.CellFragments.Width) ?? 0;

        foreach (var row in tableModel.Rows)
        {
            foreach (var cell in row.Cells)
            {
                _builder.InsertCell();
                _builder.CellFormat.VerticalAlignment = cell.CellFragments.CellVerticalAlignment.GetCellVerticalAlignment();
                
                if (cell.CellFragments.Width > 0)
                {
                    // Every row's widths are scaled against the first row's sum, so all rows are
                    // expected to have the same total width.
                    var relativeWidth = cell.CellFragments.Width / totalWidth * 100;
                    _builder.CellFormat.PreferredWidth = PreferredWidth.FromPercent(relativeWidth);
                }
                else
                {
                    _builder.CellFormat.PreferredWidth = PreferredWidth.Auto;
                }
                
                _builder.CellFormat.SetPaddings(cell.CellFragments.LeftPadding,
                                                cell.CellFragments.TopPadding,
                                                cell.CellFragments.RightPadding,
                                                cell.CellFragments.BottomPadding);
                
                _builder.CellFormat.HorizontalMerge = cell.CellFragments.HorizontalCellMerge.GetCellMerge();
                _builder.CellFormat.VerticalMerge = cell.CellFragments.VerticalCellMerge.GetCellMerge();
                
                //Данные таблицы
                //Выравнивание текста
                if (cell.TextFragments != null)
                {
                    ApplyTextFormatting(cell.TextFragments);
                    if (!string.IsNullOrEmpty(cell.TextFragments.Text))
                    {
                        _builder.Write(cell.TextFragments.Text);
                    }
                }

                //Параграфы для текста ячейки
                if (cell.ParagraphFragment != null)
                {
                    // The alignment is set on the builder after the text is written. A cell
                    // without a ParagraphFragment keeps the alignment of the last cell that had
                    // one.
                    _builder.ParagraphFormat.Alignment = cell.ParagraphFragment.ParagraphAlignmet.GetParagraphAlignment();
                }
            }
            _builder.EndRow();
        }
        
        if (tableModel.ClearBoarders)
        {
            table.ClearBorders();
        }

        // Table-wide settings are applied only after the rows exist, and the table always takes
        // the full page width.
        table.AllowAutoFit= tableModel.AllowAutoFit;
        table.PreferredWidth = PreferredWidth.FromPercent(100);
        
        _builder.EndTable();
    }

    /// <summary>
    /// Удаляет пустые страницы которые могут появится после вставки данных в шаблон документа Word.
    /// </summary>
    public void RemoveEmptyPagesAfterPageBreaks()
    {
        var paragraphs = _document.GetChildNodes(NodeType.Paragraph, true);
        
        // The list is copied first because paragraphs are removed while it is being walked.
        foreach (var paragraph in paragraphs.OfType<Paragraph>().ToList())
        {
            // Only paragraphs that carry a page break, either as a format flag or as a break
            // character, are candidates.
            if (!paragraph.ParagraphFormat.PageBreakBefore &&
                !paragraph.GetText().Contains(ControlChar.PageBreak)) continue;
            
            var nextParagraph = paragraph.NextSibling;

            // A candidate is handled only when it has no next sibling, or when it lies directly in
            // a Body and is that body's last paragraph with non-blank text.
            if (nextParagraph != null && 
                (!(paragraph.ParentNode is Body) || !IsLastParagraphInSection(paragraph)))
                continue;

            //Параграф с текстом остается, удаляется только разрыв
            if (paragraph.GetText().Any(c => !char.IsWhiteSpace(c) && !char.IsControl(c)))
            {
                paragraph.ParagraphFormat.PageBreakBefore = false;
                foreach (var run in paragraph.Runs.OfType<Run>().Where(r => r.Text.Contains(ControlChar.PageBreak)))
                    run.Text = run.Text.Replace(ControlChar.PageBreak, string.Empty);
                continue;
            }

            paragraph.Remove();
        }
        
        // Walking backwards keeps the indices of sections not yet visited valid after RemoveAt. A
        // section counts as empty when its body text is only whitespace.
        for (var i = _document.Sections.Count - 1; i >= 0; i--)
        {
            var section = _document.Sections[i];
            
            if (section.Body.GetText().Trim().Length == 0)
            {
                _document.Sections.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Flow таблиц из одной страницы в другую. Переносит таблицу целиком, не перебрасывая таблицу.
    /// Могут оставться пробелы, после применения этого метода на страницу, где не влезае всря таблица.
    /// </summary>
    public void MoveTableToNextPage()
    {
        var tables = _document.GetChildNodes(NodeType.Table, true);
        
        foreach (Table table in  tables)
        {
            foreach (Cell cell in table.GetChildNodes(NodeType.Cell, true))
            {
                // EnsureMinimum gives an empty cell a paragraph that can carry KeepWithNext.
                cell.EnsureMinimum();
                
                foreach (Paragraph para in cell.Paragraphs)
                {
                    // Every paragraph except the final one of each cell in the last row is kept
                    // with the next one. This chains the whole table together so it moves to the
                    // next page as a block, without tying its last row to the text that follows.
                    if (!cell.ParentRow.IsLastRow || !para.IsEndOfCell)
                    {
                        para.ParagraphFormat.KeepWithNext = true;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Сохраняет документ. Формат файла: Pdf, Docx.
    /// </summary>
    /// <param name="outputPath">Выходной путь куда будет сохранен документ</param>
    /// <param name="saveFormat">Тип сохранения</param>
    public void Save(string outputPath, AvailableSaveFormats saveFormat)
    {
        ClearMetaDataDocument();
        _document.Save(outputPath, saveFormat.GetSaveFormat());
    }
    
    /// <summary>
    /// Сохраняет документ. Формат файла: Pdf, Docx.
    /// </summary>
    /// <param name="outputStream">Выходной поток куда будет сохранен документ</param>
    /// <param name="saveFormat">Тип сохранения</param>
    public void Save(Stream outputStream, AvailableSaveFormats saveFormat)
    {
        ClearMetaDataDocument();
        _document.Save(outputStream, saveFormat.GetSaveFormat());
    }

    private void ClearMetaDataDocument()
    {
        // Every built-in property is cleared before each save, so author and similar fields are
        // never written out. Only the creation time is set, and it is set in UTC.
        var metaInfo = _document.BuiltInDocumentProperties;
        metaInfo.Clear();
        metaInfo.CreatedTime = DateTime.UtcNow;
    }

    private bool IsLastParagraphInSection(Paragraph para)
    {
        if (para.ParentNode is Body parentBody)
        {
            // The scan starts from the end and stops at the first paragraph with non-whitespace
            // text, so trailing blank paragraphs are ignored.
            for (int i = parentBody.Paragraphs.Count - 1; i >= 0; i--)
            {
                Paragraph docParagraph = parentBody.Paragraphs[i];

                if (!string.IsNullOrWhiteSpace(docParagraph.GetText()))
                {
                    return docParagraph == para;
                }
            }
        }
        return false;
    }

    private void ResetTableCache()
    {
        _cachedTableId = -1;
        _cachedTable = null;
    }

    /// <summary>
    /// Создает объект Run для текста, применяя к нему форматирование из объекта TextFragment.
    /// </summary>
    /// <param name="textFragment">TextFragment с информацию о тексте и его форматировании</param>
    /// <returns>Run</returns>
    private Run CreateTextRun(TextFragment textFragment)
    {
        // The run gets its font from the fragment alone, not from the builder's current font.
        var run = new Run(_document, textFragment.Text);
        run.Font.Name = textFragment.FontName;
        run.Font.Size = textFragment.FontSize;
        run.Font.Bold = textFragment.IsBold;
        run.Font.AllCaps = textFragment.AllCaps;
        run.Font.Italic = textFragment.IsItalic;
        run.Font.Underline = textFragment.IsUnderline ? Underline.Single : Underline.None;

        if (textFragment.TextColor != null)
        {
            run.Font.Color = textFragment.TextColor.Value.ToColor();
        }
        
        return run;
    }

    /// <summary>
    /// Возвращает таблицу из документа по ее Id.
    /// </summary>
    /// <param name="tableId">Id таблицы</param>
    /// <returns>Table</returns>
    /// <exception cref="ArgumentException">Ошибка: Таблица с таким Id не найдена. Некорректные данные.</exception>
    private Table GetDocumentTable(int tableId)
    {
        if (_cachedTable != null && tableId == _cachedTableId)
        {
            return _cachedTable;
        }
        
        // The id is the table's zero-based position among all tables in the document, nested
        // tables included. The cached table is reused while the id matches, so the cache holds
        // only while no table is inserted or removed before it.
        var table = _document.GetChild(NodeType.Table, tableId, true) as Table ?? 
                    throw new ArgumentException($"Table with ID {tableId} not found.", nameof(tableId));
        
        _cachedTable = table;
        _cachedTableId = tableId;
        
        return table;
    }

    /// <summary>
    /// Устанавливает параметры шрифта
    /// </summary>
    /// <param name="textFragment">Элемент для расширений текста</param>
    private void ApplyTextFormatting(TextFragment textFragment)
    {
        _builder.Font.Size = textFragment.FontSize;
        _builder.Font.Bold = textFragment.IsBold;
        _builder.Font.Italic = textFragment.IsItalic;
        _builder.Font.AllCaps = textFragment.AllCaps;
        _builder.Font.Name = textFragment.FontName;
        _builder.Font.Underline = textFragment.IsUnderline ? Underline.Single : Underline.None;
        // Color.Empty resets the text to automatic colour, so a colour from an earlier fragment
        // does not carry over.
        _builder.Font.Color = textFragment.TextColor?.ToColor() ?? Color.Empty;
    }
}
