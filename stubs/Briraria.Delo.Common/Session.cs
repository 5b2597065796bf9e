// Stand-in for the Delo server's session (Briraria.Delo.Common): the work context of a user (opened by
// App.Facade, the user loaded from the entity store), its cache and view context, WapiSes, UserContext,
// AppTrace and Changes (saving into the entity store).
using System.Collections.Concurrent;
using Briraria.Delo.Abstractions.DI;
using Briraria.Delo96.Api.Entities;

namespace Briraria.Delo.Common
{
    public class DeloException(string message) : Exception(message);

    public static class AppTrace
    {
        public static DeloException Err(string format, params object[] args) => new(string.Format(format, args));
    }

    /// <summary>The process-wide cache of the server.</summary>
    public class WorkCache
    {
        private readonly ConcurrentDictionary<string, (object Value, DateTime Until)> _items = new();

        public object this[string key] => _items.TryGetValue(key, out var item) && item.Until > DateTime.UtcNow ? item.Value : null;

        public void Insert(string key, object value, TimeSpan keep) => _items[key] = (value, DateTime.UtcNow + keep);
    }

    public class ViewContext(USER_CL_Entity user)
    {
        public string CURRENT_CARD { get; set; } = user?.USERCARD_List.FirstOrDefault()?.DUE;
        public string CURRENT_CAB { get; set; } = Convert.ToString(user?.USERCARD_List.FirstOrDefault()?.ISN_CABINET);
        public string ToUrl => $"card_id={CURRENT_CARD}&cabinet_id={CURRENT_CAB}";
    }

    public class WorkContext
    {
        private static readonly AsyncLocal<WorkContext> _current = new();
        private static readonly WorkCache _cache = new();
        private USER_CL_Entity _user;
        private ViewContext _viewContext;

        /// <summary>The context of this flow; an empty one, with no user, until App.Facade opens one.</summary>
        public static WorkContext Current => _current.Value ??= new WorkContext();

        public static void DropCurrent() => _current.Value = null;

        internal static void Open() => _current.Value = new WorkContext();

        public CancellationToken RequestAborted { get; set; }
        public WorkCache Cache => _cache;
        public Head Head { get; } = new();
        internal Dictionary<EntityBaseRef, EntityBase> Loaded { get; } = new();

        public USER_CL_Entity User() => _user;

        internal void SetUser(USER_CL_Entity user)
        {
            _user = user;
            _viewContext = null;
        }

        public ViewContext ViewContext() => _viewContext ??= new ViewContext(_user);
    }

    public class Facade
    {
        public void Open(string connection) => WorkContext.Open();

        public void SetUserIsn(long isn)
            => WorkContext.Current.SetUser(EntityHelper.Load<USER_CL_Entity>(new USER_CL_Ref(isn)) ?? throw AppTrace.Err("Пользователь {0} не найден", isn));
    }

    public static class App
    {
        public static Facade Facade { get; } = new();
    }

    public class UserContext
    {
        public static UserContext Current => new() { USER_CL = WorkContext.Current.User() };

        public USER_CL_Entity USER_CL { get; private init; }
    }

    /// <summary>The web session of a user: runs actions in a work context of its own.</summary>
    public class WapiSes
    {
        public long UserIsn { get; set; }

        public Task<T> DoActionInWC<T>(Func<T> action) => Task.Run(() =>
        {
            App.Facade.Open("");
            try
            {
                App.Facade.SetUserIsn(UserIsn);
                return action();
            }
            finally
            {
                WorkContext.DropCurrent();
            }
        });
    }

    /// <summary>Temporary ISNs and the ones they were fixed to on save.</summary>
    public class SequenceMap
    {
        internal Dictionary<long, long> Fixed { get; } = new();

        public long GetFixed(long isn) => Fixed.TryGetValue(isn, out var fixedIsn) ? fixedIsn : isn;
    }

    /// <summary>A rule saved with an entity.</summary>
    public abstract class TRule
    {
        public EntityBaseRef ObjectRef { get; set; }

        public abstract void Apply(EntityBase entity);
    }

    /// <summary>Entities to save into the store together; temporary (negative) ISNs get fixed ones.</summary>
    public class Changes
    {
        private readonly List<EntityBase> _entities = new();
        private readonly List<TRule> _rules = new();
        private long _lastTemp;

        public SequenceMap SequenceMap { get; } = new();

        public long CreateTempISN() => --_lastTemp;

        public void Put(EntityBase entity) => _entities.Add(entity);

        public void Put(TRule rule) => _rules.Add(rule);

        public void Save()
        {
            var store = StaticServiceProvider.GetService<EntityStore>();
            for (var temp = _lastTemp; temp < 0; temp++)
                SequenceMap.Fixed[temp] = store.NextIsn();
            foreach (var entity in _entities)
            {
                var rules = _rules.Where(r => r.ObjectRef.Equals(entity.Ref)).ToList();
                FixIsns(entity);
                rules.ForEach(r => r.Apply(entity));
                store.Put(EntityStore.Copy(entity));
                EntityHelper.RegisterChanged(entity.Ref);
            }
        }

        private void FixIsns(object item)
        {
            foreach (var property in item.GetType().GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                var value = property.GetValue(item);
                if (value is long isn && isn < 0)
                    property.SetValue(item, SequenceMap.GetFixed(isn));
                else if (value is System.Collections.IEnumerable list and not string and not IDictionary<string, object>)
                    foreach (var child in list.OfType<EntityBase>())
                        FixIsns(child);
            }
        }
    }
}
