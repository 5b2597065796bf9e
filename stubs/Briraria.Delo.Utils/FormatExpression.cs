// Stand-in for Briraria.Delo.Utils: FormatExpression and DataScope, a small interpreter of the template
// forms the module writes and reads: text, {'literal'}, {$var} (a text value is itself a template),
// {Prop.Path}, {.}, {expr=>template} (a list repeats the template), registered functions, {:format},
// {?value:then:else}, {$var={'...'}}, label$(...) and br(...); data values are html-encoded when $encode
// is "html".
using System.Collections;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using Briraria.Delo.Common;

namespace Briraria.Delo.Utils
{
    public interface IDataSource
    {
        bool TryGetValue(string name, out object value);
    }

    public class DataScope : IDataSource
    {
        private readonly Dictionary<string, object> _values = new();
        private readonly Dictionary<string, Func<object, string>> _funcs = new();
        private readonly IDataSource[] _sources;

        public DataScope(IDataSource[] sources)
        {
            _sources = sources ?? Array.Empty<IDataSource>();
        }

        public DataScope() : this(Array.Empty<IDataSource>())
        {
        }

        public DataScope PutValue(string name, object value)
        {
            _values[name] = value;
            return this;
        }

        public bool TryGetValue(string name, out object value) => TryGetValue(int.MaxValue, name, out value);

        /// <summary>Looks the name up in this scope and, while depth allows, in its data sources.</summary>
        public bool TryGetValue(int depth, string name, out object value)
        {
            if (_values.TryGetValue(name, out value))
                return true;
            if (depth > 1)
                foreach (var source in _sources)
                    if (source is DataScope scope ? scope.TryGetValue(depth - 1, name, out value) : source.TryGetValue(name, out value))
                        return true;
            value = null;
            return false;
        }

        /// <summary>A function of the current data, called in a template by its name.</summary>
        public void RegisterFunc<T>(string name, Func<T, string> func) => RegisterFunc(name, (Delegate)func);

        /// <summary>A function of one argument, the current data (given as text where it takes text).</summary>
        public void RegisterFunc(string name, Delegate func)
        {
            var type = func.Method.GetParameters().Single().ParameterType;
            _funcs[name.Replace("()", "")] = data => (string)func.DynamicInvoke(type.IsInstanceOfType(data) ? data
                : type == typeof(string) ? Convert.ToString(data, CultureInfo.InvariantCulture) : null);
        }

        internal bool TryGetFunc(string name, out Func<object, string> func) => _funcs.TryGetValue(name, out func);
    }

    public class FormatExpression
    {
        private readonly string _expression;

        public FormatExpression(string expression)
        {
            _expression = expression;
        }

        public static DataScope GlobalScope { get; } = new();

        public DataScope LocalScope { get; } = new();

        public FormatExpression PutValue(string name, object value)
        {
            LocalScope.PutValue(name, value);
            return this;
        }

        public string Eval(object data, DataScope scope)
            => new Evaluator(new[] { new DataScope(), scope ?? new DataScope(), LocalScope, GlobalScope }).Template(_expression, data, 0);

        private sealed class Evaluator(DataScope[] chain)
        {
            private const string LastItem = "$last";

            private bool Encode => Lookup("$encode", out var e) && (e as string) == "html";

            private bool Lookup(string name, out object value)
            {
                foreach (var scope in chain)
                    if (scope.TryGetValue(name, out value))
                        return true;
                value = null;
                return false;
            }

            private bool Func(string name, out Func<object, string> func)
            {
                foreach (var scope in chain)
                    if (scope.TryGetFunc(name, out func))
                        return true;
                func = null;
                return false;
            }

            public string Template(string text, object data, int depth)
            {
                if (depth > 64)
                    throw AppTrace.Err("Слишком глубокая вложенность шаблона: {0}", text);
                var result = new StringBuilder();
                string pendingLabel = null;
                for (var i = 0; i < text.Length;)
                {
                    if (text[i] != '{')
                    {
                        var next = text.IndexOf('{', i);
                        result.Append(text, i, (next < 0 ? text.Length : next) - i);
                        i = next < 0 ? text.Length : next;
                        continue;
                    }
                    var end = Close(text, i);
                    var inner = text.Substring(i + 1, end - i - 1);
                    i = end + 1;
                    if (inner.StartsWith("label$("))
                    {
                        pendingLabel = Args(inner.Substring(6), data, depth).FirstOrDefault();
                        continue;
                    }
                    var output = Block(inner, data, depth);
                    if (pendingLabel != null && !string.IsNullOrEmpty(output))
                        result.Append(pendingLabel);
                    if (!string.IsNullOrEmpty(output))
                        pendingLabel = null;
                    result.Append(output);
                }
                return result.ToString();
            }

            /// <summary>The index of the brace closing the one at start; a {'literal'} is skipped whole.</summary>
            private static int Close(string text, int start)
            {
                var level = 0;
                for (var i = start; i < text.Length; i++)
                {
                    if (text[i] == '{' && i + 1 < text.Length && text[i + 1] == '\'')
                    {
                        var quoteEnd = text.IndexOf("'}", i + 2, StringComparison.Ordinal);
                        if (quoteEnd < 0)
                            break;
                        if (level == 0)
                            return quoteEnd + 1;
                        i = quoteEnd + 1;
                        continue;
                    }
                    if (text[i] == '{')
                        level++;
                    else if (text[i] == '}' && --level == 0)
                        return i;
                }
                throw AppTrace.Err("Незакрытая скобка в шаблоне: {0}", text);
            }

            /// <summary>The index of the first occurrence of token outside braces, parentheses and quotes.</summary>
            private static int TopLevel(string text, string token)
            {
                var level = 0;
                for (var i = 0; i < text.Length; i++)
                {
                    if (text[i] == '{' && i + 1 < text.Length && text[i + 1] == '\'' && text.IndexOf("'}", i + 2, StringComparison.Ordinal) is var q and >= 0)
                    {
                        i = q + 1;
                        continue;
                    }
                    if (text[i] is '{' or '(' or '[')
                        level++;
                    else if (text[i] is '}' or ')' or ']')
                        level--;
                    else if (level == 0 && string.CompareOrdinal(text, i, token, 0, token.Length) == 0)
                        return i;
                }
                return -1;
            }

            private string Block(string inner, object data, int depth)
            {
                if (inner.Length >= 2 && inner[0] == '\'' && inner[^1] == '\'')
                    return inner[1..^1];
                if (inner.StartsWith('?'))
                {
                    var parts = SplitTop(inner.Substring(1), ':', 3);
                    var chosen = Convert.ToString(data, CultureInfo.InvariantCulture) == parts[0] ? parts.ElementAtOrDefault(1) : parts.ElementAtOrDefault(2);
                    return Template(chosen ?? "", data, depth + 1);
                }
                if (inner.StartsWith(':'))
                {
                    var format = Template(inner.Substring(1), data, depth + 1);
                    return Output(data is IFormattable f ? f.ToString(format, CultureInfo.InvariantCulture) : data, true);
                }
                var assign = TopLevel(inner, "=");
                var map = TopLevel(inner, "=>");
                if (inner.StartsWith('$') && assign > 0 && assign != map)
                {
                    chain[0].PutValue(inner[..assign], Template(inner[(assign + 1)..], data, depth + 1));
                    return "";
                }
                if (map >= 0)
                {
                    var (value, _) = Expr(inner[..map].Trim(), data, depth);
                    var template = inner[(map + 2)..];
                    if (value is IEnumerable list and not string and not IDictionary)
                    {
                        var items = list.Cast<object>().ToList();
                        var result = new StringBuilder();
                        for (var k = 0; k < items.Count; k++)
                        {
                            chain[0].PutValue(LastItem, k == items.Count - 1);
                            result.Append(Template(template, items[k], depth + 1));
                        }
                        chain[0].PutValue(LastItem, true);
                        return result.ToString();
                    }
                    return value == null ? "" : Template(template, value, depth + 1);
                }
                var (v, isTemplate) = Expr(inner.Trim(), data, depth);
                return isTemplate ? Template((string)v, data, depth + 1) : Output(v, !(v is string && inner.Contains('(')));
            }

            private string Output(object value, bool fromData)
            {
                var text = value is DateTime d ? d.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) : Convert.ToString(EntityStore.Plain(value), CultureInfo.InvariantCulture) ?? "";
                return fromData && Encode ? WebUtility.HtmlEncode(text) : text;
            }

            private static List<string> SplitTop(string text, char separator, int max)
            {
                var parts = new List<string>();
                while (parts.Count < max - 1 && TopLevel(text, separator.ToString()) is var at and >= 0)
                {
                    parts.Add(text[..at]);
                    text = text[(at + 1)..];
                }
                parts.Add(text);
                return parts;
            }

            private IEnumerable<string> Args(string call, object data, int depth)
            {
                var open = call.IndexOf('(');
                var body = call.Substring(open + 1, call.LastIndexOf(')') - open - 1);
                return body.Length == 0 ? Array.Empty<string>() : SplitTop(body, ',', int.MaxValue).Select(a => Template(a.Trim(), data, depth + 1));
            }

            /// <summary>The value an expression names, and whether it is a variable's template text.</summary>
            private (object, bool) Expr(string expr, object data, int depth)
            {
                if (expr is "" or ".")
                    return (data, false);
                if (expr.StartsWith('$'))
                {
                    Lookup(expr, out var v);
                    return (v, v is string);
                }
                var value = data;
                var first = true;
                foreach (var segment in Segments(expr))
                {
                    if (segment.StartsWith('['))
                        value = Field(value, JsonSerializer.Deserialize<string>(segment[1..^1]), out _);
                    else if (segment.EndsWith(')'))
                        value = Call(segment, value, depth);
                    else
                    {
                        var field = Field(value, segment, out var found);
                        if (!found && first && Lookup(segment, out var variable))
                            field = variable;
                        else if (!found && Func(segment, out var func))
                            field = func(value);
                        value = field;
                    }
                    first = false;
                }
                return (value, false);
            }

            private object Call(string segment, object value, int depth)
            {
                var name = segment[..segment.IndexOf('(')];
                var args = Args(segment, value, depth).ToList();
                switch (name)
                {
                    case "br":
                        return Lookup(LastItem, out var last) && last is false ? args.FirstOrDefault() ?? "<br/>" : "";
                    case "First":
                        return value is IEnumerable list and not string ? list.Cast<object>().FirstOrDefault() : value;
                }
                if (Func(name, out var func))
                    return func(value);
                throw AppTrace.Err("Неизвестная функция шаблона {0}", name);
            }

            private static IEnumerable<string> Segments(string expr)
            {
                var start = 0;
                var level = 0;
                for (var i = 0; i < expr.Length; i++)
                {
                    if (expr[i] is '(' or '[')
                        level++;
                    else if (expr[i] is ')' or ']')
                        level--;
                    else if (level == 0 && expr[i] == '.' && i + 1 < expr.Length)
                    {
                        if (i > start)
                            yield return expr[start..i];
                        start = i + 1;
                    }
                }
                if (start < expr.Length)
                    yield return expr[start..];
            }

            private static object Field(object source, string name, out bool found)
            {
                found = true;
                switch (source)
                {
                    case null:
                        found = false;
                        return null;
                    case EntityBase e when e.HasField(name):
                        return e.GetValue(name);
                    case IDictionary<string, object> d when d.ContainsKey(name):
                        return EntityStore.Plain(d[name]);
                }
                var property = source.GetType().GetProperty(name);
                found = property != null && property.GetIndexParameters().Length == 0;
                return found ? property.GetValue(source) : null;
            }
        }
    }

    public static class JsonConverter
    {
        public static string Serialize(object value) => JsonSerializer.Serialize(value);
    }

    public static class StringExtensions
    {
        public static bool HasValue(this string value) => !string.IsNullOrEmpty(value);
    }
}
