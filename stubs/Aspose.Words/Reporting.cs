// Stand-in for Aspose.Words.Reporting: fills <<[name.Member]>> tags of a document from its data sources by
// reflection (KnownTypes give static members); a tag it can't read makes the build fail.
using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words.Reporting
{
    [Flags]
    public enum ReportBuildOptions
    {
        None = 0,
        AllowMissingMembers = 1,
        RemoveEmptyParagraphs = 2,
        InlineErrorMessages = 4,
        /// <summary>
        /// This flag and the two below are never read by this stub, whereas Aspose acts on them.
        /// </summary>
        UseLegacyHeaderFooterVisiting = 8,
        RespectJpegExifOrientation = 16,
        UpdateFieldsSyntaxAware = 32,
    }

    public class ReportingEngine
    {
        private static readonly Regex _tag = new(@"<<(.*?)>>", RegexOptions.Singleline);
        private static readonly Regex _expression = new(@"^\[\s*([A-Za-z_]\w*(\.[A-Za-z_]\w*)*)\s*\]$");

        public ReportBuildOptions Options { get; set; }

        public HashSet<Type> KnownTypes { get; } = new();

        public bool BuildReport(Document document, object dataSource) => Build(document, new[] { (dataSource, (string)null) });

        public bool BuildReport(Document document, object dataSource, string dataSourceName) => Build(document, new[] { (dataSource, dataSourceName) });

        public bool BuildReport(Document document, object[] dataSources, string[] dataSourceNames)
            => Build(document, dataSources.Select((d, i) => (d, dataSourceNames?.ElementAtOrDefault(i))).ToArray());

        private bool Build(Document document, (object Data, string Name)[] sources)
        {
            var ok = true;
            // Only paragraphs of the document body are filled here, so tags in headers and footers
            // stay as written, whereas Aspose's engine processes those parts too.
            foreach (var paragraph in document.BodyElement.Descendants<W.Paragraph>().ToList())
            {
                var hadTags = TextRewriter.Rewrite(document, paragraph, text =>
                {
                    var filled = _tag.Replace(text, m => Fill(m.Groups[1].Value, sources, ref ok));
                    if (filled.Contains("<<"))
                    {
                        ok = false;
                        return Options.HasFlag(ReportBuildOptions.InlineErrorMessages) ? filled.Replace("<<", "Error! Tag is not closed: ") : filled;
                    }
                    return filled;
                }, "<<");
                if (hadTags && Options.HasFlag(ReportBuildOptions.RemoveEmptyParagraphs) && string.IsNullOrWhiteSpace(string.Concat(paragraph.Descendants<W.Text>().Select(t => t.Text))))
                    paragraph.Remove();
            }
            return ok;
        }

        private string Fill(string tag, (object Data, string Name)[] sources, ref bool ok)
        {
            var match = _expression.Match(tag.Trim());
            if (match.Success && TryEvaluate(match.Groups[1].Value.Split('.'), sources, out var value))
                return Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture) ?? "";
            if (match.Success && Options.HasFlag(ReportBuildOptions.AllowMissingMembers))
                return "";
            // Without InlineErrorMessages, a tag that can't be read becomes empty text and makes
            // BuildReport return false, unlike Aspose, which throws an exception on a template
            // error unless that option is set.
            ok = false;
            return Options.HasFlag(ReportBuildOptions.InlineErrorMessages) ? $"Error! Can not read tag {tag}" : "";
        }

        private bool TryEvaluate(string[] path, (object Data, string Name)[] sources, out object value)
        {
            value = null;
            var named = sources.FirstOrDefault(s => s.Name == path[0]);
            if (named.Name != null)
                return Walk(named.Data, path.Skip(1), out value);
            foreach (var (data, name) in sources.Where(s => s.Name == null))
                if (Walk(data, path, out value))
                    return true;
            var type = KnownTypes.FirstOrDefault(t => t.Name == path[0]);
            if (type == null || path.Length < 2)
                return false;
            var member = (MemberInfo)type.GetProperty(path[1], BindingFlags.Public | BindingFlags.Static) ?? type.GetField(path[1], BindingFlags.Public | BindingFlags.Static);
            if (member == null)
                return false;
            return Walk(member is PropertyInfo p ? p.GetValue(null) : ((FieldInfo)member).GetValue(null), path.Skip(2), out value);
        }

        private static bool Walk(object current, IEnumerable<string> members, out object value)
        {
            foreach (var name in members)
            {
                if (current is IDictionary dictionary && dictionary.Contains(name))
                    current = dictionary[name];
                else if (current?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance) is { } property)
                    current = property.GetValue(current);
                else if (current?.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance) is { } field)
                    current = field.GetValue(current);
                else
                {
                    value = null;
                    return false;
                }
            }
            value = current;
            return true;
        }
    }
}
