/*
 * Shared test fixtures. StandIn starts the API from StandInApi.Build on a loopback port picked at
 * start and exposes its host and port. Panel builds ScalewayProvisioningProvider the same way the
 * host program does, but routes its HTTP through Answering, which can fake any answer and records
 * every request. Tests in the collection share one API instance, so each service takes a fresh id
 * from a static counter to keep its servers apart from other tests'.
 */
using System.Net;
using System.Text;
using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.VirtualServers;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.Scaleway.Application;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain;
using ScalewayApi;
using ScalewayHost;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Tests;

/// <summary>The stand-in API on a free loopback port, shared by the tests that run jobs.</summary>
public sealed class StandIn : IAsyncLifetime
{
    /// <summary>
    /// The collection name that tests use to join the shared fixture.
    /// </summary>
    public const string Name = "stand-in API";
    public const string Key = "test-secret-key";
    /// <summary>
    /// The project the API is started with and the one every Panel connection sends; the API checks
    /// the two against each other.
    /// </summary>
    public const string Project = "0a12268b-6ff7-4fac-92e3-1d5afa46921f";
    public const string Ubuntu = "78fbf64b-ea52-4757-bf13-5399d5663560";
    public const string SshKey = "ssh-ed25519 AAAAC3NzaC1lZDI1NTE5AAAAIG9y me@host";

    private WebApplication? _app;

    public string Address { get; private set; } = "";

    public async Task InitializeAsync()
    {
        // Port 0 lets Kestrel take any free port. The bound address is only known in Urls after
        // StartAsync, so Address stays empty until InitializeAsync has run. Single expects exactly
        // one listener.
        _app = StandInApi.Build(["--port", "0", "--secret-key", Key, "--project-id", Project]);
        await _app.StartAsync();
        Address = new Uri(_app.Urls.Single()).Authority;
    }

    /// <summary>
    /// Assumes InitializeAsync ran; otherwise _app is null.
    /// </summary>
    public async Task DisposeAsync() => await _app!.DisposeAsync();
}

[CollectionDefinition(StandIn.Name)]
public sealed class StandInCollection : ICollectionFixture<StandIn>;

/// <summary>Answers a request itself when the answer says so, else hands it on, and logs each.</summary>
public sealed class Answering(HttpMessageHandler? inner = null) : DelegatingHandler(inner ?? new HttpClientHandler())
{
    /// <summary>
    /// The default answer is null, so every request goes on to the inner handler unless a test sets
    /// Answer.
    /// </summary>
    public Func<HttpRequestMessage, HttpResponseMessage?> Answer { get; set; } = _ => null;

    public List<string> Log { get; } = [];

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        // A faked response that has no RequestMessage gets the request it answers. One that
        // already sets its own keeps it, which lets a test fake an answer from another address.
        var response = Answer(request) ?? await base.SendAsync(request, ct);
        response.RequestMessage ??= request;
        // Requests can run concurrently, so entries are added under a lock, each as method, path
        // and status, for example "GET /instance/v1/zones/fr-par-1/servers 200".
        lock (Log)
        {
            Log.Add($"{request.Method} {request.RequestUri!.AbsolutePath} {(int)response.StatusCode}");
        }

        return response;
    }

    public static HttpResponseMessage Json(HttpStatusCode status, string body) =>
        new(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };

    /// <summary>
    /// Matches the method, a substring of the path and, when body is given, a substring of the
    /// request body. The body is read by blocking on Result and needs Content to be present.
    /// </summary>
    public static bool Is(HttpRequestMessage request, HttpMethod method, string pathPart, string? body = null) =>
        request.Method == method && request.RequestUri!.AbsolutePath.Contains(pathPart)
        && (body is null || request.Content!.ReadAsStringAsync().Result.Contains(body));
}

/// <summary>The panel's side of a job: the provider built as the panel builds it, against the stand-in.</summary>
public sealed class Panel
{
    /// <summary>
    /// Static, so service ids stay unique across every Panel and test in the process.
    /// </summary>
    private static int _lastService;

    public Panel(StandIn standIn, string zone = "fr-par-1", string key = StandIn.Key)
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { [ScalewayConfigKeys.Zone] = zone })
            .Build();
        Handler = new Answering(StandInTransport.Handler(standIn.Address));
        Plugin = new ScalewayProvisioningProvider(configuration, NullLogger<ScalewayProvisioningProvider>.Instance,
            new Transport(() => new HttpClient(Handler, disposeHandler: false)), new MemoryStore());
        // The key can be overridden so a test can connect with a wrong one.
        Connection = new PanelServerConnection(ScalewayConnectionDefaults.Host, ScalewayConnectionDefaults.Port, true, key, StandIn.Project);
    }

    public Answering Handler { get; }

    public IVirtualServerListPlugin Plugin { get; }

    public PanelServerConnection Connection { get; }

    public static PanelService NewService() => new(Interlocked.Increment(ref _lastService), null);

    /// <summary>
    /// The server is named after the service, for example service 5 gives "test-5".
    /// </summary>
    public VirtualServerCreateContext Create(PanelService service, string plan = "DEV1-S", string image = StandIn.Ubuntu) =>
        new(Connection, service, $"test-{service.ServiceId}", new VirtualServerPlan(plan, 0, 0, null), image, StandIn.SshKey);

    /// <summary>A running server for a new service, and the service holding its reference; the log starts after it.</summary>
    public async Task<PanelService> RunningAsync()
    {
        var service = NewService();
        var created = await Plugin.CreateServerAsync(Create(service), default);
        Assert.Equal(PanelOperationOutcome.Done, created.Outcome);
        // The log is cleared after the create, so later assertions see only the calls made after
        // it.
        Handler.Log.Clear();
        // Returns a copy of the service holding the new reference, as the panel would keep it.
        return service with { ProvisioningRef = created.Value!.Reference };
    }

    public PanelAccountContext On(PanelService service) => new(Connection, service);

    /// <summary>
    /// Value! assumes the usage call succeeded; a refusal throws here.
    /// </summary>
    public async Task<VirtualServerPowerState?> PowerStateAsync(PanelService service) =>
        (await Plugin.GetServerUsageAsync(On(service), default)).Value!.PowerState;
}

public sealed class Transport(Func<HttpClient> create) : IPanelTransport
{
    public HttpClient CreateClient() => create();
}
