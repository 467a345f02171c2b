/*
 * Tests ScalewayEndpoint and ScalewayApiClient against faked HTTP answers. It checks which
 * connection settings give an endpoint and how request addresses and queries are built. It checks
 * how error answers become failure values or ScalewayApiException kinds. It also checks that
 * redirects, answers from other addresses, oversized bodies, overrun deadlines and power-ons that
 * never finish are refused. Time-dependent cases run on FakeTimeProvider, moved forward by
 * Advancing, so waits of minutes finish at once.
 */
using System.Net;
using Hostpanel.Sdk.Plugins.Provisioning;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Time.Testing;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure;
using Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Configuration;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Tests;

/// <summary>The endpoint, the sender's reading of answers and the waiter, through the API client.</summary>
public sealed class InfrastructureTests
{
    private const string ServerId = "2593538e-d7fb-4b2a-b664-b7d1e919b064";

    /// <summary>
    /// A connection the endpoint accepts; each Unusable case breaks exactly one of its fields.
    /// </summary>
    private static readonly PanelServerConnection Connection =
        new("api.scaleway.com", 443, true, "secret", StandIn.Project);

    private static readonly ScalewayServerRef Server = new("fr-par-1", ServerId);

    /// <summary>
    /// One broken field each: plain HTTP, a blank key, a key containing CR LF, an uppercase project
    /// id, a host that only starts with the API host, and a port other than 443.
    /// </summary>
    public static TheoryData<PanelServerConnection> Unusable => new()
    {
        Connection with { UseSsl = false },
        Connection with { ApiToken = " " },
        Connection with { ApiToken = "sec\r\nret" },
        Connection with { AccountId = "0A12268B-6FF7-4FAC-92E3-1D5AFA46921F" },
        Connection with { Hostname = "api.scaleway.com.example" },
        Connection with { Port = 8443 },
    };

    [Theory]
    [MemberData(nameof(Unusable))]
    public void AConnectionThatIsNotTheApiWithAUsableKeyIsRefused(PanelServerConnection connection) =>
        Assert.Null(ScalewayEndpoint.TryCreate(connection));

    [Fact]
    public void TheEndpointTakesTheApiHostInAnyCaseAndEscapesTheQuery()
    {
        // The host is compared without regard to case, a null port is accepted, and spaces around
        // the project id are trimmed.
        var endpoint = ScalewayEndpoint.TryCreate(Connection with { Hostname = "API.Scaleway.com", Port = null, AccountId = $" {StandIn.Project} " });

        Assert.Equal(StandIn.Project, endpoint!.ProjectId);
        // Query values are percent-escaped: a space becomes %20, & becomes %26 and = becomes %3D,
        // so one value cannot add parameters.
        Assert.Equal("https://api.scaleway.com/instance/v1/zones/fr-par-1/servers?name=a%20b%26c%3Dd&page=1",
            endpoint.Resolve("/instance/v1/zones/fr-par-1/servers", [new("name", "a b&c=d"), new("page", "1")]).AbsoluteUri);
    }

    [Fact]
    public async Task ATypedRefusalIsAFailureValue()
    {
        // A 404 typed unknown_resource is a known failure, so it comes back in Failure instead of
        // being thrown.
        var client = Client(_ => Answering.Json(HttpStatusCode.NotFound, """{"type":"unknown_resource"}"""));

        Assert.Equal(ScalewayFailure.NotFound, (await client.GetServerAsync(Server, default)).Failure);
    }

    /// <summary>
    /// The kind follows the status when no rule fits. A 400 is Unexpected, a 429 is RateLimited
    /// even with a non-JSON body, and a 503 is ServerError whatever its type.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.BadRequest, """{"type":"invalid_arguments"}""", ScalewayApiFailureKind.Unexpected)]
    [InlineData(HttpStatusCode.TooManyRequests, "slow down", ScalewayApiFailureKind.RateLimited)]
    [InlineData(HttpStatusCode.ServiceUnavailable, """{"type":"not_found"}""", ScalewayApiFailureKind.ServerError)]
    public async Task AnAnswerNoRuleKnowsIsAnException(HttpStatusCode status, string body, ScalewayApiFailureKind kind)
    {
        var client = Client(_ => Answering.Json(status, body));

        Assert.Equal(kind, (await Assert.ThrowsAsync<ScalewayApiException>(() => client.GetServerAsync(Server, default))).Kind);
    }

    [Fact]
    public async Task ARedirectAnAnswerFromElsewhereAndAnOversizedAnswerAreRefused()
    {
        var redirect = Client(_ => new HttpResponseMessage(HttpStatusCode.Found) { Headers = { Location = new("https://example.com/") } });
        var elsewhere = Client(_ => new HttpResponseMessage(HttpStatusCode.OK) { RequestMessage = new(HttpMethod.Get, "https://example.com/") });
        // 200 spaces before the JSON put the body past the 100-byte cap, although the JSON itself
        // is small.
        var oversized = Client(_ => Answering.Json(HttpStatusCode.OK, new string(' ', 200) + """{"server":null}"""), maxBodyBytes: 100);

        Assert.Contains("redirect", (await Assert.ThrowsAsync<ScalewayApiException>(() => redirect.GetServerAsync(Server, default))).Message);
        Assert.Contains("address", (await Assert.ThrowsAsync<ScalewayApiException>(() => elsewhere.GetServerAsync(Server, default))).Message);
        Assert.Contains("larger", (await Assert.ThrowsAsync<ScalewayApiException>(() => oversized.GetServerAsync(Server, default))).Message);
    }

    [Fact]
    public async Task ACallPastItsDeadlineTimesOut()
    {
        var time = new FakeTimeProvider();
        // The null answer passes every request on to Silent, which never replies. Only the
        // 30-second call limit set in Client can end the call, once Advancing moves fake time past
        // it.
        var client = Client(_ => null, time, inner: new Silent());

        var error = await Assert.ThrowsAsync<ScalewayApiException>(() => Advancing(time, client.GetServerAsync(Server, default)));

        Assert.Equal(ScalewayApiFailureKind.TimedOut, error.Kind);
    }

    [Fact]
    public async Task APowerOnThatNeverReachesRunningEndsUnsettledOnceThePatienceHasPassed()
    {
        var time = new FakeTimeProvider();
        var start = time.GetUtcNow();
        // The POST is accepted, but every GET reports the server as stopped, so the wait never
        // sees it running.
        var client = Client(request => request.Method == HttpMethod.Post
            ? new HttpResponseMessage(HttpStatusCode.Accepted)
            : Answering.Json(HttpStatusCode.OK,
                """{"server":{"id":"ID","name":"web","commercial_type":"DEV1-S","state":"stopped","tags":[],"public_ips":[],"volumes":{}}}"""
                    .Replace("ID", ServerId)), time);

        var error = await Assert.ThrowsAsync<ScalewayApiException>(() => Advancing(time, client.PowerOnAsync(Server, default)));

        Assert.Equal(ScalewayApiFailureKind.Unsettled, error.Kind);
        // At least CreateWait of fake time has passed, which shows the client waited out its full
        // patience before giving up.
        Assert.True(time.GetUtcNow() - start >= ScalewayPolling.CreateWait);
    }

    /// <summary>
    /// Defaults: system time, a 1 &lt;&lt; 20 = 1048576-byte body cap and a 30-second call limit.
    /// The endpoint comes from Connection, which is assumed valid.
    /// </summary>
    private static ScalewayApiClient Client(
        Func<HttpRequestMessage, HttpResponseMessage?> answer, TimeProvider? time = null, int maxBodyBytes = 1 << 20,
        HttpMessageHandler? inner = null) =>
        new(new HttpClient(new Answering(inner) { Answer = answer }), ScalewayEndpoint.TryCreate(Connection)!,
            time ?? TimeProvider.System, NullLogger.Instance, new ScalewayLimits(TimeSpan.FromSeconds(30), maxBodyBytes));

    /// <summary>Moves the fake clock on, one polling interval at a time, until the call ends.</summary>
    private static async Task<T> Advancing<T>(FakeTimeProvider time, Task<T> call)
    {
        // The short real delay gives the client's continuation time to run and register its next
        // timer before the fake clock moves. The loop stops as soon as the call has finished,
        // either way.
        while (!call.IsCompleted)
        {
            await Task.Delay(5);
            time.Advance(ScalewayPolling.Interval);
        }

        return await call;
    }

    /// <summary>A platform that never answers.</summary>
    private sealed class Silent : HttpMessageHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // An infinite delay ends only when ct is cancelled, which throws; the line after it
            // runs only if the delay ends some other way.
            await Task.Delay(Timeout.Infinite, ct);
            throw new InvalidOperationException("a delay without end ended");
        }
    }
}
