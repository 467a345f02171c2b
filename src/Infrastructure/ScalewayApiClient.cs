/*
 * Wraps the Scaleway endpoints the plugin uses in typed calls that return results. Each public
 * method builds a ScalewayCall from an operation name, a path and an optional query or body, sends
 * it through one shared ScalewaySender, and maps the wire reply to a domain type with
 * ScalewayWireMapper. A failure from the sender is passed back as Fail without mapping anything.
 * List endpoints go through ReadAllAsync, which follows pages until one comes back short. Power
 * and delete operations then poll through ScalewayWaiter, which reads the server through this
 * client's own GetServerAsync.
 */
using System.Globalization;
using Renrelia.Hostpanel.Plugins.Scaleway.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure;

/// <summary>
/// The one place the Scaleway endpoints the plugin uses are called.
/// Every reply is turned into a result the caller can classify.
/// </summary>
internal sealed class ScalewayApiClient : IScalewayApi
{
    /// <summary>
    /// Action names sent in the body of the server action POST that ActAsync builds.
    /// </summary>
    private const string PowerOnAction = "poweron";
    private const string PowerOffAction = "poweroff";
    private const string RebootAction = "reboot";
    /// <summary>
    /// Query argument names; page and per_page always come from PageQuery, so every paged call uses
    /// the same page size.
    /// </summary>
    private const string PageArgument = "page";
    private const string PerPageArgument = "per_page";
    private const string ProjectArgument = "project";
    private const string NameArgument = "name";
    private const string PublicArgument = "public";

    private readonly ScalewaySender _sender;
    private readonly ScalewayWaiter _waiter;
    private readonly string _projectId;

    public ScalewayApiClient(
        HttpClient http,
        ScalewayEndpoint endpoint,
        TimeProvider time,
        ILogger logger,
        ScalewayLimits limits)
    {
        // The waiter is given GetServerAsync, so its polling goes through the same sender, limits
        // and logging as every other call.
        _sender = new ScalewaySender(http, endpoint, logger, limits, time);
        _waiter = new ScalewayWaiter(GetServerAsync, time);
        // Added to list queries and to the create body, so lists and new servers stay within the
        // endpoint's project.
        _projectId = endpoint.ProjectId;
    }

    public async Task<ScalewayResult<ScalewayServer>> GetServerAsync(
        ScalewayServerRef server, CancellationToken ct)
    {
        var call = ScalewayCall.Get(ScalewayOperations.GetServer, ScalewayPaths.Server(server));
        ScalewayResult<ScalewayServerEnvelopeWire> result = await _sender.SendAsync<ScalewayServerEnvelopeWire>(call, ct);

        // The failure is re-wrapped unchanged, and only a successful reply is mapped.
        if (result.Failure is { } failure)
        {
            return ScalewayResult<ScalewayServer>.Fail(failure);
        }

        // The zone comes from the caller's reference and not from the reply.
        return ScalewayResult<ScalewayServer>.Accept(ScalewayWireMapper.ToServer(result.Value.Server, server.Zone));
    }

    public async Task<ScalewayResult<IReadOnlyList<ScalewayServer>>> FindServersByNameAsync(
        string zone, string name, CancellationToken ct)
    {
        // Reads every page, with the project and name filters appended to each page's query.
        ScalewayResult<List<ScalewayServer>> found = await ReadAllAsync<ScalewayServerListWire, ScalewayServer>(
            query => ScalewayCall.Get(
                ScalewayOperations.FindServers,
                ScalewayPaths.Servers(zone),
                [.. query, Pair(ProjectArgument, _projectId), Pair(NameArgument, name)]),
            page => (page.Servers ?? []).Select(wire => ScalewayWireMapper.ToServer(wire, zone)).ToList(),
            ct);

        // Only servers whose Name equals name under ordinal, case-sensitive == are kept. No match
        // gives an empty list as a success, not a failure.
        return found.Failure is { } failure
            ? ScalewayResult<IReadOnlyList<ScalewayServer>>.Fail(failure)
            : ScalewayResult<IReadOnlyList<ScalewayServer>>.Accept(found.Value.Where(server => server.Name == name).ToList());
    }

    public async Task<ScalewayResult<ScalewayPage<ScalewayServer>>> ListServersAsync(
        string zone, string? cursor, CancellationToken ct)
    {
        // A cursor that does not parse throws instead of returning Fail, so a bad cursor surfaces
        // as an exception and no request is sent.
        if (!ScalewayPaging.TryReadPage(cursor, out int page))
        {
            throw new ScalewayApiException(
                ScalewayApiFailureKind.Unexpected,
                "the cursor is not one the plugin issued");
        }

        var call = ScalewayCall.Get(
            ScalewayOperations.ListServers,
            ScalewayPaths.Servers(zone),
            [.. PageQuery(page), Pair(ProjectArgument, _projectId)]);

        ScalewayResult<ScalewayServerListWire> result = await _sender.SendAsync<ScalewayServerListWire>(call, ct);

        if (result.Failure is { } failure)
        {
            return ScalewayResult<ScalewayPage<ScalewayServer>>.Fail(failure);
        }

        var servers = (result.Value.Servers ?? []).Select(wire =>
            ScalewayWireMapper.ToServer(wire, zone)).ToList();

        // Unlike ReadAllAsync, this reads a single page per call. The next cursor is derived from
        // the page number and how many servers came back.
        ScalewayPage<ScalewayServer> listed = new(servers, ScalewayPaging.NextCursor(page, servers.Count));
        return ScalewayResult<ScalewayPage<ScalewayServer>>.Accept(listed);
    }

    public async Task<ScalewayResult<IReadOnlyList<ScalewayPlan>>> ListPlansAsync(
        string zone, CancellationToken ct)
    {
        // First pass: collects each server type name with its availability string, which can be
        // null when the entry has no value.
        ScalewayResult<List<KeyValuePair<string, string>>> availability = await ReadAllAsync<
            ScalewayAvailabilityListWire, KeyValuePair<string, string>>(
            query => ScalewayCall.Get(ScalewayOperations.ListAvailability, ScalewayPaths.ServerTypesAvailability(zone), query),
            page => (page.Servers ?? [])
                .Select(entry => new KeyValuePair<string, string>(
                    entry.Key, entry.Value?.Availability))
                .ToList(),
            ct);

        if (availability.Failure is { } availabilityFailure)
        {
            return ScalewayResult<IReadOnlyList<ScalewayPlan>>.Fail(availabilityFailure);
        }

        // DistinctBy keeps the first entry per name, so a name repeated across pages cannot make
        // ToDictionary throw on a duplicate key.
        Dictionary<string, string?> byName = availability.Value
            .DistinctBy(entry => entry.Key)
            .ToDictionary(entry => entry.Key, entry => entry.Value, StringComparer.Ordinal);

        // Second pass: each type entry is mapped with the availability lookup. Entries without a
        // value become null here and are dropped below.
        ScalewayResult<List<ScalewayPlan>> types = await ReadAllAsync<ScalewayServerTypesWire, ScalewayPlan>(
            query => ScalewayCall.Get(ScalewayOperations.ListServerTypes, ScalewayPaths.ServerTypes(zone), query),
            page => (page.Servers ?? [])
                .Select(entry => entry.Value is null ? null : ScalewayWireMapper.ToPlan(entry.Key, entry.Value, byName))
                .ToList(),
            ct);

        if (types.Failure is { } typesFailure)
        {
            return ScalewayResult<IReadOnlyList<ScalewayPlan>>.Fail(typesFailure);
        }

        // OfType removes the null placeholders, and DistinctBy keeps the first plan per name.
        return ScalewayResult<IReadOnlyList<ScalewayPlan>>.Accept(
            types.Value.OfType<ScalewayPlan>().DistinctBy(plan => plan.Name).ToList());
    }

    public async Task<ScalewayResult<IReadOnlyList<ScalewayImage>>> ListImagesAsync(
        string zone, CancellationToken ct)
    {
        // Asks only for public images and pages through all of them.
        ScalewayResult<List<ScalewayImage>> found = await ReadAllAsync<ScalewayImageListWire, ScalewayImage>(
            query => ScalewayCall.Get(
                ScalewayOperations.ListImages,
                ScalewayPaths.Images(zone),
                [.. query, Pair(PublicArgument, "true")]),
            page => (page.Images ?? []).Select(ScalewayWireMapper.ToImage).ToList(),
            ct);

        // Keeps images marked available and drops repeated ids, keeping the first one seen.
        return found.Failure is { } failure
            ? ScalewayResult<IReadOnlyList<ScalewayImage>>.Fail(failure)
            : ScalewayResult<IReadOnlyList<ScalewayImage>>.Accept(
                found.Value.Where(image => image.IsAvailable).DistinctBy(image => image.Id).ToList());
    }

    public async Task<ScalewayResult<ScalewayImage>> GetImageAsync(
        string zone, string imageId, CancellationToken ct)
    {
        var call = ScalewayCall.Get(ScalewayOperations.GetImage, ScalewayPaths.Image(zone, imageId));
        ScalewayResult<ScalewayImageEnvelopeWire> result = await _sender.SendAsync<ScalewayImageEnvelopeWire>(call, ct);

        return result.Failure is { } failure
            ? ScalewayResult<ScalewayImage>.Fail(failure)
            : ScalewayResult<ScalewayImage>.Accept(ScalewayWireMapper.ToImage(result.Value.Image));
    }

    public async Task<ScalewayResult<IReadOnlyList<string>>> ListCompatibleTypesAsync(
        ScalewayServerRef server, CancellationToken ct)
    {
        var call = ScalewayCall.Get(ScalewayOperations.ListCompatibleTypes, ScalewayPaths.CompatibleTypes(server));
        ScalewayResult<ScalewayCompatibleTypesWire> result = await _sender.SendAsync<ScalewayCompatibleTypesWire>(call, ct);

        // A reply without a compatible types list becomes an empty list rather than null.
        return result.Failure is { } failure
            ? ScalewayResult<IReadOnlyList<string>>.Fail(failure)
            : ScalewayResult<IReadOnlyList<string>>.Accept(result.Value.CompatibleTypes ?? []);
    }

    public async Task<ScalewayResult<ScalewayServer>> CreateServerAsync(
        ScalewayNewServer server, CancellationToken ct)
    {
        // Tags the new server with its service and with the caller's authorized key tag.
        List<string> tags =
        [
            ScalewayTags.ForService(server.ServiceId),
            server.AuthorizedKeyTag,
        ];

        // The server is created in the endpoint's project with a dynamic IP requested.
        ScalewayCreateServerWire body = new(
            server.Name,
            server.CommercialType,
            server.ImageId,
            _projectId,
            tags,
            DynamicIpRequired: true);

        var call = ScalewayCall.Post(
            ScalewayOperations.CreateServer, ScalewayPaths.Servers(server.Zone), body);

        ScalewayResult<ScalewayServerEnvelopeWire> result = await _sender.SendAsync<ScalewayServerEnvelopeWire>(call, ct);

        return result.Failure is { } failure
            ? ScalewayResult<ScalewayServer>.Fail(failure)
            : ScalewayResult<ScalewayServer>.Accept(
                ScalewayWireMapper.ToServer(result.Value.Server, server.Zone));
    }

    public async Task<ScalewayResult<ScalewayServer>> PowerOnAsync(
        ScalewayServerRef server, CancellationToken ct)
    {
        // If the power-on request fails, it returns at once and no polling happens.
        ScalewayResult action = await ActAsync(server, ScalewayOperations.PowerOn, PowerOnAction, ct);

        if (action.Failure is { } failure)
        {
            return ScalewayResult<ScalewayServer>.Fail(failure);
        }

        // Polls until the server reports Running, within the CreateWait limit. The waiter returns
        // a server rather than a result, so a success here carries the server as last read.
        ScalewayServer booted = await _waiter.WaitForAsync(
            server, ScalewayOperations.PowerOn, ScalewayServerState.Running, ScalewayPolling.CreateWait, ct);

        return ScalewayResult<ScalewayServer>.Accept(booted);
    }

    public async Task<ScalewayResult> PowerOffAsync(ScalewayServerRef server, CancellationToken ct)
    {
        ScalewayResult action = await ActAsync(server, ScalewayOperations.PowerOff, PowerOffAction, ct);

        if (action.Failure is not null)
        {
            return action;
        }

        // Polls until Stopped within ChangeWait. The polled server is discarded because this
        // method returns no value.
        await _waiter.WaitForAsync(
            server, ScalewayOperations.PowerOff, ScalewayServerState.Stopped, ScalewayPolling.ChangeWait, ct);

        return ScalewayResult.Accept();
    }

    /// <summary>
    /// Reboot only sends the action and does not wait for any state.
    /// </summary>
    public Task<ScalewayResult> RebootAsync(ScalewayServerRef server, CancellationToken ct)
        => ActAsync(server, ScalewayOperations.Reboot, RebootAction, ct);

    public Task<ScalewayResult> ChangeTypeAsync(
        ScalewayServerRef server, string commercialType, CancellationToken ct)
    {
        // PATCHes the server with the new commercial type; nothing here checks the power state or
        // waits afterwards.
        var call = ScalewayCall.Patch(
            ScalewayOperations.ChangeType, ScalewayPaths.Server(server), new ScalewayChangeTypeWire(commercialType));

        return _sender.SendAsync(call, ct);
    }

    public async Task<ScalewayResult> DeleteServerAsync(
        ScalewayServerRef server, CancellationToken ct)
    {
        var call = ScalewayCall.Delete(ScalewayOperations.DeleteServer, ScalewayPaths.Server(server));
        ScalewayResult result = await _sender.SendAsync(call, ct);

        // A failed delete returns without polling.
        if (result.Failure is not null)
        {
            return result;
        }

        // Success is reported only after the waiter sees the server gone, within ChangeWait.
        await _waiter.WaitUntilGoneAsync(server, ScalewayOperations.DeleteServer, ScalewayPolling.ChangeWait, ct);

        return ScalewayResult.Accept();
    }

    public Task<ScalewayResult> DeleteVolumeAsync(
        string zone, ScalewayVolume volume, CancellationToken ct)
    {
        // The volume kind picks the path. A kind not listed throws before any request is sent.
        var call = ScalewayCall.Delete(
            ScalewayOperations.DeleteVolume,
            volume.Kind switch
            {
                ScalewayVolumeKind.Instance => ScalewayPaths.InstanceVolume(zone, volume.Id),
                ScalewayVolumeKind.Block => ScalewayPaths.BlockVolume(zone, volume.Id),

                _ => throw new InvalidOperationException(
                    "The volume kind is a value this code does not handle.")
            });

        return _sender.SendAsync(call, ct);
    }

    /// <summary>
    /// Shared by power on, power off and reboot: a POST of the action name to the server's action
    /// path.
    /// </summary>
    private Task<ScalewayResult> ActAsync(
        ScalewayServerRef server, string operation, string action, CancellationToken ct)
    {
        var call = ScalewayCall.Post(
            operation, ScalewayPaths.ServerAction(server), new ScalewayActionWire(action));

        return _sender.SendAsync(call, ct);
    }

    private static KeyValuePair<string, string> Pair(string name, string value) => new(name, value);

    /// <summary>
    /// Invariant culture keeps the numbers as plain ASCII digits whatever the host culture is.
    /// </summary>
    private static List<KeyValuePair<string, string>> PageQuery(int page) =>
        [
            Pair(PageArgument, page.ToString(CultureInfo.InvariantCulture)),
            Pair(PerPageArgument, ScalewayPaging.PageSize.ToString(CultureInfo.InvariantCulture)),
        ];

    /// <summary>
    /// Sends one request per page and concatenates the mapped items. A failure on any page discards
    /// what was gathered and returns that failure.
    /// </summary>
    private async Task<ScalewayResult<List<TItem>>> ReadAllAsync<TWire, TItem>(
        Func<List<KeyValuePair<string, string>>, ScalewayCall> callFor,
        Func<TWire, IReadOnlyList<TItem>> itemsOf,
        CancellationToken ct)
        where TWire : class
    {
        List<TItem> items = [];

        for (int page = ScalewayPaging.FirstPage; page <= ScalewayPaging.MaxPages; page++)
        {
            ScalewayResult<TWire> result = await _sender.SendAsync<TWire>(callFor(PageQuery(page)), ct);

            if (result.Failure is { } failure)
            {
                return ScalewayResult<List<TItem>>.Fail(failure);
            }

            IReadOnlyList<TItem> batch = itemsOf(result.Value);
            items.AddRange(batch);

            // A page shorter than PageSize is taken as the last one. For example, with a page size
            // of 100 and 250 items, pages return 100, 100 and 50, and the loop stops after the
            // third. With exactly 200 items, a third, empty page is requested before stopping.
            if (batch.Count < ScalewayPaging.PageSize)
            {
                return ScalewayResult<List<TItem>>.Accept(items);
            }
        }

        // Reached only when every page up to MaxPages came back full, so the list is treated as
        // longer than the plugin will follow.
        throw new ScalewayApiException(
            ScalewayApiFailureKind.Unexpected,
            "the list has more pages than the plugin follows");
    }
}
