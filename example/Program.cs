// The host's part: configuration, DI, the template library and the search page registered, then one
// request from the command line, `<processor> <method> [name=value ...]`, through ISrchRenderService.
using Briraria.Delo.Abstractions.DI;
using Briraria.Delo.Abstractions.Http;
using Briraria.Delo.Srch;
using Briraria.Delo.Stubs;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

// Exit codes are 2 for wrong usage, 1 for a failed request and 0 for success.
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <processor> <method> [name=value ...]");
    return 2;
}

var baseDir = AppContext.BaseDirectory;
var configuration = new ConfigurationBuilder().SetBasePath(baseDir).AddJsonFile("appsettings.json").Build();
// The var folder must exist before the data file inside it is used.
Directory.CreateDirectory(Path.Combine(baseDir, "var"));
configuration["ConnectionStrings:DataContext"] = "Data Source=" + Path.Combine(baseDir, "var", "delo.db");
// These three settings are taken as paths relative to the output folder and made absolute;
// Path.Combine keeps a value that is already rooted unchanged.
foreach (var key in new[] { "Delo:DataFile", "Srch:SourceFolder", "Briraria:BaseVarDirPath" })
    configuration[key] = Path.Combine(baseDir, configuration[key]);

using var provider = new ServiceCollection().AddStandIns(configuration).ConfigureSrchServices().ConfigureReportServices().BuildServiceProvider();
// FeLib.ExecuteAsync resolves TemplatesManager through StaticServiceProvider, so this must be set
// before any page is rendered.
StaticServiceProvider.ServiceProvider = provider;
var templates = provider.GetRequiredService<TemplatesManager>();
templates.RegisterLibrary(new TemplatesLibrary());
templates.RegisterLibrary(new Briraria.Delo.Srch.Example.DocsTemplates());
provider.GetRequiredService<SrchViewFactory>().RegisterBaseControl<SrchViewBaseControl>(configuration.GetSection("Delo:Kinds").Get<string[]>());
provider.GetRequiredService<SrchFactory>().Register<SrchProtoPage>();
SrchRegistrator.Register(new Briraria.Delo.Srch.Example.DocsReport());

// Arguments after the method become Params: "a=b=c" splits once into a and "b=c", a bare "flag"
// gets an empty value, and a repeated name makes ToDictionary throw.
var srp = new SrchReqParams { Params = args.Skip(2).Select(a => a.Split('=', 2)).ToDictionary(p => p[0], p => p.ElementAtOrDefault(1) ?? "") };
foreach (var (name, value) in srp.Params)
{
    // A parameter whose name matches a writable string or int? property of SrchReqParams, ignoring
    // case, is also copied into it; int.Parse throws on a value that is not a number.
    var property = typeof(SrchReqParams).GetProperties().FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && p.CanWrite);
    if (property != null && (property.PropertyType == typeof(string) || property.PropertyType == typeof(int?)))
        property.SetValue(srp, property.PropertyType == typeof(string) ? value : int.Parse(value));
}

using var scope = provider.CreateScope();
IResult answer;
try
{
    answer = await scope.ServiceProvider.GetRequiredService<ISrchRenderService>()
        .GetAnswer(args[0], args[1], srp, configuration.GetValue<long>("Delo:UserIsn"), CancellationToken.None);
}
catch (Exception e)
{
    // GetBaseException reports the innermost exception's message rather than a wrapper's.
    Console.Error.WriteLine($"{args[0]} {args[1]}: {e.GetBaseException().Message}");
    return 1;
}

// The file name is read from a Content-Disposition header as FileAnswer builds it: 'attachment;
// filename="x.xlsx"' gives x.xlsx. Without that header the answer goes to standard output.
var fileName = answer.ResultHeaders?.Headers?["Content-Disposition"]?.Split("filename=").ElementAtOrDefault(1)?.Trim('"');
await using var output = fileName != null ? File.Create(fileName) : Console.OpenStandardOutput();
await answer.Render(new PumpWriter(output));
if (fileName != null)
    Console.WriteLine($"written {Path.GetFullPath(fileName)}");
else
    Console.WriteLine();
return 0;

namespace Briraria.Delo.Srch.Example
{
    /// <summary>The templates of the example's search kind "docs" (resource DocsTemplates.xml).</summary>
    public class DocsTemplates : TemplatesLibrary;
}
