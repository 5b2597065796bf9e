// Stand-in for Aspose.Words.DocumentBuilder: writes text, breaks and tables at the end of the document with
// the current font, paragraph format and cell format.
using Aspose.Words.Tables;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public class DocumentBuilder
    {
        private readonly Document _document;
        private readonly W.RunProperties _font = new();
        private W.Paragraph _paragraph;
        private W.Paragraph _afterTable;
        private W.Table _table;
        private W.TableRow _row;
        private W.TableCell _cell;

        public DocumentBuilder(Document document)
        {
            _document = document;
            var body = document.BodyElement;
            // The builder starts in the last body paragraph, so text goes to the end of the
            // document, unlike Aspose.Words, whose builder starts at the beginning.
            _paragraph = body.Elements<W.Paragraph>().LastOrDefault(p => p.ParagraphProperties?.SectionProperties == null && p.NextSibling() is null or W.SectionProperties);
            if (_paragraph == null)
            {
                _paragraph = new W.Paragraph();
                if (body.GetFirstChild<W.SectionProperties>() is { } section && section.Parent == body && body.LastChild == section)
                    section.InsertBeforeSelf(_paragraph);
                else
                    body.AppendChild(_paragraph);
            }
        }

        public Font Font => new(() => _font);

        public ParagraphFormat ParagraphFormat => new(() => _paragraph.ParagraphProperties ??= new W.ParagraphProperties());

        public CellFormat CellFormat => new(() => (_cell ?? throw new InvalidOperationException("No cell is being written.")).TableCellProperties ??= new W.TableCellProperties());

        public void Write(string text)
            => _paragraph.AppendChild(new W.Run((W.RunProperties)_font.CloneNode(true), new W.Text(text ?? "") { Space = SpaceProcessingModeValues.Preserve }));

        public void Writeln(string text)
        {
            Write(text);
            NewParagraph();
        }

        public void InsertBreak(BreakType breakType)
        {
            switch (breakType)
            {
                case BreakType.ParagraphBreak:
                    NewParagraph();
                    break;
                case BreakType.LineBreak:
                    _paragraph.AppendChild(new W.Run(new W.Break()));
                    break;
                // Every break type other than paragraph and line breaks, section breaks included,
                // becomes a page break here, while Aspose.Words starts a new section for a section
                // break.
                default:
                    _paragraph.AppendChild(new W.Run(new W.Break { Type = W.BreakValues.Page }));
                    break;
            }
        }

        private void NewParagraph()
        {
            var next = new W.Paragraph();
            if (_paragraph.ParagraphProperties is { } format)
                next.ParagraphProperties = (W.ParagraphProperties)format.CloneNode(true);
            _paragraph.InsertAfterSelf(next);
            _paragraph = next;
        }

        /// <summary>Starts a table (single borders) before the current paragraph.</summary>
        public Table StartTable()
        {
            _table = new W.Table(new W.TableProperties(
                new W.TableWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" },
                new W.TableBorders(new W.TopBorder { Val = W.BorderValues.Single, Size = 4 }, new W.LeftBorder { Val = W.BorderValues.Single, Size = 4 },
                    new W.BottomBorder { Val = W.BorderValues.Single, Size = 4 }, new W.RightBorder { Val = W.BorderValues.Single, Size = 4 },
                    new W.InsideHorizontalBorder { Val = W.BorderValues.Single, Size = 4 }, new W.InsideVerticalBorder { Val = W.BorderValues.Single, Size = 4 })),
                new W.TableGrid());
            _afterTable = _paragraph;
            _paragraph.InsertBeforeSelf(_table);
            return new Table(_document, _table);
        }

        /// <summary>A new cell in the current row, formatted as the cell before it.</summary>
        public Cell InsertCell()
        {
            if (_row == null)
                _row = _table.AppendChild(new W.TableRow());
            var format = (_cell?.TableCellProperties?.CloneNode(true) as W.TableCellProperties) ?? new W.TableCellProperties();
            _paragraph = new W.Paragraph();
            _cell = _row.AppendChild(new W.TableCell(format, _paragraph));
            return new Cell(_document, _cell);
        }

        public Row EndRow()
        {
            var row = _row;
            _row = null;
            return new Row(_document, row);
        }

        /// <summary>Ends the table: its grid gets a column for each cell of its widest row.</summary>
        public Table EndTable()
        {
            var columns = _table.Elements<W.TableRow>().Select(r => r.Elements<W.TableCell>().Count()).DefaultIfEmpty(1).Max();
            _table.GetFirstChild<W.TableGrid>().Append(Enumerable.Range(0, columns).Select(_ => new W.GridColumn { Width = (9000 / columns).ToString() }));
            var table = new Table(_document, _table);
            _paragraph = _afterTable;
            _table = null;
            _cell = null;
            return table;
        }
    }
}
