/*
 * Creates Xlsx and DocxPdf document builders from an optional template source. A string source
 * resolves to a file path or to a resource embedded in the caller's assembly under Templates.
 * Create<T> looks up the factory registered for T and passes it the caller's assembly, captured on
 * entry. The factory then chooses a stream, an existing file path, a resource name or no template.
 * The public CreateXlsxBuilder and CreateDocxPdfBuilder overloads treat every string as a resource
 * name and pass any other value straight to the builder.
 */
using Briraria.Delo.Srch.Reports.DocumentBuilders;
using Briraria.Delo.Srch.Reports.DocumentFragments;

using System;
using System.Collections.Generic;
using System.Reflection;

namespace Briraria.Delo.Srch.Reports.Documents
{
    public static class BuilderHelper
    {
        private static readonly Dictionary<Type, Func<object?, Assembly, IBuilder>> BuilderFactories = new()
        {
            [typeof(XlsxBuilder)] = (input, assembly) => CreateXlsxBuilder(input, assembly),
            [typeof(DocxPdfBuilder)] = (input, assembly) => CreateDocxPdfBuilder(input, assembly)
        };

        public static T Create<T>(object? input = null) where T : class, IBuilder
        {
            // The calling assembly must be captured here, because inside the factory lambda it
            // would resolve to this assembly instead of the caller's.
            var assembly = Assembly.GetCallingAssembly();

            // T must equal a registered type exactly; any other type, including an interface,
            // reaches the NotSupportedException below.
            if (BuilderFactories.TryGetValue(typeof(T), out var factory))
            {
                return factory(input, assembly) as T;
            }

            throw new NotSupportedException($"Unsupported builder type: {typeof(T)}");
        }

        public static DocumentBuilders.IOfficeWorkbook CreateXlsxBuilder(object? input = null)
        {
            var assembly = Assembly.GetCallingAssembly();

            // Every string is treated as a resource name, never as a file path: from assembly Foo,
            // "Report.xlsx" opens resource Foo.Templates.Report.xlsx.
            return input is string templateFileName
                ? XlsxBuilder.Create(CreateFromResource(templateFileName, assembly))
                : XlsxBuilder.Create(input);
        }

        public static DocumentBuilders.IOfficeDocument CreateDocxPdfBuilder(object? input = null)
        {
            var assembly = Assembly.GetCallingAssembly();

            return input is string templateFileName
                ? DocxPdfBuilder.Create(CreateFromResource(templateFileName, assembly))
                : DocxPdfBuilder.Create(input);
        }

        /// <summary>
        /// The arms are tried in order, so an existing file path wins over a resource with the same
        /// name. A string that is neither a file nor a resource throws from CreateFromResource, and
        /// null or any other type produces a builder with no template.
        /// </summary>
        private static IBuilder CreateXlsxBuilder(object? input, Assembly assembly)
        {
            return input switch
            {
                Stream resourceStream => XlsxBuilder.Create(resourceStream),
                string path when File.Exists(path) => XlsxBuilder.Create(path),
                string resource => XlsxBuilder.Create(CreateFromResource(resource, assembly)),
                _ => XlsxBuilder.Create()
            };
        }

        private static IBuilder CreateDocxPdfBuilder(object? input, Assembly assembly)
        {
            return input switch
            {
                Stream resourceStream => DocxPdfBuilder.Create(resourceStream),
                string path when File.Exists(path) => DocxPdfBuilder.Create(path),
                string resource => DocxPdfBuilder.Create(CreateFromResource(resource, assembly)),
                _ => DocxPdfBuilder.Create()
            };
        }

        private static Stream CreateFromResource(string templateFileName, Assembly assembly)
        {
            // The name is the assembly's simple name, then ".Templates.", then the given file
            // name.
            var fullResourceName = $"{assembly.GetName().Name}.Templates.{templateFileName}";

            var stream = assembly.GetManifestResourceStream(fullResourceName);
            if (stream == null)
            {
                throw new InvalidOperationException($"Resource '{fullResourceName}' not found.");
            }

            return stream;
        }
    }
}
