// Saving an Aspose.Words stand-in document as PDF with PDFsharp: paragraphs and tables laid out plainly on
// A4 pages (wrapped text, alignment, spacing, page breaks, cell borders), in Debian's DejaVu Sans font.
using System.Globalization;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    internal class DejaVuFonts : IFontResolver
    {
        private const string Folder = "/usr/share/fonts/truetype/dejavu";

        /// <summary>
        /// The family name is ignored and italic is only simulated, so every font comes out as
        /// DejaVu Sans, unlike Aspose.Words, which renders the document's own fonts.
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            => new(bold ? "DejaVuSans-Bold" : "DejaVuSans", false, italic);

        public byte[] GetFont(string faceName) => File.ReadAllBytes(Path.Combine(Folder, faceName + ".ttf"));
    }

    internal class PdfLayout
    {
        private const double Margin = 56;
        private static readonly object _fonts = new();
        private readonly PdfDocument _pdf = new();
        private XGraphics _graphics;
        private double _y;

        private PdfLayout()
        {
            lock (_fonts)
                GlobalFontSettings.FontResolver ??= new DejaVuFonts();
            NewPage();
        }

        private double Width => _pdf.Pages[^1].Width.Point - 2 * Margin;
        private double Bottom => _pdf.Pages[^1].Height.Point - Margin;

        public static void Write(Document document, Stream output)
        {
            var layout = new PdfLayout();
            // Only body paragraphs and tables are drawn, and any other body element is skipped.
            foreach (var element in document.BodyElement.Elements())
            {
                if (element is W.Paragraph p)
                    layout.Paragraph(p, Margin, layout.Width, draw: true);
                else if (element is W.Table t)
                    layout.Table(t, new Tables.Table(document, t).HasBorders);
            }
            layout._graphics.Dispose();
            layout._pdf.Save(output, false);
        }

        private void NewPage()
        {
            _graphics?.Dispose();
            _graphics = XGraphics.FromPdfPage(_pdf.AddPage());
            _y = Margin;
        }

        private record Word(string Text, XFont Font, XBrush Brush, bool PageBreak);

        private static IEnumerable<Word> Words(W.Paragraph paragraph)
        {
            foreach (var run in paragraph.Elements<W.Run>())
            {
                var font = new Font(() => run.RunProperties ??= new W.RunProperties());
                var style = (font.Bold ? XFontStyleEx.Bold : 0) | (font.Italic ? XFontStyleEx.Italic : 0);
                var xfont = new XFont("DejaVu Sans", font.Size, style);
                var brush = font.Color.IsEmpty ? XBrushes.Black : new XSolidBrush(XColor.FromArgb(font.Color.R, font.Color.G, font.Color.B));
                var parts = new Run(null, run).Text.Split('\f');
                for (var i = 0; i < parts.Length; i++)
                {
                    if (i > 0)
                        yield return new Word("", xfont, brush, true);
                    var text = font.AllCaps ? parts[i].ToUpper(CultureInfo.CurrentCulture) : parts[i];
                    foreach (var word in System.Text.RegularExpressions.Regex.Split(text, @"(?<=\s)"))
                        if (word.Length > 0)
                            yield return new Word(word, xfont, brush, false);
                }
            }
        }

        /// <summary>Lays the paragraph out in the width from x; draws it, or only measures it. Returns its height.</summary>
        private double Paragraph(W.Paragraph paragraph, double x, double width, bool draw)
        {
            var format = new ParagraphFormat(() => paragraph.ParagraphProperties ??= new W.ParagraphProperties());
            var start = _y;
            if (draw && format.PageBreakBefore && _y > Margin)
                NewPage();
            _y += format.SpaceBefore;
            var line = new List<(Word Word, double Width)>();
            var lineWidth = 0.0;
            void Flush()
            {
                var height = line.Count == 0 ? 11 * 1.2 : line.Max(w => w.Word.Font.Size) * 1.2;
                if (draw && _y + height > Bottom)
                    NewPage();
                if (draw)
                {
                    var left = format.Alignment switch
                    {
                        ParagraphAlignment.Center => x + (width - lineWidth) / 2,
                        ParagraphAlignment.Right => x + width - lineWidth,
                        _ => x,
                    };
                    foreach (var (w, wordWidth) in line)
                    {
                        _graphics.DrawString(w.Text, w.Font, w.Brush, new XPoint(left, _y + w.Font.Size), XStringFormats.Default);
                        left += wordWidth;
                    }
                }
                _y += height;
                line.Clear();
                lineWidth = 0;
            }
            foreach (var word in Words(paragraph))
            {
                if (word.PageBreak)
                {
                    Flush();
                    if (draw)
                        NewPage();
                    continue;
                }
                var measured = _graphics.MeasureString(word.Text, word.Font).Width;
                if (line.Count > 0 && lineWidth + measured > width)
                    Flush();
                line.Add((word, measured));
                lineWidth += measured;
            }
            Flush();
            _y += format.SpaceAfter;
            return _y - start;
        }

        private void Table(W.Table table, bool tableBorders)
        {
            var rows = table.Elements<W.TableRow>().ToList();
            var columns = rows.Select(r => r.Elements<W.TableCell>().Count()).DefaultIfEmpty(1).Max();
            foreach (var row in rows)
            {
                var cells = row.Elements<W.TableCell>().ToList();
                var percents = cells.Select(c => new Tables.CellFormat(() => c.TableCellProperties ??= new W.TableCellProperties()).PreferredWidth.Percent).ToList();
                // Cell widths come only from percentage preferred widths, or else each cell takes
                // an equal share of the page width, whereas Aspose.Words also honours fixed
                // widths.
                var widths = percents.All(p => p != null) && percents.Sum(p => p.Value) > 0
                    ? percents.Select(p => Width * p.Value / percents.Sum(q => q.Value)).ToList()
                    : cells.Select(_ => Width / columns).ToList();
                var top = _y;
                var height = cells.Select((c, i) => CellHeight(c, widths[i])).DefaultIfEmpty(0).Max();
                if (top + height > Bottom && top > Margin)
                {
                    NewPage();
                    top = _y;
                }
                var x = Margin;
                for (var i = 0; i < cells.Count; i++)
                {
                    var format = new Tables.CellFormat(() => cells[i].TableCellProperties ??= new W.TableCellProperties());
                    // A cell that continues a merge draws no text but still gets its own border
                    // rectangle, where Aspose.Words draws a merged cell as one.
                    if (format.VerticalMerge != Tables.CellMerge.Previous && format.HorizontalMerge != Tables.CellMerge.Previous)
                    {
                        _y = top + format.TopPadding;
                        foreach (var p in cells[i].Elements<W.Paragraph>())
                            Paragraph(p, x + format.LeftPadding + 2, widths[i] - format.LeftPadding - 4, draw: true);
                    }
                    var lineStyle = format.Borders.LineStyle;
                    if (lineStyle != LineStyle.None || (tableBorders && cells[i].TableCellProperties?.TableCellBorders == null))
                        _graphics.DrawRectangle(XPens.Black, x, top, widths[i], height);
                    x += widths[i];
                }
                _y = top + height;
            }
        }

        private double CellHeight(W.TableCell cell, double width)
        {
            var format = new Tables.CellFormat(() => cell.TableCellProperties ??= new W.TableCellProperties());
            var saved = _y;
            _y = 0;
            var height = cell.Elements<W.Paragraph>().Sum(p => Paragraph(p, 0, width - format.LeftPadding - 4, draw: false)) + format.TopPadding + 4;
            _y = saved;
            return height;
        }
    }
}
