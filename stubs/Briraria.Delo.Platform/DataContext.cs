// Stand-in for the platform's data context: an EF Core DbContext on SQLite (connection string
// "ConnectionStrings:DataContext"); on save it runs the mapped mutation logic of each changed entry.
using Briraria.Delo.Platform.Storage.Services.Logic;
using Briraria.Delo.Platform.Storage.Services.Logic.MutationLogic;
using Briraria.Platform.Storage.Middleware;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Model;

public class DataContext : DbContext, IDataContext
{
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, bool> _created = new();
    private readonly IConfiguration _configuration;
    private readonly IServiceProvider _serviceProvider;

    public DataContext(IConfiguration configuration, IServiceProvider serviceProvider)
    {
        _configuration = configuration;
        _serviceProvider = serviceProvider;
        _created.GetOrAdd(_configuration.GetConnectionString("DataContext") ?? "", _ => Database.EnsureCreated());
    }

    public IQueryable<IReportClaim> ReportClaims => Set<ReportClaim>();
    public IQueryable<IReportResult> ReportResults => Set<ReportResult>();
    public IQueryable<ISrchRequest> SrchRequests => Set<SrchRequest>();
    public IQueryable<ISrchReqDesc> SrchReqDescs => Set<SrchReqDesc>();
    public IQueryable<ISrchGroupRequest> SrchGroupRequests => Set<SrchGroupRequest>();

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder.UseSqlite(_configuration.GetConnectionString("DataContext"));

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<SrchRequest>().HasKey(x => x.IsnRequest);
        modelBuilder.Entity<SrchReqDesc>().HasKey(x => new { x.IsnRequest, x.CriteryName });
        modelBuilder.Entity<ReportClaim>().HasKey(x => x.IsnReportClaim);
        modelBuilder.Entity<ReportClaim>().HasOne(x => x.SrchRequest).WithMany().HasForeignKey(x => x.IsnRequest);
        modelBuilder.Entity<ReportResult>().HasKey(x => x.IsnReportResult);
        modelBuilder.Entity<SrchGroupRequest>().HasKey(x => new { x.IsnGroup, x.IsnRequest });
    }

    public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        ChangeTracker.DetectChanges();
        var entries = ChangeTracker.Entries()
            .Where(e => e.State is EntityState.Added or EntityState.Modified or EntityState.Deleted)
            .ToList();
        var items = _serviceProvider.GetServices<IMutationLogicMapPart>().SelectMany(p => p.SupportedTypes).ToList();
        var context = new MiddlewareContextBase { DataContext = this, CancellationToken = cancellationToken };
        foreach (var entry in entries)
        {
            foreach (var item in items.Where(i => i.SupportedTypes.Any(t => t.IsInstanceOfType(entry.Entity))))
            {
                var logic = (BaseMutationLogic)ActivatorUtilities.CreateInstance(_serviceProvider, item.LogicType(_serviceProvider), context);
                await logic.RunAsync(entry, cancellationToken);
            }
        }
        return await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }
}
