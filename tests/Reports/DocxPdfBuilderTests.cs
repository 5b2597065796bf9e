/*
 * Exercises DocxPdfBuilder through IOfficeDocument. It fills templates from data with a report
 * engine, edits the tables of an embedded template, writes new formatted text and tables, handles
 * page breaks and spelling notifications, and saves as docx and pdf. Each check saves to a
 * MemoryStream and reopens it with the Open XML SDK to read the Wordprocessing body. PDF content
 * is read by running the external pdftotext tool, so that program has to be on the PATH for the
 * PDF test.
 */
using System.Data;
using System.Diagnostics;
using Briraria.Delo.Srch.Reports.DocumentBuilders;
using Briraria.Delo.Srch.Reports.DocumentEnums;
using Briraria.Delo.Srch.Reports.DocumentFragments;
using Briraria.Delo.Srch.Reports.Documents;
using Briraria.Delo.Srch.Reports.ReportProcessors;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Briraria.Delo.Srch.Tests.Reports;

public class DocxPdfBuilderTests
{
    /// <summary>
    /// Data source for templates, whose tags reach it as Model.Title and Model.Sum or, when bound
    /// without a name, as Title and Sum.
    /// </summary>
    public record Model(string Title, decimal Sum);

    /// <summary>
    /// Registered below as an external type so a template tag can read Limits.Max.
    /// </summary>
    public static class Limits
    {
        public static int Max => 7;
    }

    /// <summary>
    /// The template is an embedded resource; GetManifestResourceStream gives null when the name
    /// does not match.
    /// </summary>
    private static Stream Template() => typeof(DocxPdfBuilderTests).Assembly.GetManifestResourceStream("Briraria.Delo.Srch.Tests.Templates.Report.docx");

    /// <summary>
    /// Saves as docx and rewinds the stream before opening it, since Open would otherwise start
    /// reading at the end; the document is opened read-only and only its body is returned.
    /// </summary>
    private static W.Body Saved(IOfficeDocument builder)
    {
        var output = new MemoryStream();
        builder.Save(output, AvailableSaveFormats.Docx);
        output.Position = 0;
        return WordprocessingDocument.Open(output, false).MainDocumentPart.Document.Body;
    }

    /// <summary>
    /// Only top-level paragraphs are read, so table text is not included.
    /// </summary>
    private static string[] Texts(W.Body body) => body.Elements<W.Paragraph>().Select(p => p.InnerText).ToArray();

    /// <summary>
    /// Gives one array per row holding each cell's inner text.
    /// </summary>
    private static string[][] Cells(W.Table table) => table.Elements<W.TableRow>().Select(r => r.Elements<W.TableCell>().Select(c => c.InnerText).ToArray()).ToArray();

    /// <summary>
    /// Only a MemoryStream works here because of the cast. pdftotext keeps the layout and writes to
    /// standard output ("-"), which is read fully before WaitForExit so the child never blocks on a
    /// full pipe; the temp file is deleted afterwards.
    /// </summary>
    public static string PdfText(Stream pdf)
    {
        var path = Path.GetTempFileName();
        File.WriteAllBytes(path, ((MemoryStream)pdf).ToArray());
        using var tool = Process.Start(new ProcessStartInfo("pdftotext", $"-layout {path} -") { RedirectStandardOutput = true });
        var text = tool.StandardOutput.ReadToEnd();
        tool.WaitForExit();
        File.Delete(path);
        return text;
    }

    /// <summary>
    /// Starts from a blank builder and writes each string as its own paragraph with default
    /// formatting.
    /// </summary>
    private static IOfficeDocument Written(params string[] paragraphs)
    {
        var builder = BuilderHelper.CreateDocxPdfBuilder();
        foreach (var text in paragraphs)
            builder.WriteTextInDocument(new TextFragment { Text = text }, new ParagraphFragment());
        return builder;
    }

    [Fact]
    public void TemplatesAreFilledFromTheirData()
    {
        // The template Report.docx is loaded by name; binding under "Model" fills
        // <<[Model.Title]>>, and the pattern call swaps the literal {total}. Empty paragraphs are
        // filtered out before comparing.
        var builder = BuilderHelper.CreateDocxPdfBuilder("Report.docx");
        builder.InsertDataInDoc(new Model("Годовой", 150m), "Model");
        builder.ReplaceTextUsingPattern(new Dictionary<string, string> { ["{total}"] = "150" });
        Assert.Equal(new[] { "Отчёт: Годовой", "Итого: 150" }, Texts(Saved(builder)).Where(t => t.Length > 0));

        builder = Written("<<[Model.Title]>> для <<[author]>>");
        // Names and objects pair up by position, so author is bound to "Петров".
        builder.InsertDataInDoc(new[] { "Model", "author" }, new object[] { new Model("План", 1m), "Петров" });
        Assert.Equal("План для Петров", Texts(Saved(builder))[0]);

        // Binding without a name exposes Model's members at the root, so <<[Sum]>> becomes 2.5.
        // AllowMissingMembers lets <<[Nope]>> pass instead of throwing, and Limits.Max gives 7.
        builder = Written("<<[Sum]>>", "<<[Nope]>>", "<<[Limits.Max]>>", "хвост");
        builder.AddExternalTypesToReportEngine(new[] { typeof(Limits) });
        builder.ConfigureReportEngineOptions(new[] { AvailableReportEngineOptions.AllowMissingMembers, AvailableReportEngineOptions.RemoveEmptyParagraphs });
        builder.InsertDataInDoc(new Model("x", 2.5m));
        Assert.Equal(new[] { "2.5", "7", "хвост" }, Texts(Saved(builder)).Where(t => t.Length > 0));

        builder = Written("<<[Nope]>> и <<[Sum]");
        // withReset: true drops earlier options before applying these. Even with
        // InlineErrorMessages the call still throws SyntaxErrorException, and the error text is
        // left in the paragraph, as the next assertion reads after the throw.
        builder.ConfigureReportEngineOptions(new[] { AvailableReportEngineOptions.InlineErrorMessages }, withReset: true);
        var e = Assert.Throws<SyntaxErrorException>(() => builder.InsertDataInDoc(new Model("x", 1m)));
        Assert.Equal("Синтаксическая ошибка в шаблоне документа AttachedTemplate", e.Message);
        Assert.Equal("Error! Can not read tag [Nope] и Error! Tag is not closed: [Sum]", Texts(Saved(builder))[0]);
        builder = Written("<<[Nope]>>");
        // With the options reset, a missing member throws again.
        builder.ResetReportEngineOptions();
        Assert.Throws<SyntaxErrorException>(() => builder.InsertDataInDoc(new Model("x", 1m)));
    }

    [Fact]
    public void TemplateTablesAreChanged()
    {
        var builder = BuilderHelper.Create<DocxPdfBuilder>(Template());
        builder.CreateCloneOfTableRow(0, 1, 2);
        builder.CreateRowsCopy(0, 1, 1, clearCellsContent: true);
        builder.CreateRowsCopy(0, 2, 1);
        // The new cell in row 0 gets a double top border. Size 2 is stored as 16, because
        // Wordprocessing border sizes are eighths of a point: 2 × 8 = 16.
        builder.AddCellsAfter(0, 0, 2, 1, AvailableBorderLineTypes.Double, 2);
        // Font size 14 is stored as "28" half-points, and left padding 5 as "100" twentieths of a
        // point (5 × 20); right alignment becomes Justification Right.
        builder.FillTableCellWithValue(0, 2, 1, new TextFragment { Text = "+", IsBold = true, FontSize = 14 }, new CellFragment { LeftPadding = 5 }, new ParagraphFragment { ParagraphAlignmet = AvailableParagraphAlignments.Right });
        var blocks = new FragmentFluentBuilder().Add("первый").Italic().NextParagraph().Add("второй").Build();
        // With clearCell the cell is emptied first, so cell (5,0) ends with exactly the two built
        // paragraphs, the first one italic.
        builder.WriteMultiParagraphsIntoTableCell(0, 5, 0, blocks, clearCell: true);
        builder.WriteMultiParagraphsIntoTableCell(0, 5, 1, blocks);
        builder.MergeColumnRowCells(0, 2, 1, 2);
        ((IOfficeDocument)builder).ExpandCell(tableId: 0, rowIndex: 3, columnIndex: 0, colsToMerge: 2, rowsToMerge: 2);
        builder.DeleteCellsFromTableRow(0, new[] { 1, 2 }, 4);
        builder.SetRowTextColor(1, AvailableColors.Red);
        builder.SetRowCellTextColor(2, 0, AvailableColors.Blue);
        // Fitting to the window sets the table width to 5000, which in fiftieths of a percent is
        // 100%.
        builder.FitTable(0, AvailableFitBehavior.AutoFitToWindow);
        // Dropping row 6 leaves the six rows asserted below.
        builder.RemoveTableRow(0, 6);

        var table = Saved(builder).Elements<W.Table>().Single();
        var cells = Cells(table);
        Assert.Equal(6, cells.Length);
        Assert.Equal(new[] { "№", "Наименование", "Сумма", "" }, cells[0]);
        Assert.Equal("Бумага", cells[1][1]);
        // Rows 2 to 4 together hold seven cells, "+" being the bold text written into cell (2,1).
        Assert.Equal(new[] { "", "+", "", "", "", "", "2" }, cells[2].Concat(cells[3]).Concat(cells[4]));
        Assert.Equal(new[] { "первыйвторой", "первыйвторой" }, cells[5].Take(2));
        var rows = table.Elements<W.TableRow>().Select(r => r.Elements<W.TableCell>().ToList()).ToList();
        Assert.Equal((W.BorderValues.Double, 16u), (rows[0][3].TableCellProperties.TableCellBorders.TopBorder.Val.Value, rows[0][3].TableCellProperties.TableCellBorders.TopBorder.Size.Value));
        // rows[1][2] starts a vertical merge and rows[2][2] continues it.
        Assert.Equal((W.MergedCellValues.Restart, W.MergedCellValues.Continue), (rows[1][2].TableCellProperties.VerticalMerge.Val.Value, rows[2][2].TableCellProperties.VerticalMerge.Val.Value));
        Assert.Equal((W.MergedCellValues.Restart, W.MergedCellValues.Continue, W.MergedCellValues.Continue), (rows[3][0].TableCellProperties.HorizontalMerge.Val.Value, rows[3][1].TableCellProperties.HorizontalMerge.Val.Value, rows[4][0].TableCellProperties.VerticalMerge.Val.Value));
        Assert.Equal("FF0000", rows[1][1].Descendants<W.Color>().First().Val.Value);
        Assert.Equal("0000FF", rows[2][0].Descendants<W.Color>().First().Val.Value);
        var filled = rows[2][1].Elements<W.Paragraph>().Single();
        Assert.Equal((W.JustificationValues.Right, "28", "100"), (filled.ParagraphProperties.Justification.Val.Value, filled.Elements<W.Run>().Last().RunProperties.FontSize.Val.Value, rows[2][1].TableCellProperties.TableCellMargin.LeftMargin.Width.Value));
        Assert.Equal(2, rows[5][0].Elements<W.Paragraph>().Count());
        Assert.NotNull(rows[5][0].Descendants<W.Italic>().FirstOrDefault());
        Assert.Equal("5000", table.GetFirstChild<W.TableProperties>().TableWidth.Width.Value);

        builder = BuilderHelper.Create<DocxPdfBuilder>(Template());
        builder.SetRowTextColor(1, AvailableColors.Red);
        // On an untouched template, row 1 alone is coloured red.
        Assert.Equal("FF0000", Saved(builder).Descendants<W.TableRow>().ElementAt(1).Descendants<W.Color>().First().Val.Value);

        builder = BuilderHelper.Create<DocxPdfBuilder>(Template());
        builder.RemoveTableFromDocument(0);
        Assert.Empty(Saved(builder).Elements<W.Table>());
        // Once the table is removed, table 0 no longer resolves and removing its row throws
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => builder.RemoveTableRow(0, 0));
    }

    [Fact]
    public void NewTextBreaksAndTables()
    {
        var builder = BuilderHelper.Create<DocxPdfBuilder>();
        // Bold 14-point Arial becomes FontSize "28", and SpaceAfter 12 becomes "240" (12 × 20).
        builder.WriteTextInDocument(new TextFragment { Text = "Заголовок", IsBold = true, FontSize = 14, FontName = "Arial" },
            new ParagraphFragment { ParagraphAlignmet = AvailableParagraphAlignments.Center, SpaceAfter = 12 });
        builder.InsertBreak(AvailableBreakTypes.PageBreak);
        builder.SetParagraphFormat(new ParagraphFragment());
        // Only this run has colour and underline, so the Single calls below find exactly these;
        // AllCaps is written as Caps.
        builder.WriteTextInDocument(new TextFragment { Text = "Текст", AllCaps = true, IsUnderline = true, TextColor = AvailableColors.Red }, new ParagraphFragment());
        var table = new TableFragment();
        var first = new RowModel();
        // Cell widths are relative shares of 5000: 1 of 4 gives 1250 and 3 of 4 gives 3750.
        first.AddCell(new CellModel(new CellFragment { Width = 1, HorizontalCellMerge = AvailableCellMerge.First }, new TextFragment { Text = "A" }));
        // Previous marks the cell as a horizontal merge Continue, while its text B is still kept
        // in the cell.
        first.AddCell(new CellModel(new CellFragment { Width = 3, HorizontalCellMerge = AvailableCellMerge.Previous }, new TextFragment { Text = "B" }, new ParagraphFragment { ParagraphAlignmet = AvailableParagraphAlignments.Right }));
        var second = new RowModel();
        second.AddCell(new CellModel(new CellFragment { CellVerticalAlignment = AvailableCellVerticalAlignment.Bottom }, new TextFragment { Text = "C" }));
        second.AddCell(new CellModel(new CellFragment(), new TextFragment { Text = "D" }));
        table.AddRow(first);
        table.AddRow(second);
        // Clear borders come out as Nil on the table borders.
        table.SetClearBoarders(true);
        builder.CreateTable(table);

        var body = Saved(builder);
        var heading = body.Elements<W.Paragraph>().First();
        Assert.Equal(("Заголовок", W.JustificationValues.Center, "240", "28"), (heading.InnerText, heading.ParagraphProperties.Justification.Val.Value, heading.ParagraphProperties.SpacingBetweenLines.After.Value, heading.Descendants<W.FontSize>().First().Val.Value));
        Assert.NotNull(heading.Descendants<W.Bold>().FirstOrDefault());
        Assert.Contains(body.Descendants<W.Break>(), b => b.Type?.Value == W.BreakValues.Page);
        Assert.Contains(body.Descendants<W.Caps>(), c => c.Ancestors<W.Paragraph>().First().InnerText == "Текст");
        Assert.Equal(("FF0000", "Текст"), (body.Descendants<W.Color>().Single().Val.Value, body.Descendants<W.Underline>().Single().Ancestors<W.Paragraph>().First().InnerText));
        var cells = body.Elements<W.Table>().Single().Descendants<W.TableCell>().ToList();
        Assert.Equal(new[] { "A", "B", "C", "D" }, cells.Select(c => c.InnerText));
        Assert.Equal(("1250", "3750"), (cells[0].TableCellProperties.TableCellWidth.Width.Value, cells[1].TableCellProperties.TableCellWidth.Width.Value));
        Assert.Equal(W.MergedCellValues.Continue, cells[1].TableCellProperties.HorizontalMerge.Val.Value);
        Assert.Equal(W.TableVerticalAlignmentValues.Bottom, cells[2].TableCellProperties.TableCellVerticalAlignment.Val.Value);
        Assert.Equal(W.BorderValues.Nil, body.Descendants<W.TableBorders>().Single().TopBorder.Val.Value);
    }

    [Fact]
    public void PagesTablesAndNotifications()
    {
        // A page break with nothing after it is removed.
        var builder = Written("Текст");
        builder.InsertBreak(AvailableBreakTypes.PageBreak);
        builder.RemoveEmptyPagesAfterPageBreaks();
        Assert.DoesNotContain(Saved(builder).Descendants<W.Break>(), b => b.Type?.Value == W.BreakValues.Page);
        // Here text follows the break, yet the break is still removed and "Итого" stays the last
        // non-empty paragraph.
        builder = Written("Текст");
        builder.InsertBreak(AvailableBreakTypes.PageBreak);
        builder.WriteTextInDocument(new TextFragment { Text = "Итого" }, new ParagraphFragment());
        builder.RemoveEmptyPagesAfterPageBreaks();
        Assert.Equal(("Итого", 0), (Texts(Saved(builder)).Last(t => t.Length > 0), Saved(builder).Descendants<W.Break>().Count()));

        builder = BuilderHelper.Create<DocxPdfBuilder>(Template());
        // Every cell paragraph but the last must carry KeepNext, which chains the table into one
        // block that Word keeps together.
        builder.MoveTableToNextPage();
        // Turning notifications off must add HideSpellingErrors and set the spelling proof state
        // to Dirty.
        builder.SetDocumentNotification(false);
        var output = new MemoryStream();
        builder.Save(output, AvailableSaveFormats.Docx);
        output.Position = 0;
        using var saved = WordprocessingDocument.Open(output, false);
        // Single requires each template cell to hold exactly one paragraph.
        var paragraphs = saved.MainDocumentPart.Document.Body.Descendants<W.TableCell>().Select(c => c.Elements<W.Paragraph>().Single()).ToList();
        Assert.All(paragraphs.Take(6), p => Assert.NotNull(p.ParagraphProperties?.KeepNext));
        Assert.Null(paragraphs[^1].ParagraphProperties?.KeepNext);
        var settings = saved.MainDocumentPart.DocumentSettingsPart.Settings;
        Assert.NotNull(settings.GetFirstChild<W.HideSpellingErrors>());
        Assert.Equal(W.ProofingStateValues.Dirty, settings.GetFirstChild<W.ProofState>().Spelling.Value);
    }

    [Fact]
    public void SavedAsDocxAndPdfToPathsStreamsAndThroughTheProcessors()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var builder = BuilderHelper.Create<DocxPdfBuilder>(Template());
        builder.InsertDataInDoc(new Model("Квартальный", 1m), "Model");
        builder.Save(Path.Combine(folder, "a.docx"), AvailableSaveFormats.Docx);
        // The docx saved with filled data is reopened from its path and converted to PDF; title,
        // header and row text must all survive.
        var again = BuilderHelper.Create<DocxPdfBuilder>(Path.Combine(folder, "a.docx"));
        var pdf = new MemoryStream();
        again.Save(pdf, AvailableSaveFormats.Pdf);
        var text = PdfText(pdf);
        Assert.Contains("Отчёт: Квартальный", text);
        Assert.Contains("Наименование", text);
        Assert.Contains("Ручки", text);
        again.Save(Path.Combine(folder, "a.pdf"), AvailableSaveFormats.Pdf);
        // A PDF file starts with the %PDF header, so reading it as text is enough for this check.
        Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(folder, "a.pdf")));

        // WordDocumentProcessor loads a docx stream and saves it back as docx, while
        // PdfDocumentProcessor loads the same docx and saves PDF.
        var word = new WordDocumentProcessor();
        word.LoadDocument(File.OpenRead(Path.Combine(folder, "a.docx")));
        var docx = new MemoryStream();
        word.Save(docx);
        docx.Position = 0;
        Assert.Equal("Отчёт: Квартальный", WordprocessingDocument.Open(docx, false).MainDocumentPart.Document.Body.Elements<W.Paragraph>().First().InnerText);
        var processor = new PdfDocumentProcessor();
        processor.LoadDocument(File.OpenRead(Path.Combine(folder, "a.docx")));
        var output = new MemoryStream();
        processor.Save(output);
        Assert.Contains("Бумага", PdfText(output));
        Directory.Delete(folder, true);
    }
}
