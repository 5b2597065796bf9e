// Stand-in for Briraria.Delo.Platform.Storage.Model: the platform's report claim, report result, search
// request and request-description entities, kept in an EF Core data context on SQLite.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Briraria.Delo.Platform.Storage.Model;

public enum ReportClaimWorkStatus : long
{
    None = -1,
    Wait = 0,
    Work = 1,
}

public enum ReportClaimFrequency : long
{
    Once = 0,
    Daily = 1,
    Weekly = 2,
}

public interface ISrchRequest
{
    long IsnRequest { get; }
    int Personal { get; }
    long IsnUser { get; }
    string SrchKindName { get; }
    string RequestName { get; }
    string BaseControl { get; }
    int UtilityKind { get; }
    string Params { get; }
}

public interface ISrchReqDesc
{
    long IsnRequest { get; }
    string CriteryName { get; }
    string Value { get; }
    string DispValue { get; }
}

/// <summary>A request in a group of the reports' tree.</summary>
public interface ISrchGroupRequest
{
    long IsnGroup { get; }
    long IsnRequest { get; }
}

public interface IReportClaim
{
    long IsnReportClaim { get; }
    long IsnRequest { get; }
    ReportClaimWorkStatus ReportStatus { get; set; }
    ReportClaimFrequency Frequency { get; }
    DateTime? StartDatetime { get; }
    DateTime? LastExecDatetime { get; }
    DateTime? TerminationDate { get; }
    ISrchRequest SrchRequest { get; }
}

public interface IReportResult
{
    long IsnReportResult { get; }
    string FilePath { get; }
}

public class SrchRequest : ISrchRequest
{
    public long IsnRequest { get; set; }
    public int Personal { get; set; }
    public long IsnUser { get; set; }
    public string SrchKindName { get; set; }
    public string RequestName { get; set; }
    public string BaseControl { get; set; }
    public int UtilityKind { get; set; }
    public string Params { get; set; }
}

public class SrchReqDesc : ISrchReqDesc
{
    public long IsnRequest { get; set; }
    public string CriteryName { get; set; }
    public string Value { get; set; }
    public string DispValue { get; set; }
}

public class SrchGroupRequest : ISrchGroupRequest
{
    public long IsnGroup { get; set; }
    public long IsnRequest { get; set; }
}

public class ReportClaim : IReportClaim
{
    public long IsnReportClaim { get; set; }
    public long IsnRequest { get; set; }
    public ReportClaimWorkStatus ReportStatus { get; set; }
    public ReportClaimFrequency Frequency { get; set; }
    public DateTime? StartDatetime { get; set; }
    public DateTime? LastExecDatetime { get; set; }
    public DateTime? TerminationDate { get; set; }
    public SrchRequest SrchRequest { get; set; }
    ISrchRequest IReportClaim.SrchRequest => SrchRequest;
}

public class ReportResult : IReportResult
{
    public long IsnReportResult { get; set; }
    public string FilePath { get; set; }
}

public interface IDataContext
{
    IQueryable<IReportClaim> ReportClaims { get; }
    IQueryable<IReportResult> ReportResults { get; }
    IQueryable<ISrchRequest> SrchRequests { get; }
    IQueryable<ISrchReqDesc> SrchReqDescs { get; }
    IQueryable<ISrchGroupRequest> SrchGroupRequests { get; }
    ChangeTracker ChangeTracker { get; }
    DatabaseFacade Database { get; }
    EntityEntry Entry(object entity);
    EntityEntry Add(object entity);
    EntityEntry Remove(object entity);
    EntityEntry Update(object entity);
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
