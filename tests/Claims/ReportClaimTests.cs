/*
 * Exercises the report-claim module on a TestPlatform: the claimReportComparison GraphQL query,
 * IReportClaimService's selection, locking and updating of claims, IReportResultService, and the
 * rules DataContext applies when claims and results are saved or deleted. Most tests seed rows,
 * then call a service or change entities through Db, and check the results or the exceptions and
 * messages that SaveChangesAsync throws. The change tracker is cleared between steps, so each
 * later read comes from the database rather than from instances still held in memory. Times for
 * the seeded claims come from IDbDateTime, the database clock.
 */
using Briraria.Delo.Platform.Storage.Model;
using Briraria.Delo.Platform.Storage.Services.Rights;
using Briraria.Delo.Srch.Helpers;
using Briraria.Delo.Srch.Models;
using Briraria.Platform.DbDateTime;
using Briraria.Platform.GraphQL.CustomResolving;
using Briraria.Platform.Storage.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace Briraria.Delo.Srch.Tests.Claims;

public class ReportClaimTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance of this class for each test, so each test gets its own platform,
    /// which Dispose releases when that test ends.
    /// </summary>
    private readonly TestPlatform _platform = new();
    private DataContext Db => _platform.Get<DataContext>();

    public void Dispose() => _platform.Dispose();

    /// <summary>
    /// Seeds request 1 as personal and request 2 as not, then adds the given claims and saves.
    /// Clearing the tracker afterwards makes service calls and FindAsync read these rows back from
    /// the database instead of returning the instances added here. Returns the database clock after
    /// the save.
    /// </summary>
    private async Task<DateTime> SeedAsync(params ReportClaim[] claims)
    {
        Db.AddRange(new SrchRequest { IsnRequest = 1, Personal = 1 }, new SrchRequest { IsnRequest = 2, Personal = 0 });
        Db.AddRange(claims);
        await Db.SaveChangesAsync();
        Db.ChangeTracker.Clear();
        return await _platform.Get<IDbDateTime>().UtcNowAsync();
    }

    [Fact]
    public async Task ClaimComparisonQueryAnswersTrueOnlyWhenTheParametersMatch()
    {
        // Request 5 stores two criteria, and the query compares a request's parameters with them.
        Db.AddRange(new SrchReqDesc { IsnRequest = 5, CriteryName = "DATE", Value = "01.01.2026" },
            new SrchReqDesc { IsnRequest = 5, CriteryName = "DEP", Value = "0.1." });
        await Db.SaveChangesAsync();
        var executor = _platform.Get<GraphQLExecutor>();

        // The parameters come in a different order from the one they were stored in and still give
        // true, so the comparison matches them by criterion name. Assert.Equal receives the boxed
        // result, so it must be the bool true.
        const string same = """{"request":{"RequestId":5,"Params":[{"CRITERY_NAME":"DEP","VALUE":"0.1."},{"CRITERY_NAME":"DATE","VALUE":"01.01.2026"}]}}""";
        Assert.Equal(true, await executor.ExecuteAsync(RequestType.Query, "claimReportComparison", same));

        const string other = """{"request":{"requestId":5,"params":[{"CRITERY_NAME":"DEP","VALUE":"0.2."},{"CRITERY_NAME":"DATE","VALUE":"01.01.2026"}]}}""";
        // A changed value fails by throwing rather than by answering false. ThrowsAsync<Exception>
        // in xUnit accepts only that exact type, not a subclass.
        var e = await Assert.ThrowsAsync<Exception>(() => executor.ExecuteAsync(RequestType.Query, "claimReportComparison", other));
        Assert.StartsWith("Для сохраняемого отчета обнаружен отложенный запуск", e.Message);

        // DATE is stored but not sent, and that also counts as a mismatch.
        const string missing = """{"request":{"RequestId":5,"Params":[{"CRITERY_NAME":"DEP","VALUE":"0.1."}]}}""";
        await Assert.ThrowsAsync<Exception>(() => executor.ExecuteAsync(RequestType.Query, "claimReportComparison", missing));
        // With no request argument at all the model is null, which gives an ArgumentNullException
        // instead.
        var empty = await Assert.ThrowsAsync<ArgumentNullException>(() => executor.ExecuteAsync(RequestType.Query, "claimReportComparison", "{}"));
        Assert.Equal("Ошибка запроса сравнения параметров, пустая модель.", empty.Message);
    }

    [Fact]
    public async Task ClaimServiceSelectsAcquiresAndUpdatesClaims()
    {
        var clock = await _platform.Get<IDbDateTime>().UtcNowAsync();
        // Waits past the next minute boundary when fewer than five seconds of this minute remain,
        // so the steps below run in the same minute as the value truncated from now. For example,
        // at second 57 it waits 4 seconds and resumes near second 1.
        if (clock.Second > 55)
            await Task.Delay(TimeSpan.FromSeconds(61 - clock.Second));
        var now = await _platform.Get<IDbDateTime>().UtcNowAsync();
        // This is now truncated to the minute, so 10:42:37.5 becomes 10:42:00.
        var minute = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Utc);
        // Claims 11, 12 and 14 each differ from claim 10 in one field: a past termination date, an
        // earlier run and status None. Because the only missed result is 10, each of these must
        // exclude a claim. Claim 13 belongs to the non-personal request and both started and ran
        // at this minute.
        await SeedAsync(
            new ReportClaim { IsnReportClaim = 10, IsnRequest = 1, StartDatetime = now.AddHours(-1) },
            new ReportClaim { IsnReportClaim = 11, IsnRequest = 1, StartDatetime = now.AddHours(-1), TerminationDate = now.AddMinutes(-10) },
            new ReportClaim { IsnReportClaim = 12, IsnRequest = 1, StartDatetime = now.AddHours(-1), LastExecDatetime = now.AddMinutes(-30) },
            new ReportClaim { IsnReportClaim = 13, IsnRequest = 2, StartDatetime = minute, LastExecDatetime = minute },
            new ReportClaim { IsnReportClaim = 14, IsnRequest = 1, StartDatetime = now.AddHours(-1), ReportStatus = ReportClaimWorkStatus.None });
        var service = _platform.Get<IReportClaimService>();
        var ct = CancellationToken.None;

        var missed = await service.GetMissedClaimsAsync(ct);
        Assert.Equal(new long[] { 10 }, missed.Select(c => c.IsnReportClaim));
        // Missed claims come back with their search request loaded.
        Assert.Equal(1, missed[0].SrchRequest.Personal);
        Assert.Equal(new long[] { 13 }, (await service.GetTodayClaimsAsync(ct)).Select(c => c.IsnReportClaim));

        Assert.True(await service.IsReportClaimNotDeletedAsync(10, ct));
        Assert.False(await service.IsReportClaimNotDeletedAsync(99, ct));
        // These calls take a request isn, not a claim isn. Request 1 is personal and request 2 is
        // not, while no claim has isn 1 or 2, so the differing answers can only come from the
        // request.
        Assert.True(await service.IsReportClaimPersonalAsync(1, ct));
        Assert.False(await service.IsReportClaimPersonalAsync(2, ct));

        // A second acquire fails while the first one holds the claim, and the claim reads as
        // locked until ReleaseClaimAsync. It is then acquired once more and released, so claim 10
        // is free when it is updated below.
        Assert.True(await service.TryAcquireClaimAsync(10, ct));
        Assert.False(await service.TryAcquireClaimAsync(10, ct));
        Assert.False(await service.IsReportClaimNotLockedAsync(10, ct));
        await service.ReleaseClaimAsync(10, ct);
        Assert.True(await service.IsReportClaimNotLockedAsync(10, ct));
        Assert.True(await service.TryAcquireClaimAsync(10, ct));
        await service.ReleaseClaimAsync(10, ct);

        // Clearing the tracker before each load makes GetClaimByIdAsync read the row from the
        // database, together with its search request.
        Db.ChangeTracker.Clear();
        var claim = await service.GetClaimByIdAsync(12, ct);
        Assert.Equal(1, claim.SrchRequest.IsnRequest);
        await service.SetReportClaimNewStatusAsync(claim, ReportClaimWorkStatus.None, ct);
        Db.ChangeTracker.Clear();
        // The result is cast to ReportClaim so that LastExecDatetime can be set.
        // SetReportClaimNewMasterDataAsync is reached through the concrete ReportClaimService.
        var detached = (ReportClaim)await service.GetClaimByIdAsync(10, ct);
        detached.LastExecDatetime = now;
        await ((ReportClaimService)service).SetReportClaimNewMasterDataAsync(detached, ct);
        Db.ChangeTracker.Clear();

        Assert.Equal(ReportClaimWorkStatus.None, (await service.GetClaimByIdAsync(12, ct)).ReportStatus);
        // With a last run now set, claim 10 is excluded just as claim 12 is, so no missed claim is
        // left.
        Assert.Empty(await service.GetMissedClaimsAsync(ct));
        // An unknown isn gives null, not an exception.
        Assert.Null(await service.GetClaimByIdAsync(99, ct));
    }

    [Fact]
    public async Task ResultServiceCreatesAndUpdatesResults()
    {
        var service = _platform.Get<IReportResultService>();
        // The created result gets a non-zero key assigned on save.
        var created = await service.CreateReportResultAsync(new ReportResult { FilePath = "7/a.json" });
        Assert.NotEqual(0, created.IsnReportResult);

        Db.ChangeTracker.Clear();
        // After the tracker is cleared, a fresh object with the same key is enough to update the
        // row. SingleAsync then proves the update did not insert a second row.
        var changed = new ReportResult { IsnReportResult = created.IsnReportResult, FilePath = "7/b.json" };
        await service.UpdateReportResultAsync(changed);
        Db.ChangeTracker.Clear();

        Assert.Equal("7/b.json", (await Db.ReportResults.SingleAsync()).FilePath);
        await Assert.ThrowsAsync<ArgumentNullException>(() => service.CreateReportResultAsync(null));
    }

    [Fact]
    public async Task MutationLogicRefusesClaimChangesAndDeletesResultFiles()
    {
        await SeedAsync(
            new ReportClaim { IsnReportClaim = 20, IsnRequest = 1, Frequency = ReportClaimFrequency.Daily },
            new ReportClaim { IsnReportClaim = 21, IsnRequest = 2 });

        // Request 1 already has a daily claim, so adding a weekly one for it is refused at save
        // time.
        Db.Add(new ReportClaim { IsnReportClaim = 22, IsnRequest = 1, Frequency = ReportClaimFrequency.Weekly });
        var periodic = await Assert.ThrowsAsync<BusinessLogicException>(() => Db.SaveChangesAsync());
        Assert.StartsWith("Для выбранного отчета запланирован отложенный запуск", periodic.Message);
        // EF keeps a refused entity tracked as Added, so the tracker is cleared before the next
        // try. The same claim without a frequency then saves.
        Db.ChangeTracker.Clear();
        Db.Add(new ReportClaim { IsnReportClaim = 22, IsnRequest = 1 });
        await Db.SaveChangesAsync();

        var notPersonal = await Db.Set<ReportClaim>().FindAsync(21L);
        // Any change to a claim of the non-personal request 2 is refused. DateTime.UtcNow is
        // enough here because the value only needs to change.
        notPersonal.StartDatetime = DateTime.UtcNow;
        var refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Db.SaveChangesAsync());
        Assert.Equal("Отчет не относится к личным. Фоновое формирование недоступно.", refused.Message);
        Db.ChangeTracker.Clear();

        // Claim 20 stays acquired to the end of the test, so the change below meets the
        // in-progress rule.
        Assert.True(await _platform.Get<IReportClaimService>().TryAcquireClaimAsync(20, default));
        var inWork = await Db.Set<ReportClaim>().FindAsync(20L);
        inWork.StartDatetime = DateTime.UtcNow;
        refused = await Assert.ThrowsAsync<BusinessLogicException>(() => Db.SaveChangesAsync());
        Assert.Equal("Обновление параметров не доступно, запущен процесс формирования отчёта.", refused.Message);
        Db.ChangeTracker.Clear();

        // Deleting a result row also removes the file named by its FilePath.
        var file = Path.Combine(_platform.Folder, "result.json");
        File.WriteAllText(file, "{}");
        Db.Add(new ReportResult { IsnReportResult = 30, FilePath = file });
        await Db.SaveChangesAsync();
        Db.Remove(await Db.Set<ReportResult>().FindAsync(30L));
        await Db.SaveChangesAsync();
        Assert.False(File.Exists(file));

        // Exactly one rights-checker part is registered and it has a single entry. That entry
        // covers both the claim and result interfaces and does not check rights for mutations.
        var checker = Assert.Single(_platform.Get<IEnumerable<IQueryRightsCheckerMapPart>>().Single().SupportedTypes);
        Assert.Equal(new[] { typeof(IReportClaim), typeof(IReportResult) }, checker.SupportedTypes);
        Assert.False(checker.Create(_platform.Services, new()).ChecksRightsForMutation);
    }

    [Fact]
    public async Task AddingAClaimNeedsTheStorageSettings()
    {
        // A second platform is built without the report storage settings, so saving a new claim
        // fails with an ArgumentNullException.
        using var platform = new TestPlatform(withStorageSettings: false);
        var db = platform.Get<DataContext>();
        db.AddRange(new SrchRequest { IsnRequest = 1, Personal = 1 }, new ReportClaim { IsnReportClaim = 1, IsnRequest = 1 });
        var e = await Assert.ThrowsAsync<ArgumentNullException>(() => db.SaveChangesAsync());
        Assert.Equal("Ошибка получения настроек отчётов из APP_SETTINGS", e.Message);
    }
}
