/*
 * Builds a per-test host. In-memory configuration points a SQLite database and each working folder
 * at a fresh temporary directory. The search and report services and the two template libraries
 * are set up on it. The provider also becomes StaticServiceProvider, which shared static state is
 * why the assembly turns off parallel tests. Tests needing a user call OpenAs; Dispose drops that
 * context, disposes scope and provider, then deletes the directory.
 */
using Briraria.Delo.Abstractions.DI;
using Briraria.Delo.Common;
using Briraria.Delo.Stubs;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Briraria.Delo.Srch.Tests;

/// <summary>A template library of the tests' search kinds (resource TestTemplates.xml), with a function of its own.</summary>
public class TestTemplates : TemplatesLibrary
{
    /// <summary>
    /// Backs the any.upper template; culture-invariant, so output doesn't depend on the machine.
    /// </summary>
    public override void RegisterFunctions(Briraria.Delo.Utils.DataScope ds) => ds.RegisterFunc<string>("Upper()", text => text.ToUpperInvariant());
}

/// <summary>A host's services on a fresh SQLite file and storage folder of the test's own.</summary>
public sealed class TestPlatform : IDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("srch-tests").FullName;
    public ServiceProvider Services { get; }
    public IServiceScope Scope { get; }

    public TestPlatform(bool withStorageSettings = true)
    {
        // Pooling off leaves no pooled connection holding the database file when Dispose deletes
        // the folder.
        var settings = new Dictionary<string, string>
        {
            ["ConnectionStrings:DataContext"] = $"Data Source={Path.Combine(Folder, "delo.db")};Pooling=false",
            ["Briraria:BaseVarDirPath"] = Folder,
            ["Delo:DataFile"] = Path.Combine(AppContext.BaseDirectory, "data", "delo.json"),
            ["Srch:SourceFolder"] = Folder,
        };
        // Report scheduler settings with SMB storage in the folder; pass false to build without
        // them.
        if (withStorageSettings)
        {
            settings["AppSettings:ReportSchedulerCfg:Default:DelayInSec"] = "60";
            settings["AppSettings:ReportSchedulerCfg:Default:UseSmb:InstanceId"] = "smb1";
            settings["AppSettings:ReportSchedulerCfg:Default:UseSmb:Directory"] = "reports";
            settings["AppSettings:SmbCfg:smb1:MountName"] = "mnt";
            settings["AppSettings:SmbCfg:smb1:StoragePath"] = Folder;
        }
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        var services = new ServiceCollection().AddStandIns(configuration);
        services.ConfigureSrchServices().ConfigureReportServices();
        Services = services.BuildServiceProvider();
        Scope = Services.CreateScope();
        StaticServiceProvider.ServiceProvider = Services;
        Get<TemplatesManager>().RegisterLibrary(new TemplatesLibrary());
        Get<TemplatesManager>().RegisterLibrary(new TestTemplates());
    }

    /// <summary>Opens a work context of the user, as the render service does.</summary>
    public void OpenAs(long userIsn)
    {
        App.Facade.Open("");
        App.Facade.SetUserIsn(userIsn);
    }

    /// <summary>
    /// All services come from one scope, so scoped ones are shared by every Get of a platform.
    /// </summary>
    public T Get<T>() where T : notnull => Scope.ServiceProvider.GetRequiredService<T>();

    public void Dispose()
    {
        // Drops any work context OpenAs opened before the services go.
        WorkContext.DropCurrent();
        Scope.Dispose();
        Services.Dispose();
        Directory.Delete(Folder, true);
    }
}
