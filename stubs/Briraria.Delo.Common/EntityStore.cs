// Stand-in for the Delo server's entity layer (Briraria.Delo.Common): a plain in-memory entity store loaded
// from the JSON data file named in configuration "Delo:DataFile" ({ "TABLE": [ {row}, ... ], ... }).
// Tables with a typed entity (Briraria.Delo96.Api.Entities.<TABLE>_Entity) load as that type, others as
// property-bag rows.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Configuration;

namespace Briraria.Delo.Common
{
    public abstract class EntityBase
    {
        /// <summary>The fields the data file gives beyond the typed ones.</summary>
        [JsonExtensionData]
        public Dictionary<string, object> Bag { get; set; } = new();

        [JsonIgnore]
        public virtual string TableName => GetType().Name.Replace("_Entity", "");

        [JsonIgnore]
        public abstract string Key { get; }

        [JsonIgnore]
        public EntityBaseRef Ref => new(TableName, Key);

        /// <summary>A typed property, else a field of the bag, else null.</summary>
        public object GetValue(string name)
        {
            var property = GetType().GetProperty(name);
            if (property != null && property.GetIndexParameters().Length == 0)
                return property.GetValue(this);
            return Bag.TryGetValue(name, out var value) ? EntityStore.Plain(value) : null;
        }

        public bool HasField(string name) => GetType().GetProperty(name) != null || Bag.ContainsKey(name);
    }

    /// <summary>A row of a table that has no typed entity; its key is ISN, else its first ISN_ field.</summary>
    public sealed class Row : EntityBase
    {
        [JsonIgnore]
        public string Table { get; set; }

        public override string TableName => Table;

        public override string Key => Convert.ToString(GetValue("ISN") ?? GetValue(Bag.Keys.FirstOrDefault(k => k.StartsWith("ISN_")) ?? ""), CultureInfo.InvariantCulture);

        public object this[string name] => GetValue(name);
    }

    public class EntityBaseRef : IEquatable<EntityBaseRef>
    {
        public EntityBaseRef(string table, string key)
        {
            Table = table;
            Key = key;
        }

        public string Table { get; }
        public string Key { get; }

        public bool Equals(EntityBaseRef other) => other != null && other.Table == Table && other.Key == Key;
        public override bool Equals(object obj) => Equals(obj as EntityBaseRef);
        public override int GetHashCode() => HashCode.Combine(Table, Key);
        public override string ToString() => $"{Table}:{Key}";
    }

    public class EntityStore
    {
        private readonly ConcurrentDictionary<string, List<EntityBase>> _tables = new();
        private long _lastIsn;

        public EntityStore(IConfiguration configuration)
        {
            var file = configuration["Delo:DataFile"];
            if (string.IsNullOrEmpty(file))
                return;
            using var document = JsonDocument.Parse(File.ReadAllText(file));
            foreach (var table in document.RootElement.EnumerateObject())
            {
                var type = EntityTypeOf(table.Name);
                _tables[table.Name] = table.Value.EnumerateArray()
                    .Select(e => type == null
                        ? new Row { Table = table.Name, Bag = e.Deserialize<Dictionary<string, object>>() }
                        : (EntityBase)e.Deserialize(type, Options))
                    .ToList();
            }
            _lastIsn = _tables.Values.SelectMany(t => t).Select(e => long.TryParse(e.Key, out var k) ? k : 0).DefaultIfEmpty(0).Max();
        }

        internal static readonly JsonSerializerOptions Options = new() { NumberHandling = JsonNumberHandling.AllowReadingFromString };

        public static Type EntityTypeOf(string table) => typeof(EntityStore).Assembly.GetType($"Briraria.Delo96.Api.Entities.{table}_Entity");

        public static string TableOf(Type type) => type.Name.Replace("_Entity", "");

        public IReadOnlyList<EntityBase> Table(string name)
        {
            var rows = _tables.GetOrAdd(name, _ => new List<EntityBase>());
            lock (rows)
                return rows.ToList();
        }

        public EntityBase Find(EntityBaseRef r)
        {
            if (!_tables.TryGetValue(r.Table, out var rows))
                return null;
            lock (rows)
                return rows.FirstOrDefault(e => e.Key == r.Key);
        }

        public void Put(EntityBase entity)
        {
            var rows = _tables.GetOrAdd(entity.TableName, _ => new List<EntityBase>());
            lock (rows)
            {
                rows.RemoveAll(e => e.Key == entity.Key);
                rows.Add(entity);
            }
        }

        public long NextIsn() => Interlocked.Increment(ref _lastIsn);

        /// <summary>A copy of the entity that a work context may change without changing the store.</summary>
        public static T Copy<T>(T entity) where T : EntityBase
        {
            if (entity is Row row)
                return (T)(EntityBase)new Row { Table = row.Table, Bag = JsonSerializer.Deserialize<Dictionary<string, object>>(JsonSerializer.Serialize(row.Bag)) };
            return (T)JsonSerializer.Deserialize(JsonSerializer.Serialize(entity, entity.GetType(), Options), entity.GetType(), Options);
        }

        /// <summary>A JSON value as a plain value: text, a date, a number, a flag, a list or a field map.</summary>
        public static object Plain(object value)
        {
            if (value is not JsonElement e)
                return value;
            return e.ValueKind switch
            {
                JsonValueKind.String => DateTime.TryParseExact(e.GetString(), new[] { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : e.GetString(),
                JsonValueKind.Number => e.TryGetInt64(out var l) ? l : e.GetDecimal(),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Array => e.EnumerateArray().Select(x => Plain(x)).ToList(),
                JsonValueKind.Object => e.EnumerateObject().ToDictionary(p => p.Name, p => Plain(p.Value)),
                _ => null,
            };
        }
    }
}
