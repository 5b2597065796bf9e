// Stand-in for Aspose.Words: a document of nodes (sections, bodies, paragraphs, runs, tables, rows, cells)
// kept as a .docx package through DocumentFormat.OpenXml; each node wraps its OpenXml element, so what is
// changed is what is saved. Saving as PDF is in PdfLayout.cs.
using System.Collections;
using System.Drawing;
using System.Globalization;
using Aspose.Words.Tables;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    /// <summary>
    /// Only these two formats are supported, whereas Aspose.Words has many more, such as Doc, Rtf
    /// and Html.
    /// </summary>
    public enum SaveFormat { Docx, Pdf }

    public enum NodeType { Any, Body, Paragraph, Run, Table, Row, Cell }

    public enum BreakType { ParagraphBreak, PageBreak, LineBreak }

    public enum ParagraphAlignment { Left, Center, Right, Justify }

    public enum Underline { None, Single }

    public enum LineStyle { None, Single, Thick, Double, Hairline, Dot, Triple, Wave, DoubleWave, Outset, Inset }

    public static class ControlChar
    {
        public const string PageBreak = "\f";
        public const string LineBreak = "\v";
        public const string ParagraphBreak = "\r";
        public const string Cell = "\a";
    }

    public class Node
    {
        private readonly Document _document;

        internal Node(Document document, OpenXmlElement element)
        {
            _document = document;
            Element = element;
        }

        public Document Document => _document ?? this as Document;
        internal OpenXmlElement Element { get; }

        public CompositeNode ParentNode => Wrap(Document, Element.Parent) as CompositeNode;

        public Node NextSibling => Wrap(Document, Element.ElementsAfter().FirstOrDefault(IsNode));

        public void Remove() => Element.Remove();

        public Node Clone(bool isCloneChildren) => Wrap(Document, Element.CloneNode(isCloneChildren));

        public virtual string GetText() => string.Concat(Element.Elements().Where(IsNode).Select(e => Wrap(Document, e).GetText()));

        public override bool Equals(object obj) => obj is Node n && ReferenceEquals(n.Element, Element);
        public override int GetHashCode() => Element.GetHashCode();
        public static bool operator ==(Node a, Node b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(Node a, Node b) => !(a == b);

        internal static bool IsNode(OpenXmlElement e) => e is W.Body or W.Paragraph or W.Run or W.Table or W.TableRow or W.TableCell;

        internal static Type ElementType(NodeType type) => type switch
        {
            NodeType.Body => typeof(W.Body),
            NodeType.Paragraph => typeof(W.Paragraph),
            NodeType.Run => typeof(W.Run),
            NodeType.Table => typeof(W.Table),
            NodeType.Row => typeof(W.TableRow),
            NodeType.Cell => typeof(W.TableCell),
            _ => null,
        };

        internal static Node Wrap(Document document, OpenXmlElement e) => e switch
        {
            null => null,
            W.Body b => new Body(document, b),
            W.Paragraph p => new Paragraph(document, p),
            W.Run r => new Run(document, r),
            W.Table t => new Table(document, t),
            W.TableRow r => new Row(document, r),
            W.TableCell c => new Cell(document, c),
            _ => new CompositeNode(document, e),
        };
    }

    public class CompositeNode : Node
    {
        internal CompositeNode(Document document, OpenXmlElement element) : base(document, element)
        {
        }

        /// <summary>
        /// The matching nodes are gathered into a list at the time of the call, so later changes to
        /// the element are not seen, unlike the live NodeCollection that Aspose.Words returns.
        /// </summary>
        public NodeCollection GetChildNodes(NodeType type, bool isDeep)
        {
            var elements = isDeep ? Element.Descendants() : Element.Elements();
            var wanted = ElementType(type);
            return new NodeCollection(elements.Where(e => wanted == null ? IsNode(e) : wanted.IsInstanceOfType(e)).Select(e => Wrap(Document, e)).ToList());
        }

        /// <summary>
        /// Here a negative index gives null. Aspose.Words counts a negative index from the end, so
        /// -1 is the last matching child.
        /// </summary>
        public Node GetChild(NodeType type, int index, bool isDeep)
        {
            var nodes = GetChildNodes(type, isDeep);
            return index >= 0 && index < nodes.Count ? nodes[index] : null;
        }

        /// <summary>Removes the child nodes; the element's own properties stay.</summary>
        public void RemoveAllChildren()
        {
            foreach (var child in Element.Elements().Where(IsNode).ToList())
                child.Remove();
        }

        /// <summary>
        /// The OpenXml element is appended as it stands. A node that already has a parent makes
        /// OpenXmlElement.AppendChild throw, whereas Aspose.Words first removes the node from its
        /// old place.
        /// </summary>
        public Node AppendChild(Node newChild)
        {
            Element.AppendChild(newChild.Element);
            return newChild;
        }

        /// <summary>
        /// Here a null refChild throws, while Aspose.Words then inserts the node at the start. This
        /// stub also does not check that refChild belongs to this node, so the new node goes next
        /// to refChild wherever refChild lies.
        /// </summary>
        public Node InsertAfter(Node newChild, Node refChild)
        {
            refChild.Element.InsertAfterSelf(newChild.Element);
            return newChild;
        }
    }

    public class NodeCollection : IEnumerable<Node>
    {
        private readonly List<Node> _nodes;

        internal NodeCollection(List<Node> nodes)
        {
            _nodes = nodes;
        }

        public int Count => _nodes.Count;
        /// <summary>
        /// In this stub an index outside the list throws from List. The Aspose.Words NodeCollection
        /// instead gives null and counts negative indices from the end.
        /// </summary>
        public Node this[int index] => _nodes[index];
        public IEnumerator<Node> GetEnumerator() => _nodes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The nodes of one type among an element's children, as a list that follows the element.</summary>
    public class TypedCollection<T, TElement> : IEnumerable<T> where T : Node where TElement : OpenXmlElement
    {
        internal TypedCollection(Document document, OpenXmlElement parent, IEnumerable<OpenXmlElement> scope = null)
        {
            Document = document;
            Parent = parent;
            Scope = scope;
        }

        internal Document Document { get; }
        internal OpenXmlElement Parent { get; }
        internal IEnumerable<OpenXmlElement> Scope { get; }
        private List<TElement> Items => (Scope ?? Parent.Elements()).OfType<TElement>().ToList();

        public int Count => Items.Count;
        /// <summary>
        /// Here a negative index gives null instead of counting from the end as in Aspose.Words.
        /// </summary>
        public T this[int index] => Items is var items && index >= 0 && index < items.Count ? (T)Node.Wrap(Document, items[index]) : null;
        public IEnumerator<T> GetEnumerator() => Items.Select(e => (T)Node.Wrap(Document, e)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ParagraphCollection : TypedCollection<Paragraph, W.Paragraph>
    {
        internal ParagraphCollection(Document document, OpenXmlElement parent, IEnumerable<OpenXmlElement> scope = null) : base(document, parent, scope)
        {
        }
    }

    public class RunCollection : TypedCollection<Run, W.Run>
    {
        internal RunCollection(Document document, OpenXmlElement parent) : base(document, parent)
        {
        }
    }

    public class Body : CompositeNode
    {
        internal Body(Document document, W.Body body, IReadOnlyList<OpenXmlElement> range = null) : base(document, body)
        {
            Range = range;
        }

        /// <summary>The elements of its section, or the whole body.</summary>
        internal IReadOnlyList<OpenXmlElement> Range { get; }

        public ParagraphCollection Paragraphs => new(Document, Element, Range);

        public override string GetText() => string.Concat((Range ?? Element.Elements().ToList()).Where(IsNode).Select(e => Wrap(Document, e).GetText()));
    }

    /// <summary>
    /// This Section is not a node. It wraps the body together with the slice of body elements that
    /// forms the section, whereas an Aspose.Words Section is a composite node with its own Body.
    /// </summary>
    public class Section
    {
        internal Section(Body body)
        {
            Body = body;
        }

        public Body Body { get; }
    }

    /// <summary>The body's parts ended by a paragraph that holds section properties, and the last part.</summary>
    public class SectionCollection : IEnumerable<Section>
    {
        private readonly Document _document;

        internal SectionCollection(Document document)
        {
            _document = document;
        }

        /// <summary>
        /// Sections are worked out again from the body's paragraphs on every call. After a section
        /// is removed, an index or Section obtained earlier may point at other elements.
        /// </summary>
        private List<List<OpenXmlElement>> Parts()
        {
            var parts = new List<List<OpenXmlElement>> { new() };
            foreach (var e in _document.BodyElement.Elements().Where(e => e is not W.SectionProperties))
            {
                parts[^1].Add(e);
                if (e is W.Paragraph { ParagraphProperties.SectionProperties: not null })
                    parts.Add(new());
            }
            if (parts.Count > 1 && parts[^1].Count == 0)
                parts.RemoveAt(parts.Count - 1);
            return parts;
        }

        public int Count => Parts().Count;

        public Section this[int index] => new(new Body(_document, _document.BodyElement, Parts()[index]));

        public void RemoveAt(int index)
        {
            var parts = Parts();
            if (index == parts.Count - 1 && index > 0 && parts[index - 1][^1] is W.Paragraph end)
            {
                var ended = end.ParagraphProperties.SectionProperties;
                ended.Remove();
                _document.BodyElement.Elements<W.SectionProperties>().ToList().ForEach(s => s.Remove());
                _document.BodyElement.AppendChild(ended);
            }
            parts[index].ForEach(e => e.Remove());
        }

        public IEnumerator<Section> GetEnumerator() => Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Paragraph : CompositeNode
    {
        public Paragraph(Document document) : this(document, new W.Paragraph())
        {
        }

        internal Paragraph(Document document, W.Paragraph paragraph) : base(document, paragraph)
        {
        }

        internal W.Paragraph P => (W.Paragraph)Element;

        public RunCollection Runs => new(Document, Element);

        public ParagraphFormat ParagraphFormat => new(() => P.ParagraphProperties ??= new W.ParagraphProperties());

        public bool IsEndOfCell => Element.Parent is W.TableCell cell && cell.Elements<W.Paragraph>().LastOrDefault() == Element;

        public override string GetText() => base.GetText() + (IsEndOfCell ? ControlChar.Cell : ControlChar.ParagraphBreak);
    }

    public class Run : Node
    {
        public Run(Document document, string text) : this(document, new W.Run(new W.RunProperties(), new W.Text(text ?? "") { Space = SpaceProcessingModeValues.Preserve }))
        {
        }

        internal Run(Document document, W.Run run) : base(document, run)
        {
        }

        public string Text
        {
            get => string.Concat(Element.Elements().Select(e => e switch
            {
                W.Text t => t.Text,
                W.Break { Type.Value: var type } when type == W.BreakValues.Page => ControlChar.PageBreak,
                W.Break => ControlChar.LineBreak,
                W.TabChar => "\t",
                _ => "",
            }));
            set
            {
                foreach (var child in Element.Elements().Where(e => e is W.Text or W.Break or W.TabChar).ToList())
                    child.Remove();
                Element.AppendChild(new W.Text(value ?? "") { Space = SpaceProcessingModeValues.Preserve });
            }
        }

        public Font Font => new(() => ((W.Run)Element).RunProperties ??= new W.RunProperties());

        public override string GetText() => Text;
    }

    /// <summary>
    /// Only the run's own properties are read and written. A run with no size or font of its own
    /// gives 11 and Times New Roman whatever its styles say, while Aspose.Words reports the
    /// formatting that the run inherits from its styles and the document defaults.
    /// </summary>
    public class Font
    {
        private readonly Func<W.RunProperties> _properties;

        internal Font(Func<W.RunProperties> properties)
        {
            _properties = properties;
        }

        private W.RunProperties P => _properties();

        public string Name
        {
            get => P.RunFonts?.Ascii?.Value ?? "Times New Roman";
            set => P.RunFonts = new W.RunFonts { Ascii = value, HighAnsi = value, ComplexScript = value };
        }

        public double Size
        {
            get => P.FontSize?.Val is { } v ? double.Parse(v, CultureInfo.InvariantCulture) / 2 : 11;
            set => P.FontSize = new W.FontSize { Val = ((int)Math.Round(value * 2)).ToString(CultureInfo.InvariantCulture) };
        }

        public bool Bold
        {
            get => P.Bold != null && P.Bold.Val?.Value != false;
            set => P.Bold = value ? new W.Bold() : null;
        }

        public bool Italic
        {
            get => P.Italic != null && P.Italic.Val?.Value != false;
            set => P.Italic = value ? new W.Italic() : null;
        }

        public bool AllCaps
        {
            get => P.Caps != null && P.Caps.Val?.Value != false;
            set => P.Caps = value ? new W.Caps() : null;
        }

        public Underline Underline
        {
            get => P.Underline?.Val?.Value is { } u && u != W.UnderlineValues.None ? Underline.Single : Underline.None;
            set => P.Underline = value == Underline.Single ? new W.Underline { Val = W.UnderlineValues.Single } : null;
        }

        public Color Color
        {
            get => P.Color?.Val?.Value is { Length: 6 } hex ? Color.FromArgb(int.Parse("FF" + hex, NumberStyles.HexNumber)) : Color.Empty;
            set => P.Color = value.IsEmpty ? null : new W.Color { Val = $"{value.R:X2}{value.G:X2}{value.B:X2}" };
        }
    }

    public class ParagraphFormat
    {
        private readonly Func<W.ParagraphProperties> _properties;

        internal ParagraphFormat(Func<W.ParagraphProperties> properties)
        {
            _properties = properties;
        }

        private W.ParagraphProperties P => _properties();

        public double SpaceBefore
        {
            get => P.SpacingBetweenLines?.Before?.Value is { } v ? double.Parse(v, CultureInfo.InvariantCulture) / 20 : 0;
            set => (P.SpacingBetweenLines ??= new W.SpacingBetweenLines()).Before = ((int)Math.Round(value * 20)).ToString(CultureInfo.InvariantCulture);
        }

        public double SpaceAfter
        {
            get => P.SpacingBetweenLines?.After?.Value is { } v ? double.Parse(v, CultureInfo.InvariantCulture) / 20 : 0;
            set => (P.SpacingBetweenLines ??= new W.SpacingBetweenLines()).After = ((int)Math.Round(value * 20)).ToString(CultureInfo.InvariantCulture);
        }

        public ParagraphAlignment Alignment
        {
            get => P.Justification?.Val?.Value switch
            {
                var j when j == W.JustificationValues.Center => ParagraphAlignment.Center,
                var j when j == W.JustificationValues.Right => ParagraphAlignment.Right,
                var j when j == W.JustificationValues.Both => ParagraphAlignment.Justify,
                _ => ParagraphAlignment.Left,
            };
            set => P.Justification = new W.Justification
            {
                Val = value switch
                {
                    ParagraphAlignment.Center => W.JustificationValues.Center,
                    ParagraphAlignment.Right => W.JustificationValues.Right,
                    ParagraphAlignment.Justify => W.JustificationValues.Both,
                    _ => W.JustificationValues.Left,
                }
            };
        }

        public bool PageBreakBefore
        {
            get => P.PageBreakBefore != null && P.PageBreakBefore.Val?.Value != false;
            set => P.PageBreakBefore = value ? new W.PageBreakBefore() : null;
        }

        public bool KeepWithNext
        {
            get => P.KeepNext != null && P.KeepNext.Val?.Value != false;
            set => P.KeepNext = value ? new W.KeepNext() : null;
        }
    }

    /// <summary>Replaces text in the paragraphs of a document.</summary>
    public class Range
    {
        private readonly Document _document;

        internal Range(Document document)
        {
            _document = document;
        }

        /// <summary>
        /// Only paragraphs of the main body are searched here. The Aspose.Words document range also
        /// covers headers and footers.
        /// </summary>
        public int Replace(string pattern, string replacement)
        {
            var count = 0;
            foreach (var paragraph in _document.BodyElement.Descendants<W.Paragraph>().ToList())
                TextRewriter.Rewrite(_document, paragraph, text =>
                {
                    count += (text.Length - text.Replace(pattern, "").Length) / Math.Max(1, pattern.Length);
                    return text.Replace(pattern, replacement);
                }, pattern);
            return count;
        }
    }

    /// <summary>Rewrites a paragraph's text: inside each run where the marker lies whole, else in the first run for the whole text.</summary>
    internal static class TextRewriter
    {
        public static bool Rewrite(Document document, W.Paragraph paragraph, Func<string, string> rewrite, string marker)
        {
            var runs = paragraph.Elements<W.Run>().Select(r => new Run(document, r)).ToList();
            if (!string.Concat(runs.Select(r => r.Text)).Contains(marker))
                return false;
            foreach (var run in runs.Where(r => r.Text.Contains(marker)))
                run.Text = rewrite(run.Text);
            if (string.Concat(runs.Select(r => r.Text)).Contains(marker))
            {
                var text = string.Concat(runs.Select(r => r.Text));
                runs.Skip(1).ToList().ForEach(r => r.Remove());
                runs[0].Text = rewrite(text);
            }
            return true;
        }
    }

    public class BuiltInDocumentProperties
    {
        private readonly Document _document;

        internal BuiltInDocumentProperties(Document document)
        {
            _document = document;
        }

        public void Clear()
        {
            var p = _document.Package.PackageProperties;
            p.Creator = p.Title = p.Subject = p.Keywords = p.Description = p.LastModifiedBy = p.Category = null;
        }

        public DateTime CreatedTime
        {
            get => _document.Package.PackageProperties.Created ?? DateTime.MinValue;
            set => _document.Package.PackageProperties.Created = value;
        }
    }

    public class Document : CompositeNode
    {
        public Document() : this(NewPackage())
        {
        }

        /// <summary>
        /// The stream must hold a WordprocessingML package, whereas Aspose.Words also detects and
        /// loads formats such as DOC and RTF.
        /// </summary>
        public Document(Stream stream) : this(Copy(stream))
        {
        }

        public Document(string fileName) : this(new MemoryStream(File.ReadAllBytes(fileName)))
        {
        }

        private Document((MemoryStream Buffer, WordprocessingDocument Package) opened) : base(null, opened.Package.MainDocumentPart!.Document)
        {
            Package = opened.Package;
        }

        internal WordprocessingDocument Package { get; }
        internal W.Body BodyElement => Package.MainDocumentPart!.Document.Body;

        public SectionCollection Sections => new(this);
        public Range Range => new(this);
        public BuiltInDocumentProperties BuiltInDocumentProperties => new(this);

        public bool ShowSpellingErrors
        {
            get => Settings.GetFirstChild<W.HideSpellingErrors>() == null;
            set => SetFlag<W.HideSpellingErrors>(!value);
        }

        public bool ShowGrammaticalErrors
        {
            get => Settings.GetFirstChild<W.HideGrammaticalErrors>() == null;
            set => SetFlag<W.HideGrammaticalErrors>(!value);
        }

        public bool SpellingChecked
        {
            get => Settings.GetFirstChild<W.ProofState>()?.Spelling?.Value == W.ProofingStateValues.Clean;
            set => ProofState.Spelling = value ? W.ProofingStateValues.Clean : W.ProofingStateValues.Dirty;
        }

        public bool GrammarChecked
        {
            get => Settings.GetFirstChild<W.ProofState>()?.Grammar?.Value == W.ProofingStateValues.Clean;
            set => ProofState.Grammar = value ? W.ProofingStateValues.Clean : W.ProofingStateValues.Dirty;
        }

        private W.Settings Settings
        {
            get
            {
                var part = Package.MainDocumentPart!.DocumentSettingsPart ?? Package.MainDocumentPart.AddNewPart<DocumentSettingsPart>();
                return part.Settings ??= new W.Settings();
            }
        }

        private W.ProofState ProofState => Settings.GetFirstChild<W.ProofState>() ?? Settings.AppendChild(new W.ProofState());

        private void SetFlag<T>(bool on) where T : OpenXmlElement, new()
        {
            var flag = Settings.GetFirstChild<T>();
            if (on && flag == null)
                Settings.PrependChild(new T());
            else if (!on)
                flag?.Remove();
        }

        public void Save(string fileName, SaveFormat saveFormat)
        {
            using var file = File.Create(fileName);
            Save(file, saveFormat);
        }

        public void Save(Stream stream, SaveFormat saveFormat)
        {
            if (saveFormat == SaveFormat.Pdf)
            {
                PdfLayout.Write(this, stream);
                return;
            }
            var copy = new MemoryStream();
            Package.Clone(copy).Dispose();
            copy.Position = 0;
            copy.CopyTo(stream);
        }

        public override string GetText() => Wrap(this, BodyElement).GetText();

        private static (MemoryStream, WordprocessingDocument) Copy(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            buffer.Position = 0;
            return (buffer, WordprocessingDocument.Open(buffer, true));
        }

        private static (MemoryStream, WordprocessingDocument) NewPackage()
        {
            var buffer = new MemoryStream();
            var package = WordprocessingDocument.Create(buffer, WordprocessingDocumentType.Document);
            package.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.Paragraph(),
                new W.SectionProperties(new W.PageSize { Width = 11906, Height = 16838 },
                    new W.PageMargin { Top = 1134, Right = 850, Bottom = 1134, Left = 1701, Header = 708, Footer = 708, Gutter = 0 })));
            return (buffer, package);
        }
    }
}
