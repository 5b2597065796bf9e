// Stand-in for the Delo server's search (Briraria.Delo.Common): criteria (field = value, '|' alternatives,
// '%' patterns, paths into lists), order ("FIELD ASC|FIELD DESC") and pages over the entity store;
// loads give each work context its own copies; a search stops when the work context's request is aborted.
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Briraria.Delo.Abstractions.DI;

namespace Briraria.Delo.Common
{
    public enum LoadMode
    {
        Current,
        ManagedObject,
    }

    public enum LoadOptions
    {
        Default,
        Reload,
    }

    /// <summary>What a search selects: the result table, criteria, order, page; extra arguments by name.</summary>
    public class SearchArguments : Dictionary<string, object>
    {
        public string Result { get; set; }
        public Dictionary<string, string> Criteria { get; set; } = new();
        public string OrderBy { get; set; }
        public int StartRowIndex { get; set; }
        public int RecordsPerPage { get; set; }
        public int TotalRecords { get; set; }
        public int InaccessibleCount { get; set; }
        public LoadMode LoadMode { get; set; }
        public LoadOptions LoadOptions { get; set; }
        public Dictionary<string, (string Path, SearchArguments Args)> Joins { get; } = new();

        /// <summary>Joins the rows of a path under an alias; order and values may then name "alias.FIELD".</summary>
        public SearchArguments Compose(string alias, string join, string path)
        {
            var args = new SearchArguments();
            Joins[alias] = (path, args);
            return args;
        }
    }

    public class Query<T> where T : EntityBase
    {
        public Query(LoadMode loadMode = LoadMode.Current)
        {
            SA = new SearchArguments { Result = EntityStore.TableOf(typeof(T)), LoadMode = loadMode };
        }

        public SearchArguments SA { get; }

        public void SetCriterion<TV>(Expression<Func<T, TV>> property, object value)
        {
            var name = ((MemberExpression)(property.Body is UnaryExpression u ? u.Operand : property.Body)).Member.Name;
            SA.Criteria[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public List<T> Search() => EntityHelper.Search<T>(this);
    }

    public delegate void TakeResultAction(DbDataReader reader, string[] names);

    /// <summary>Takes the keys a search selects, in order, as a data reader.</summary>
    public class TakeResult(TakeResultAction take)
    {
        public void Take(DbDataReader reader, string[] names) => take(reader, names);
    }

    public static class EntityHelper
    {
        private static EntityStore Store => StaticServiceProvider.GetService<EntityStore>();

        public static T Load<T>(EntityBaseRef r) where T : EntityBase
        {
            var context = WorkContext.Current;
            if (context.Loaded.TryGetValue(r, out var loaded))
                return loaded as T;
            var found = Store.Find(r);
            if (found == null)
                return null;
            var copy = EntityStore.Copy(found);
            context.Loaded[r] = copy;
            return copy as T;
        }

        public static IEnumerable<T> Load<T>(List<EntityBaseRef> refs) where T : EntityBase
            => refs.Select(Load<T>).Where(e => e != null);

        public static void RegisterChanged(EntityBaseRef r) => WorkContext.Current.Loaded.Remove(r);

        public static List<T> Search<T>(Query<T> query) where T : EntityBase => Search<T>(query.SA);

        public static List<T> Search<T>(SearchArguments sa) where T : EntityBase
            => Select(sa).Select(e => sa.LoadOptions == LoadOptions.Reload ? Reload(e) : Load<T>(e.Ref)).OfType<T>().ToList();

        public static List<T> SearchRef<T>(SearchArguments sa) where T : EntityBaseRef
            => Select(sa).Select(e => e.Ref).OfType<T>().ToList();

        private static EntityBase Reload(EntityBase e)
        {
            RegisterChanged(e.Ref);
            return Load<EntityBase>(e.Ref);
        }

        /// <summary>The page of rows the arguments select; TotalRecords gets the count of all.</summary>
        internal static List<EntityBase> Select(SearchArguments sa)
        {
            WorkContext.Current.RequestAborted.ThrowIfCancellationRequested();
            IEnumerable<EntityBase> rows = Store.Table(sa.Result ?? "")
                .Where(e => sa.Criteria.Where(c => !string.IsNullOrEmpty(c.Value)).All(c => Matches(e, sa, c.Key, c.Value)));
            IOrderedEnumerable<EntityBase> ordered = null;
            foreach (var part in (sa.OrderBy ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var words = part.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var desc = words.Length > 1 && words[^1].Equals("DESC", StringComparison.OrdinalIgnoreCase);
                Func<EntityBase, object> key = e => ValuesOf(e, sa, words[0]).FirstOrDefault();
                ordered = ordered == null
                    ? (desc ? rows.OrderByDescending(key, Comparer.Instance) : rows.OrderBy(key, Comparer.Instance))
                    : (desc ? ordered.ThenByDescending(key, Comparer.Instance) : ordered.ThenBy(key, Comparer.Instance));
            }
            var all = (ordered ?? rows).ToList();
            sa.TotalRecords = all.Count;
            sa.InaccessibleCount = 0;
            var page = all.Skip(Math.Max(sa.StartRowIndex, 0));
            return (sa.RecordsPerPage > 0 ? page.Take(sa.RecordsPerPage) : page).ToList();
        }

        private static bool Matches(EntityBase e, SearchArguments sa, string field, string criterion)
        {
            var values = ValuesOf(e, sa, field).Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)).ToList();
            return criterion.Split('|').Any(alternative => alternative.Contains('%')
                ? values.Any(v => v != null && Regex.IsMatch(v, "^" + Regex.Escape(alternative).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline))
                : values.Any(v => v == alternative));
        }

        /// <summary>The values a path names: a field, a field of a joined alias, or fields of the items of a list.</summary>
        internal static IEnumerable<object> ValuesOf(object source, SearchArguments sa, string path)
        {
            var parts = path.Split('.');
            if (sa != null && parts.Length > 1 && sa.Joins.TryGetValue(parts[0], out var join))
                return ValuesOf(source, null, join.Path)
                    .Where(j => j != null && join.Args.Criteria.All(c => ValuesOf(j, null, c.Key).Any(v => Convert.ToString(v, CultureInfo.InvariantCulture) == c.Value)))
                    .Take(1).SelectMany(j => ValuesOf(j, null, string.Join('.', parts.Skip(1))));
            IEnumerable<object> current = new[] { source };
            foreach (var part in parts)
            {
                var name = part.Trim('"');
                var next = current.SelectMany(c => Field(c, name)).ToList();
                if (next.Count == 0 && current.Any(c => c is EntityBase eb && !eb.HasField(name)))
                    continue; // a table prefix such as "DOC."
                current = next;
            }
            return current;
        }

        private static IEnumerable<object> Field(object source, string name)
        {
            var value = source switch
            {
                EntityBase e => e.GetValue(name),
                IDictionary<string, object> d => d.TryGetValue(name, out var v) ? EntityStore.Plain(v) : null,
                _ => source?.GetType().GetProperty(name)?.GetValue(source),
            };
            return value is System.Collections.IEnumerable list and not string ? list.Cast<object>() : new[] { value };
        }

        private sealed class Comparer : IComparer<object>
        {
            public static readonly Comparer Instance = new();

            public int Compare(object x, object y)
            {
                if (x == null || y == null)
                    return x == null ? (y == null ? 0 : -1) : 1;
                if (x.GetType() == y.GetType() && x is IComparable c)
                    return c.CompareTo(y);
                if (decimal.TryParse(Convert.ToString(x, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out var a) &&
                    decimal.TryParse(Convert.ToString(y, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out var b))
                    return a.CompareTo(b);
                return string.CompareOrdinal(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture));
            }
        }
    }

    /// <summary>The raw side of a work context: a search read as a data reader of keys.</summary>
    public class Head
    {
        public void Search(TakeResult take, SearchArguments sa)
        {
            var table = new DataTable();
            table.Columns.Add("ISN", typeof(string));
            foreach (var e in EntityHelper.Select(sa))
                table.Rows.Add(e.Key);
            using var reader = table.CreateDataReader();
            take.Take(reader, new[] { "ISN" });
        }
    }
}
