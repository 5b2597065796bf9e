/*
 * Drives XlsxBuilder through its IOfficeWorkbook operations on blank and template workbooks, then
 * saves and reopens the result with NPOI to check what reached the file. The tests cover sheet
 * management and active-sheet tracking, cell writes with row, column and range edits, styles and
 * autofit, and chart creation. They also cover saving as xls and through ExcelDocumentProcessor.
 */
using System.Drawing;
using Briraria.Delo.Srch.Reports.DocumentBuilders;
using Briraria.Delo.Srch.Reports.DocumentEnums;
using Briraria.Delo.Srch.Reports.DocumentFragments;
using Briraria.Delo.Srch.Reports.Documents;
using Briraria.Delo.Srch.Reports.ReportProcessors;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Briraria.Delo.Srch.Tests.Reports;

public class XlsxBuilderTests
{
    private static IWorkbook Saved(IOfficeWorkbook builder, AvailableSaveFormats format = AvailableSaveFormats.Xlsx)
    {
        var output = new MemoryStream();
        builder.Save(output, format);
        output.Position = 0;
        return WorkbookFactory.Create(output);
    }

    private static string Text(ISheet sheet, int row, int column) => sheet.GetRow(row)?.GetCell(column)?.ToString();

    [Fact]
    public void Worksheets()
    {
        // The template brings two sheets, with Данные at index 1, so the first new sheet gets
        // index 2.
        var builder = BuilderHelper.CreateXlsxBuilder("Report.xlsx");
        // The 40-letter name is cut to the 31-character sheet-name limit, and a 35-letter name
        // that would cut to the same text is rejected.
        Assert.Equal(2, builder.CreateWorksheet(new string('Я', 40)));
        Assert.StartsWith("Лист с именем", Assert.Throws<ArgumentException>(() => builder.CreateWorksheet(new string('Я', 35))).Message);
        var e = Assert.Throws<ArgumentException>(() => builder.CreateWorksheet("Данные"));
        Assert.Equal("Лист с именем 'Данные' уже существует.", e.Message);
        // The second argument names a sheet to copy, which is why Копия later holds the template's
        // Заголовок in A1; the missing index 9 is rejected.
        Assert.Equal(3, builder.CreateWorksheet("Копия", 0));
        Assert.Throws<ArgumentException>(() => builder.CreateWorksheet("Ещё", 9));

        builder.SetActiveWorksheet(2);
        Assert.Equal(new string('Я', 31), builder.GetCurrentActiveWorksheet().sheetName);
        builder.SetActiveWorksheet(sheetName: "Копия");
        Assert.Equal((3, "Копия"), builder.GetCurrentActiveWorksheet());
        builder.SetActiveWorksheet(1);
        Assert.Equal((1, "Данные"), builder.GetCurrentActiveWorksheet());
        builder.DeleteSheet(2);
        builder.DeleteSheet(1);
        builder.SetActiveWorksheet(1);
        Assert.Equal((1, "Копия"), builder.GetCurrentActiveWorksheet());
        builder.SetActiveWorksheet(builder.CreateWorksheet("Итог"));
        // Deleting sheet 0 renumbers the active Итог from 2 to 1, and the saved workbook keeps it
        // active.
        builder.DeleteSheet(0);
        Assert.Equal((1, "Итог"), builder.GetCurrentActiveWorksheet());

        var book = Saved(builder);
        Assert.Equal(new[] { "Копия", "Итог" }, Enumerable.Range(0, book.NumberOfSheets).Select(book.GetSheetName));
        Assert.Equal("Заголовок", Text(book.GetSheet("Копия"), 0, 0));
        Assert.Equal(1, book.ActiveSheetIndex);
    }

    [Fact]
    public void CellsRowsRangesAndMerges()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
        // The template goes to a temp file so the builder can open a path; the file is deleted
        // right after, and saving still works later.
        using (var template = typeof(XlsxBuilderTests).Assembly.GetManifestResourceStream("Briraria.Delo.Srch.Tests.Templates.Report.xlsx"))
        using (var file = File.Create(path))
            template.CopyTo(file);
        var builder = BuilderHelper.Create<XlsxBuilder>(path);
        File.Delete(path);
        builder.SetActiveWorksheet(0);
        // Indices are zero-based, so row 3 and the addresses C4 and D4 are the same fourth row.
        builder.FillSheetCellWithValue(3, 0, "Ручки");
        builder.FillSheetCellWithValue(3, 1, 50.5);
        builder.FillSheetCellWithValue("C4", new DateTime(2026, 12, 1));
        builder.FillSheetCellWithValue("D4", 7);
        // Row edits shift what follows: inserting at 1 pushes the template down and the copy of
        // row 4 lands at 6. Deleting row 0 pulls everything up, and deleting the now empty row 4
        // moves that copy to 4.
        builder.InsertRows(1, 1);
        builder.FillSheetCellWithValue(1, 0, "вставлена");
        builder.CopyRows(4, 6);
        builder.DeleteRow(0);
        builder.DeleteRows(4, 1);
        // Arguments are first row, first column, row count and column count. Deleting column C
        // later shifts the first two merges left by one, to B16:C16 and C17:D17, drops the third,
        // which lies in C, and moves the 7 from D4 to C4.
        builder.MergeRows(15, 1, 1, 3);
        builder.MergeRows(16, 3, 1, 2);
        builder.MergeRows(17, 2, 2, 1);
        builder.DeleteColumn(2);
        // Made after the column delete, so it stays A7:B8; the merge at row 9 is undone and leaves
        // no region.
        builder.MergeRows(6, 0, 2, 2);
        builder.MergeRows(8, 0, 1, 3);
        builder.UnmergeRows(8, 0, 1, 3);
        // Caches zero-based rows 1–2, columns 0–1, and pastes them at row 10; the direct copy
        // sends row 1 to row 12, columns 3–4.
        builder.CacheRange(1, 0, 2, 2);
        builder.CopyCachedRangeToDestinationRange(10, 0, 2, 2);
        builder.CopyRangeToDestinationRange(1, 0, 1, 2, 12, 3, 1, 2);
        builder.FillSheetCellWithValue(14, 0, "стереть");
        builder.ClearSheetRange(14, 0, 14, 0);

        var sheet = Saved(builder).GetSheetAt(0);
        Assert.Equal(("вставлена", "Имя", "Бумага", "Ручки", "50.5"), (Text(sheet, 0, 0), Text(sheet, 1, 0), Text(sheet, 2, 0), Text(sheet, 3, 0), Text(sheet, 3, 1)));
        Assert.Equal("7", Text(sheet, 3, 2));
        Assert.Equal(("Ручки", null), (Text(sheet, 4, 0), Text(sheet, 5, 0)));
        Assert.Equal(new[] { "A7:B8", "B16:C16", "C17:D17" }, sheet.MergedRegions.Select(m => m.FormatAsString()).Order());
        Assert.Equal(("Имя", "Бумага", "100"), (Text(sheet, 10, 0), Text(sheet, 11, 0), Text(sheet, 11, 1)));
        Assert.Equal(("Имя", "Значение"), (Text(sheet, 12, 3), Text(sheet, 12, 4)));
        Assert.Null(sheet.GetRow(14)?.GetCell(0));
    }

    [Fact]
    public void StylesColoursAndAutoFit()
    {
        var builder = BuilderHelper.Create<XlsxBuilder>();
        builder.SetActiveWorksheet(0);
        for (var c = 0; c < 4; c++)
            builder.FillSheetCellWithValue(0, c, c == 1 ? "очень длинный заголовок колонки" : "к" + c);
        builder.FillSheetCellWithValue(1, 0, "строка\nвторая\nтретья");
        var style = new StyleFragment { FontName = "Arial", FontSize = 14, IsBold = true, HorizontalAlignment = AvailableTextAlignmentTypes.Center, LeftBorder = AvailableBorderTypes.Thick, Rotation = 45 };
        // The flag fragment picks which parts of the shared style apply: A1:B1 gets font, borders
        // and alignment but not rotation, while C1 gets only bold and rotation and keeps the
        // default font and left alignment.
        builder.ApplyStyleToRange(new StyleFlagFragment { Font = true, Borders = true, HorizontalAlignment = true }, style, "A1:B1");
        builder.ApplyStyleToRange(new StyleFlagFragment { FontBold = true, Rotation = true }, style, 0, 2, 1, 1);
        builder.ApplyStyleToCell(0, 3, new CellStyleFragment { IndentLevel = 2, IsItalic = true });
        builder.SetRowRangeBackgroundColor(2, 0, 1, AvailableColors.Yellow);
        builder.SetRowRangeTextColor(2, 0, 1, AvailableColors.Red);
        // Fits columns A–B and rows from index 1, so the three-line cell makes row 2 taller;
        // ranges whose start exceeds their end are rejected in both modes.
        builder.AutoFit(AutoFitMode.All, new AutoFitFragment { StartColIndex = 0, EndColIndex = 1, StartRowIndex = 1 });
        Assert.Throws<ArgumentException>(() => builder.AutoFit(AutoFitMode.Cell, new AutoFitFragment { StartColIndex = 3, EndColIndex = 1 }));
        Assert.Throws<ArgumentException>(() => builder.AutoFit(AutoFitMode.Row, new AutoFitFragment { StartRowIndex = 3, EndRowIndex = 1 }));

        var book = (XSSFWorkbook)Saved(builder);
        var sheet = book.GetSheetAt(0);
        ICellStyle At(int r, int c) => sheet.GetRow(r).GetCell(c).CellStyle;
        var a1 = At(0, 0);
        Assert.Equal(("Arial", 14.0, true, HorizontalAlignment.Center, BorderStyle.Thick, (short)0), (a1.GetFont(book).FontName, a1.GetFont(book).FontHeightInPoints, a1.GetFont(book).IsBold, a1.Alignment, a1.BorderLeft, a1.Rotation));
        var c1 = At(0, 2);
        Assert.Equal((true, "Calibri", (short)45, HorizontalAlignment.Left), (c1.GetFont(book).IsBold, c1.GetFont(book).FontName, c1.Rotation, c1.Alignment));
        Assert.Equal(((short)2, true, false), (At(0, 3).Indention, At(0, 3).GetFont(book).IsItalic, At(0, 3).GetFont(book).IsBold));
        var c3 = (XSSFCellStyle)sheet.GetRow(2).GetCell(0).CellStyle;
        // Only the RGB bytes are compared, rebuilt with full alpha to match Color.Yellow.
        Assert.Equal(Color.Yellow.ToArgb(), Color.FromArgb(c3.FillForegroundXSSFColor.RGB[0], c3.FillForegroundXSSFColor.RGB[1], c3.FillForegroundXSSFColor.RGB[2]).ToArgb());
        Assert.Equal(new byte[] { 255, 0, 0 }, ((XSSFFont)c3.GetFont(book)).GetXSSFColor().RGB);
        Assert.True(sheet.GetColumnWidth(1) > sheet.GetColumnWidth(3));
        // Column width is counted in 1/256 of a character, so 6 * 256 is six characters.
        Assert.True(sheet.GetColumnWidth(0) >= 6 * 256, "a Cyrillic line of 6 letters in a font the machine lacks");
        Assert.True(sheet.GetRow(1).HeightInPoints > sheet.GetRow(0).HeightInPoints);
    }

    [Fact]
    public void ChartsOfEachType()
    {
        var builder = BuilderHelper.Create<XlsxBuilder>();
        builder.SetActiveWorksheet(0);
        // Values and categories are inline brace lists; the line chart also gets a bold size-14
        // title and options, with ShowDataLabels given as a string.
        var series = new List<NSeriesFragments> { new() { NSeriesText = "План", NSeriesSequency = "{1,2,3}" }, new() { NSeriesText = "Факт", NSeriesSequency = "{2,2,4}" } };
        var options = new Dictionary<string, object> { ["ShowGridLines"] = true, ["ShowDataLabels"] = "true" };
        Assert.Equal(0, builder.CreateChart(new ChartFragments(series, "{янв,фев,мар}", new TitleChartFragments("Динамика", isBold: true, textSize: 14), AvailableChartTypes.Line, options, 1, 1, 10, 6)));
        Assert.Equal(1, builder.CreateChart(new ChartFragments(series, "{a,b,c}", AvailableChartTypes.Bar, 12, 1, 20, 6)));
        Assert.Equal(2, builder.CreateChart(new ChartFragments(series.Take(1).ToList(), "{a,b,c}", AvailableChartTypes.Pyramid, 22, 1, 30, 6)));

        var charts = ((XSSFDrawing)((XSSFSheet)Saved(builder).GetSheetAt(0)).GetDrawingPatriarch()).GetCharts().Select(c => c.GetCTChart()).ToList();
        var line = charts[0].plotArea.lineChart.Single();
        Assert.Equal(2, line.ser.Count);
        // The series name may be stored as a cached reference or as literal text, so either is
        // accepted.
        Assert.Equal("Факт", line.ser[1].tx.strRef?.strCache?.pt[0].v ?? line.ser[1].tx.v);
        Assert.Equal(1, line.ser[0].dLbls.showVal.val);
        Assert.NotNull(charts[0].plotArea.catAx[0].majorGridlines);
        var title = charts[0].title.tx.rich.p[0].r[0];
        // Title size is stored in hundredths of a point, so 14 becomes 1400.
        Assert.Equal(("Динамика", true, 1400), (title.t, title.rPr.b, title.rPr.sz));
        Assert.Equal(2, charts[1].plotArea.barChart.Single().ser.Count);
        // A pyramid chart comes back as a 3D bar chart with pyramid shape.
        Assert.Equal(NPOI.OpenXmlFormats.Dml.Chart.ST_Shape.pyramid, charts[2].plotArea.bar3DChart.Single().shape.val);
    }

    [Fact]
    public void SavedAsXlsAndThroughTheProcessor()
    {
        var builder = BuilderHelper.Create<XlsxBuilder>(typeof(XlsxBuilderTests).Assembly.GetManifestResourceStream("Briraria.Delo.Srch.Tests.Templates.Report.xlsx"));
        builder.SetActiveWorksheet(0);
        builder.MergeRows(0, 0, 1, 2);
        builder.ApplyStyleToCell(2, 0, new CellStyleFragment { IsBold = true });
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xls");
        // Excel97To2003 writes the binary format read back with HSSFWorkbook; the template data,
        // the merge and the bold style all survive.
        builder.Save(path, AvailableSaveFormats.Excel97To2003);
        using (var file = File.OpenRead(path))
        {
            var book = new HSSFWorkbook(file);
            var sheet = book.GetSheet("Отчёт");
            Assert.Equal(("Бумага", 100.0, "A1:B1"), (Text(sheet, 2, 0), sheet.GetRow(2).GetCell(1).NumericCellValue, sheet.GetMergedRegion(0).FormatAsString()));
            Assert.True(sheet.GetRow(2).GetCell(0).CellStyle.GetFont(book).IsBold);
        }
        File.Delete(path);

        var processor = new ExcelDocumentProcessor();
        processor.LoadExcelDocument(typeof(XlsxBuilderTests).Assembly.GetManifestResourceStream("Briraria.Delo.Srch.Tests.Templates.Report.xlsx"));
        processor.Workbook.Worksheets[0].Cells["B3"].PutValue(250);
        var output = new MemoryStream();
        processor.Save(output);
        output.Position = 0;
        Assert.Equal(250, new XSSFWorkbook(output).GetSheetAt(0).GetRow(2).GetCell(1).NumericCellValue);
    }
}
