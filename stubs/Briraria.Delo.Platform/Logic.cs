// Stand-in for the platform's mutation logic and query rights checkers: the data context runs a mapped
// BaseMutationLogic (CheckRightsAsync, then ApplyPostLogicAsync) for each changed entry of its types.
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Caching.Model;
using Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Briraria.Delo.Platform.Storage.Services.Logic
{
    public interface IMutationLogicMapPart
    {
        IReadOnlyList<MutationLogicMapPartItem> SupportedTypes { get; }
    }

    public record MutationLogicMapPartItem(Func<IServiceProvider, Type> LogicType, HashSet<Type> SupportedTypes);
}

namespace Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic
{
    public abstract class BaseMutationLogic
    {
        protected BaseMutationLogic(IServiceProvider serviceProvider, IMiddlewareContext context)
        {
            ServiceProvider = serviceProvider;
            Context = context;
        }

        protected IServiceProvider ServiceProvider { get; }
        protected IMiddlewareContext Context { get; }
        protected IDataContext DataContext => Context.DataContext;

        public async Task RunAsync(EntityEntry entityEntry, CancellationToken cancellationToken)
        {
            await CheckRightsAsync(entityEntry, cancellationToken);
            await ApplyPostLogicAsync(entityEntry, cancellationToken);
        }

        protected abstract Task CheckRightsAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default);
        protected abstract Task ApplyPostLogicAsync(EntityEntry entityEntry, CancellationToken cancellationToken = default);
    }
}

namespace Briraria.Delo.Platform.Storage.Services.Caching.Model
{
    public class User
    {
        public long IsnUser { get; set; }
    }
}

namespace Briraria.Delo.Platform.Storage.Services.Rights
{
    public interface IQueryRightsCheckerMapPart
    {
        IReadOnlyList<QueryRightsCheckerMapPartItem> SupportedTypes { get; }
    }

    public record QueryRightsCheckerMapPartItem(Func<IServiceProvider, User, BaseQueryRightsChecker> Create, HashSet<Type> SupportedTypes);
}

namespace Briraria.Delo.Platform.Storage.Services.Rights.QueryCheckers
{
    public abstract class BaseQueryRightsChecker
    {
        protected BaseQueryRightsChecker(IServiceProvider serviceProvider, User user)
        {
            ServiceProvider = serviceProvider;
            User = user;
        }

        protected IServiceProvider ServiceProvider { get; }
        public User User { get; }
        protected virtual bool SkipCheckRightsForMutation => false;
        public bool ChecksRightsForMutation => !SkipCheckRightsForMutation;
    }
}

namespace Briraria.Delo.Platform.Storage.Extensions
{
    public static class DataContextExtensions
    {
        public static void EnsureTracked(this IDataContext context, object entity)
        {
            if (context.Entry(entity).State == Microsoft.EntityFrameworkCore.EntityState.Detached)
                context.Update(entity);
        }

        public static void SetAddedState(this IDataContext context, object entity)
            => context.Entry(entity).State = Microsoft.EntityFrameworkCore.EntityState.Added;

        public static DateTime SpecifyToUtcKind(this DateTime value) => DateTime.SpecifyKind(value, DateTimeKind.Utc);
    }
}

namespace Briraria.Platform.Storage.Middleware
{
    public interface IMiddlewareContext
    {
        IDataContext DataContext { get; }
        CancellationToken CancellationToken { get; }
    }

    public class MiddlewareContextBase : IMiddlewareContext
    {
        public IDataContext DataContext { get; set; }
        public CancellationToken CancellationToken { get; set; }
    }
}

namespace Briraria.Platform.Storage.Exceptions
{
    public class BusinessLogicException(string message) : Exception(message);
}
