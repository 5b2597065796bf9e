// Stand-in for Briraria.Platform.GraphQL: the custom-API attributes and a plain executor that answers a
// query field by its name, binding the method's arguments and their fields from JSON by name, in any
// case (no GraphQL server is rebuilt).
using System.Reflection;
using System.Text.Json;
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Platform.GraphQL.CustomResolving;
using Briraria.Platform.Storage.Middleware;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Briraria.Platform.GraphQL.CustomResolving
{
    public enum RequestType
    {
        Query,
        Mutation,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApiClassAttribute : Attribute
    {
        public Type DataContextType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ApiAttribute(RequestType requestType) : Attribute
    {
        public RequestType RequestType { get; } = requestType;
        public string FieldName { get; set; }
        public string Description { get; set; }
    }

    public record CustomApi(Type ApiType);

    public class GraphQLExecutor(IServiceProvider serviceProvider, IEnumerable<CustomApi> apis)
    {
        private static readonly JsonSerializerOptions ArgumentOptions = new() { PropertyNameCaseInsensitive = true };

        public async Task<object> ExecuteAsync(RequestType requestType, string fieldName, string argumentsJson, CancellationToken cancellationToken = default)
        {
            var (type, method) = apis
                .SelectMany(a => a.ApiType.GetMethods().Select(m => (a.ApiType, m)))
                .FirstOrDefault(x => x.m.GetCustomAttribute<ApiAttribute>() is { } api && api.RequestType == requestType && api.FieldName == fieldName);
            if (method == null)
                throw new InvalidOperationException($"Unknown field '{fieldName}'.");

            using var arguments = JsonDocument.Parse(string.IsNullOrEmpty(argumentsJson) ? "{}" : argumentsJson);
            var dataContextType = type.GetCustomAttribute<ApiClassAttribute>()?.DataContextType ?? typeof(IDataContext);
            var values = method.GetParameters().Select(p =>
            {
                if (p.ParameterType == typeof(MiddlewareContextBase))
                    return new MiddlewareContextBase { DataContext = (IDataContext)serviceProvider.GetService(dataContextType), CancellationToken = cancellationToken };
                var argument = arguments.RootElement.EnumerateObject().FirstOrDefault(a => string.Equals(a.Name, p.Name, StringComparison.OrdinalIgnoreCase));
                return argument.Value.ValueKind == JsonValueKind.Undefined ? null : argument.Value.Deserialize(p.ParameterType, ArgumentOptions);
            }).ToArray();

            var task = (Task)method.Invoke(ActivatorUtilities.GetServiceOrCreateInstance(serviceProvider, type), values);
            await task;
            return task.GetType().GetProperty("Result")?.GetValue(task);
        }
    }
}

namespace Briraria.Platform.GraphQL.Services.Extensions
{
    public static class GraphQLServiceCollectionExtensions
    {
        public static IServiceCollection AddGraphQLCustomApi<T>(this IServiceCollection services) where T : class
        {
            services.AddTransient<T>();
            services.AddSingleton(new CustomApi(typeof(T)));
            services.TryAddScoped<GraphQLExecutor>();
            return services;
        }
    }
}
