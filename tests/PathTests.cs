/*
 * Drives the paths where a job refuses or recovers: create input it will not build, clean-up after
 * a failed power-on, references that resolve to nothing, a server caught mid-transition, an
 * incompatible plan, and a failed type change or volume delete. Handler.Answer overrides chosen
 * responses. A request for which it returns null gets the normal reply, so setting it to _ => null
 * restores ordinary behaviour.
 */
using System.Net;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.VirtualServers;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Exceptions;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Tests;

/// <summary>The refusals and recoveries the jobs rest on, as the panel meets them.</summary>
[Collection(StandIn.Name)]
public sealed class PathTests(StandIn standIn)
{
    private const string Denied = """{"type":"permissions_denied","message":"no"}""";

    private readonly Panel _panel = new(standIn);

    [Fact]
    public async Task CreateRefusesWhatItCannotBuild()
    {
        // Each case changes one input from a default create context and checks only the refusal
        // reason.
        async Task<PanelRefusalReason?> Refusal(VirtualServerCreateContext context) =>
            (await _panel.Plugin.CreateServerAsync(context, default)).Reason;
        // This server holds a name, so the last case can reuse test-{ServiceId}. A name already in
        // use is refused as InvalidName, like a malformed one.
        var held = await _panel.RunningAsync();

        Assert.Equal(PanelRefusalReason.InvalidName, await Refusal(_panel.Create(Panel.NewService()) with { Name = "Web-1" }));
        Assert.Equal(PanelRefusalReason.ProvisioningUnavailable, await Refusal(_panel.Create(Panel.NewService()) with { SshPublicKey = "ssh-dss AAAA" }));
        Assert.Equal(PanelRefusalReason.PackageNotFound, await Refusal(_panel.Create(Panel.NewService(), plan: "DEV1-L")));
        Assert.Equal(PanelRefusalReason.OperatingSystemUnavailable,
            await Refusal(_panel.Create(Panel.NewService(), image: "c0a86cf5-b6ca-4264-b5da-773b25ac4fd4")));
        // AMP2-C1 is a listed plan, yet with the default image the refusal is
        // OperatingSystemUnavailable, not PackageNotFound.
        Assert.Equal(PanelRefusalReason.OperatingSystemUnavailable, await Refusal(_panel.Create(Panel.NewService(), plan: "AMP2-C1")));
        Assert.Equal(PanelRefusalReason.InvalidName,
            await Refusal(_panel.Create(Panel.NewService()) with { Name = $"test-{held.ServiceId}" }));
    }

    [Fact]
    public async Task CreateRemovesAServerThatWillNotStart()
    {
        var service = Panel.NewService();
        // Only poweron is refused. Create must then delete both the server and its volume, each
        // answered 204, before it reports ProviderRejected.
        _panel.Handler.Answer = request => Answering.Is(request, HttpMethod.Post, "/action", "poweron")
            ? Answering.Json(HttpStatusCode.Forbidden, Denied)
            : null;

        var created = await _panel.Plugin.CreateServerAsync(_panel.Create(service), default);

        Assert.Equal(PanelRefusalReason.ProviderRejected, created.Reason);
        Assert.Contains(_panel.Handler.Log, entry => entry.StartsWith("DELETE /instance/v1/zones/fr-par-1/servers/") && entry.EndsWith("204"));
        Assert.Contains(_panel.Handler.Log, entry => entry.StartsWith("DELETE /instance/v1/zones/fr-par-1/volumes/") && entry.EndsWith("204"));
    }

    [Fact]
    public async Task AServerThatIsNotThereIsRefusedAndAMissingReferenceMakesNoCall()
    {
        // An unknown id is looked up and not found. A reference not in zone/id form is refused
        // without a call, and a null reference lets terminate report AlreadyDone without one, so
        // Assert.Single holds.
        var gone = new PanelService(1, "fr-par-1/0af41dc4-596a-418e-beaa-c71053555956");
        var notFound = PanelActionResult.Refused(PanelRefusalReason.InstanceNotFound);

        Assert.Equal(notFound, await _panel.Plugin.StartServerAsync(_panel.On(gone), default));
        Assert.Equal(notFound, await _panel.Plugin.StopServerAsync(_panel.On(new PanelService(2, "not a reference")), default));
        Assert.Equal(PanelActionResult.AlreadyDone(), await _panel.Plugin.TerminateServerAsync(new(_panel.Connection, new PanelService(3, null)), default));
        Assert.Single(_panel.Handler.Log);
    }

    [Fact]
    public async Task AServerInTransitionIsNotActedOn()
    {
        var service = await _panel.RunningAsync();
        var id = service.ProvisioningRef!.Split('/')[1];
        // Every GET reports the state starting, with the held server's id spliced in. Stop then
        // throws Unsettled rather than returning a result, and no action request is sent.
        _panel.Handler.Answer = request => request.Method == HttpMethod.Get ? Answering.Json(HttpStatusCode.OK,
            """{"server":{"id":"ID","name":"test","commercial_type":"DEV1-S","state":"starting","tags":[],"public_ips":[],"volumes":{}}}""".Replace("ID", id)) : null;

        var error = await Assert.ThrowsAsync<ScalewayApiException>(() => _panel.Plugin.StopServerAsync(_panel.On(service), default));
        Assert.Equal(ScalewayApiFailureKind.Unsettled, error.Kind);
        Assert.All(_panel.Handler.Log, entry => Assert.StartsWith("GET", entry));
        Assert.Null(await _panel.PowerStateAsync(service));
    }

    [Fact]
    public async Task APlanThatIsNotCompatibleIsRefusedAndTheServerKeepsRunning()
    {
        var service = await _panel.RunningAsync();

        // No PATCH and no action request appear, so the running server is never stopped.
        Assert.Equal(PanelActionResult.Refused(PanelRefusalReason.PackageNotFound),
            await _panel.Plugin.ChangePlanAsync(new(_panel.Connection, service, new("AMP2-C1")), default));
        Assert.DoesNotContain(_panel.Handler.Log, entry => entry.StartsWith("PATCH") || entry.Contains("/action"));
    }

    [Fact]
    public async Task AFailedTypeChangeStartsTheServerAgain()
    {
        var service = await _panel.RunningAsync();
        // The PATCH is refused, yet the server ends up Running, so the earlier power-off is
        // undone.
        _panel.Handler.Answer = request => request.Method == HttpMethod.Patch ? Answering.Json(HttpStatusCode.Forbidden, Denied) : null;

        Assert.Equal(PanelActionResult.Refused(PanelRefusalReason.ProviderRejected),
            await _panel.Plugin.ChangePlanAsync(new(_panel.Connection, service, new("DEV1-M")), default));
        Assert.Equal(VirtualServerPowerState.Running, await _panel.PowerStateAsync(service));
    }

    [Fact]
    public async Task AVolumeRefusedAtTerminateIsRemovedByTheNextTerminate()
    {
        var service = await _panel.RunningAsync();
        var terminate = new PanelTerminateContext(_panel.Connection, service);
        // The first terminate throws Unsettled when its volume DELETE gets 403. After Answer is
        // reset, the retry reports AlreadyDone, and its last request is that volume DELETE,
        // answered 204.
        _panel.Handler.Answer = request => Answering.Is(request, HttpMethod.Delete, "/volumes/")
            ? Answering.Json(HttpStatusCode.Forbidden, Denied)
            : null;

        var error = await Assert.ThrowsAsync<ScalewayApiException>(() => _panel.Plugin.TerminateServerAsync(terminate, default));
        _panel.Handler.Answer = _ => null;

        Assert.Equal(ScalewayApiFailureKind.Unsettled, error.Kind);
        Assert.Equal(PanelActionResult.AlreadyDone(), await _panel.Plugin.TerminateServerAsync(terminate, default));
        Assert.Equal("204", _panel.Handler.Log[^1].Split(' ')[^1]);
        Assert.StartsWith("DELETE /instance/v1/zones/fr-par-1/volumes/", _panel.Handler.Log[^1]);
    }
}
