// Stand-in for Briraria.Delo.Abstractions (Render, Compile): compiles Razor source for real (Razor engine
// and Roslyn), the base class taken from @inherits; reads processor sources from the folder in
// configuration "Srch:SourceFolder".
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.AspNetCore.Razor.Language;
using Microsoft.AspNetCore.Razor.Language.Extensions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.Extensions.Configuration;

namespace Briraria.Delo.Abstractions.Render
{
    public interface IRenderer
    {
        Task Render(object model, TextWriter tw);
    }

    public interface IStreamRenderer
    {
        Task Render(object model, Stream stream);
    }

    public interface IModelActivator
    {
        object CreateModel();
    }

    public class RendererFactory
    {
        private const string Namespace = "Briraria.Delo.Compiled";
        private readonly ConcurrentDictionary<string, Lazy<Task<Type>>> _compiled = new();

        /// <summary>Compiles the Razor source once per name; each call of the result gives a new renderer.</summary>
        public async Task<Func<IRenderer>> GetRenderer(Func<string> source, Type modelType, string name)
        {
            var type = await _compiled.GetOrAdd($"{name}|{modelType?.FullName}", _ => new Lazy<Task<Type>>(() => Task.Run(() => Compile(source(), name)))).Value;
            return () => (IRenderer)Activator.CreateInstance(type);
        }

        /// <summary>Hands the model to a view whose base has a settable Model.</summary>
        public static void SetModel(object view, object model)
        {
            var property = view.GetType().GetProperty("Model");
            if (model != null && property?.CanWrite == true && property.PropertyType.IsInstanceOfType(model))
                property.SetValue(view, model);
        }

        private static Type Compile(string source, string name)
        {
            var className = "View_" + new string(name.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
            var engine = RazorProjectEngine.Create(RazorConfiguration.Default, RazorProjectFileSystem.Create("."), builder =>
            {
                InheritsDirective.Register(builder);
                FunctionsDirective.Register(builder);
                builder.SetNamespace(Namespace);
                builder.ConfigureClass((_, cls) => cls.ClassName = className);
                var metadata = builder.Features.FirstOrDefault(f => f.GetType().Name.Contains("MetadataAttribute"));
                if (metadata != null)
                    builder.Features.Remove(metadata);
            });
            var document = engine.Process(RazorSourceDocument.Create(source, name + ".cshtml"), FileKinds.Legacy,
                Array.Empty<RazorSourceDocument>(), Array.Empty<TagHelperDescriptor>());
            var csharp = document.GetCSharpDocument();
            var razorErrors = csharp.Diagnostics.Where(d => d.Severity == RazorDiagnosticSeverity.Error).ToList();
            if (razorErrors.Count > 0)
                throw new InvalidOperationException($"{name}.cshtml: " + string.Join("; ", razorErrors));

            var wrapper = $$"""
                namespace {{Namespace}}
                {
                    public class {{className}}_Renderer : {{className}}, Briraria.Delo.Abstractions.Render.IRenderer, Briraria.Delo.Abstractions.Render.IModelActivator
                    {
                        public System.Threading.Tasks.Task Render(object model, System.IO.TextWriter tw)
                        {
                            Briraria.Delo.Abstractions.Render.RendererFactory.SetModel(this, model);
                            _tw = tw;
                            return ExecuteAsync();
                        }

                        public object CreateModel() => new {{className}}_Renderer();
                    }
                }
                """;
            var references = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location))
                .Select(a => MetadataReference.CreateFromFile(a.Location));
            var compilation = CSharpCompilation.Create(className + "_" + Guid.NewGuid().ToString("N"),
                new[] { CSharpSyntaxTree.ParseText(csharp.GeneratedCode), CSharpSyntaxTree.ParseText(wrapper) },
                references, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            using var image = new MemoryStream();
            var emitted = compilation.Emit(image);
            if (!emitted.Success)
                throw new InvalidOperationException($"{name}.cshtml: " + string.Join("; ",
                    emitted.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error)));
            return Assembly.Load(image.ToArray()).GetType($"{Namespace}.{className}_Renderer");
        }
    }
}

namespace Briraria.Delo.Abstractions.Compile
{
    public class SourceCodeProvider(IConfiguration configuration)
    {
        public bool GetSourceCode(string processor, out Task<string> sourceCode)
        {
            var path = Path.Combine(configuration["Srch:SourceFolder"] ?? "", processor + ".cshtml");
            sourceCode = File.Exists(path) ? File.ReadAllTextAsync(path) : null;
            return sourceCode != null;
        }
    }
}
