/*
 * Runs each job of ScalewayProvisioningProvider the way the panel calls it, through the Panel
 * helper and the shared StandIn fixture. Each test checks the returned outcome and, where it
 * matters, the requests recorded in Handler.Log. Most tests first bring a server up with
 * RunningAsync and then read its state back with PowerStateAsync, so each assertion sees what the
 * provider actually left behind. The last test swaps in a Transport that throws, which shows that
 * an unusable connection is refused before any request is made.
 */
using System.Net;
using System.Net.Http.Json;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Hostpanel.Sdk.Plugins.VirtualServers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.Scaleway.Application;
using ScalewayHost;
using static Hostpanel.Sdk.Plugins.Enums.PanelOperationOutcome;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Tests;

/// <summary>Each job of the provider as the panel calls it, against the stand-in API.</summary>
[Collection(StandIn.Name)]
public sealed class JobTests(StandIn standIn)
{
    /// <summary>
    /// xUnit builds a new class instance for every test, so each test gets its own Panel, and its
    /// Handler.Log holds only that test's requests.
    /// </summary>
    private readonly Panel _panel = new(standIn);

    [Fact]
    public async Task CreateStartsTheServerAndALaterAttemptTakesItOver()
    {
        // The service has no reference yet. Creating twice with the same service shows that the
        // second call finds the server the first one made and returns AlreadyDone with the same
        // reference instead of building another.
        var service = Panel.NewService();

        var created = await _panel.Plugin.CreateServerAsync(_panel.Create(service), default);
        var again = await _panel.Plugin.CreateServerAsync(_panel.Create(service), default);

        Assert.Equal(Done, created.Outcome);
        // References take the form zone/id. PathTests relies on this when it splits on '/' to get
        // the id.
        Assert.StartsWith("fr-par-1/", created.Value!.Reference);
        Assert.StartsWith("203.0.113.", created.Value.Ipv4Address);
        Assert.Equal(AlreadyDone, again.Outcome);
        Assert.Equal(created.Value.Reference, again.Value!.Reference);
    }

    [Fact]
    public async Task StopThenStartPowersTheServerOffAndOn()
    {
        var service = await _panel.RunningAsync();

        Assert.Equal(PanelActionResult.Done(), await _panel.Plugin.StopServerAsync(_panel.On(service), default));
        Assert.Equal(VirtualServerPowerState.Off, await _panel.PowerStateAsync(service));
        Assert.Equal(PanelActionResult.Done(), await _panel.Plugin.StartServerAsync(_panel.On(service), default));
        Assert.Equal(VirtualServerPowerState.Running, await _panel.PowerStateAsync(service));
    }

    [Fact]
    public async Task RebootRestartsARunningServerAndRefusesAStoppedOne()
    {
        var service = await _panel.RunningAsync();

        // Reboot acts only on a running server. Once the server is stopped, reboot is refused as
        // InstanceStopped rather than starting it.
        Assert.Equal(PanelActionResult.Done(), await _panel.Plugin.RebootServerAsync(_panel.On(service), default));
        await _panel.Plugin.StopServerAsync(_panel.On(service), default);
        Assert.Equal(PanelActionResult.Refused(PanelRefusalReason.InstanceStopped),
            await _panel.Plugin.RebootServerAsync(_panel.On(service), default));
    }

    [Fact]
    public async Task SuspendPowersOffAndRefusesWhatWouldRunTheServer()
    {
        var service = await _panel.RunningAsync();

        // A repeat suspend reports AlreadyDone. The server then reads as Suspended, not Off, and
        // every job that would run it again, including a plan change, is refused with
        // ServiceSuspended.
        Assert.Equal(PanelActionResult.Done(), await _panel.Plugin.SuspendServerAsync(new(_panel.Connection, service), default));
        Assert.Equal(PanelActionResult.AlreadyDone(), await _panel.Plugin.SuspendServerAsync(new(_panel.Connection, service), default));
        Assert.Equal(VirtualServerPowerState.Suspended, await _panel.PowerStateAsync(service));
        var suspended = PanelActionResult.Refused(PanelRefusalReason.ServiceSuspended);
        Assert.Equal(suspended, await _panel.Plugin.StartServerAsync(_panel.On(service), default));
        Assert.Equal(suspended, await _panel.Plugin.RebootServerAsync(_panel.On(service), default));
        Assert.Equal(suspended, await _panel.Plugin.ChangePlanAsync(new(_panel.Connection, service, new("DEV1-M")), default));
    }

    [Fact]
    public async Task UnsuspendClearsTheMarkAndLeavesTheServerOff()
    {
        var service = await _panel.RunningAsync();
        await _panel.Plugin.SuspendServerAsync(new(_panel.Connection, service), default);

        // Unsuspend lifts the refusal but does not power the server on. The start that follows is
        // what brings it back, and it returns Done instead of ServiceSuspended.
        Assert.Equal(PanelActionResult.Done(), await _panel.Plugin.UnsuspendServerAsync(_panel.On(service), default));
        Assert.Equal(VirtualServerPowerState.Off, await _panel.PowerStateAsync(service));
        Assert.Equal(PanelActionResult.Done(), await _panel.Plugin.StartServerAsync(_panel.On(service), default));
    }

    [Fact]
    public async Task TerminateRemovesTheServerAndItsVolume()
    {
        var service = await _panel.RunningAsync();

        // Terminate also deletes the server's volume, which shows as a DELETE answered 204.
        // Afterwards a usage read finds no instance, and a repeat terminate reports AlreadyDone,
        // so the job can be retried.
        Assert.Equal(PanelActionResult.Done(), await _panel.Plugin.TerminateServerAsync(new(_panel.Connection, service), default));
        Assert.Contains(_panel.Handler.Log, entry => entry.StartsWith("DELETE /instance/v1/zones/fr-par-1/volumes/") && entry.EndsWith("204"));
        Assert.Equal(PanelRefusalReason.InstanceNotFound, (await _panel.Plugin.GetServerUsageAsync(_panel.On(service), default)).Reason);
        Assert.Equal(PanelActionResult.AlreadyDone(), await _panel.Plugin.TerminateServerAsync(new(_panel.Connection, service), default));
    }

    [Fact]
    public async Task RebuildIsNotSupportedForAServerThatIsThere()
    {
        // A running server is made first so that NotSupported cannot come from a missing instance.
        // The password and console tests below follow the same pattern.
        var service = await _panel.RunningAsync();

        Assert.Equal(NotSupported, (await _panel.Plugin.RebuildServerAsync(new(_panel.Connection, service), default)).Outcome);
    }

    [Fact]
    public async Task ResetPasswordIsNotSupportedForAServerThatIsThere()
    {
        var service = await _panel.RunningAsync();

        Assert.Equal(NotSupported, (await _panel.Plugin.ResetRootPasswordAsync(new(_panel.Connection, service), default)).Outcome);
    }

    [Fact]
    public async Task ConsoleIsNotSupportedForAServerThatIsThere()
    {
        var service = await _panel.RunningAsync();

        Assert.Equal(NotSupported, (await _panel.Plugin.CreateConsoleSessionAsync(_panel.On(service), default)).Outcome);
    }

    [Fact]
    public async Task ChangePlanMovesARunningServerAndStartsItAgain()
    {
        var service = await _panel.RunningAsync();
        // The same context is used twice. The first call sends a PATCH answered 200 and leaves the
        // server Running; the second reports AlreadyDone because the server is already on DEV1-M.
        var move = new PanelChangePackageContext(_panel.Connection, service, new("DEV1-M"));

        Assert.Equal(PanelActionResult.Done(), await _panel.Plugin.ChangePlanAsync(move, default));
        Assert.Contains(_panel.Handler.Log, entry => entry.StartsWith("PATCH") && entry.EndsWith("200"));
        Assert.Equal(VirtualServerPowerState.Running, await _panel.PowerStateAsync(service));
        Assert.Equal(PanelActionResult.AlreadyDone(), await _panel.Plugin.ChangePlanAsync(move, default));
    }

    [Fact]
    public async Task UsageReportsThePowerStateAndWhenItWasRead()
    {
        var service = await _panel.RunningAsync();
        // The time is taken before the call, so ReadAt must fall between it and the moment after
        // the call returns.
        var before = DateTimeOffset.UtcNow;

        var usage = (await _panel.Plugin.GetServerUsageAsync(_panel.On(service), default)).Value!;

        Assert.Equal(VirtualServerPowerState.Running, usage.PowerState);
        Assert.InRange(usage.ReadAt, before, DateTimeOffset.UtcNow);
    }

    [Fact]
    public async Task ImagesAreTheAvailableOnesUnderTheirDisplayNames()
    {
        var images = await _panel.Plugin.ListImagesAsync(new(_panel.Connection), default);

        Assert.Equal(
            ["Ubuntu 24.04 (x86_64, l_ssd)", "Debian 12 (x86_64, sbs_volume)", "Ubuntu 24.04 (arm64, sbs_volume)"],
            images.Value!.Select(image => image.Name));
        Assert.Equal(StandIn.Ubuntu, images.Value![0].Id);
    }

    [Fact]
    public async Task PlansLeaveOutTypesOutOfStockOrAtEndOfService()
    {
        var plans = await _panel.Plugin.ListPlansAsync(new(_panel.Connection), default);

        // DEV1-L is absent here, and PathTests sees it refused as PackageNotFound. AMP2-C1, third
        // in the list, reports no local disk, so its LocalDiskBytes is null.
        Assert.Equal(["DEV1-S", "DEV1-M", "AMP2-C1", "AMP2-C2"], plans.Value!.Select(plan => plan.Name));
        Assert.Equal(new VirtualServerPlan("DEV1-S", 2, 2147483648, 20000000000), plans.Value![0]);
        Assert.Null(plans.Value![2].LocalDiskBytes);
    }

    [Fact]
    public async Task TestConnectionSucceedsWithTheKeyAndNotWithAnother()
    {
        // This second Panel uses a different key. The connection test classifies the rejection as
        // InvalidCredentials, while an ordinary job such as ListServersAsync reports it as
        // ProviderRejected.
        var refused = new Panel(standIn, key: "another-key");

        Assert.Equal(PanelConnectionTestResult.Succeeded(),
            await _panel.Plugin.TestServerConnectionAsync(new(_panel.Connection), default));
        Assert.Equal(PanelConnectionTestResult.Failed(PanelConnectionOutcome.InvalidCredentials),
            await refused.Plugin.TestServerConnectionAsync(new(refused.Connection), default));
        Assert.Equal(PanelRefusalReason.ProviderRejected,
            (await refused.Plugin.ListServersAsync(new(refused.Connection, null), default)).Reason);
    }

    [Fact]
    public async Task ListServersShowsEachServerWithItsPowerState()
    {
        var service = await _panel.RunningAsync();

        var page = await _panel.Plugin.ListServersAsync(new(_panel.Connection, null), default);

        // The account must match on reference, on the name test-{ServiceId} and on Running, so all
        // three must come through the list.
        Assert.Contains(new PanelAccount(service.ProvisioningRef!, $"test-{service.ServiceId}", VirtualServerPowerState.Running), page.Accounts);
    }

    [Fact]
    public async Task ListServersPagesAHundredAtATime()
    {
        // The assertions below hold only if nl-ams-1 holds exactly the 101 servers made here, so
        // that zone is kept for this test.
        var panel = new Panel(standIn, zone: "nl-ams-1");
        // Servers are made straight through the API with a plain HttpClient that authenticates by
        // X-Auth-Token. This skips the provider's create job and its power-on, and each request
        // must answer 201 Created.
        using var direct = new HttpClient(StandInTransport.Handler(standIn.Address)) { BaseAddress = new("https://api.scaleway.com") };
        direct.DefaultRequestHeaders.Add("X-Auth-Token", StandIn.Key);
        for (var index = 0; index < 101; index++)
        {
            var made = await direct.PostAsJsonAsync("/instance/v1/zones/nl-ams-1/servers", new Dictionary<string, object>
            {
                ["name"] = $"page-{index}", ["commercial_type"] = "DEV1-S", ["image"] = StandIn.Ubuntu,
                ["project"] = StandIn.Project, ["tags"] = Array.Empty<string>(), ["dynamic_ip_required"] = false,
            });
            Assert.Equal(HttpStatusCode.Created, made.StatusCode);
        }

        var first = await panel.Plugin.ListServersAsync(new(panel.Connection, null), default);
        var second = await panel.Plugin.ListServersAsync(new(panel.Connection, first.NextCursor), default);

        // The 101 servers split into a full page of 100 with cursor "2" and a page of 1. The
        // second page's null cursor marks the end of the list.
        Assert.Equal((100, "2"), (first.Accounts.Count, first.NextCursor));
        Assert.Equal((1, (string?)null), (second.Accounts.Count, second.NextCursor));
        // The servers made directly were never powered on, so they list as Off.
        Assert.Equal(VirtualServerPowerState.Off, second.Accounts[0].PowerState);
    }

    [Fact]
    public async Task EveryJobRefusesAnUnusableConnectionWithoutACall()
    {
        // The Transport factory throws on use, so any job that tried to reach the API would fail
        // with that exception instead of returning a refusal.
        var plugin = new ScalewayProvisioningProvider(new ConfigurationBuilder().Build(),
            NullLogger<ScalewayProvisioningProvider>.Instance,
            new Transport(() => throw new InvalidOperationException("no call may be made")), new MemoryStore());
        // Only UseSsl differs from the working connection, and that is enough for every job below
        // to refuse.
        var server = _panel.Connection with { UseSsl = false };
        var service = new PanelService(1, "fr-par-1/" + StandIn.Project);
        var account = new PanelAccountContext(server, service);
        var refused = PanelActionResult.Refused(PanelRefusalReason.NotSupported);

        Assert.Equal(PanelRefusalReason.NotSupported, (await plugin.CreateServerAsync(_panel.Create(service) with { Server = server }, default)).Reason);
        // The awaits in the array run one after another as it is built, so every job has been
        // called before Assert.All compares the results.
        Assert.All(new[]
        {
            await plugin.StartServerAsync(account, default), await plugin.StopServerAsync(account, default),
            await plugin.RebootServerAsync(account, default), await plugin.SuspendServerAsync(new(server, service), default),
            await plugin.UnsuspendServerAsync(account, default), await plugin.TerminateServerAsync(new(server, service), default),
            await plugin.ChangePlanAsync(new(server, service, new("DEV1-M")), default),
        }, result => Assert.Equal(refused, result));
        Assert.All(new[]
        {
            (await plugin.RebuildServerAsync(new(server, service), default)).Reason,
            (await plugin.ResetRootPasswordAsync(new(server, service), default)).Reason,
            (await plugin.CreateConsoleSessionAsync(account, default)).Reason,
            (await plugin.GetServerUsageAsync(account, default)).Reason,
            (await plugin.ListImagesAsync(new(server), default)).Reason,
            (await plugin.ListPlansAsync(new(server), default)).Reason,
            (await plugin.ListServersAsync(new(server, null), default)).Reason,
        }, reason => Assert.Equal(PanelRefusalReason.NotSupported, reason));
        // For the same connection, the connection test alone reports InvalidCredentials instead of
        // NotSupported.
        Assert.Equal(PanelConnectionOutcome.InvalidCredentials,
            (await plugin.TestServerConnectionAsync(new(server), default)).Outcome);
    }
}
