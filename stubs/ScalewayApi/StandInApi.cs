// Stand-in for Scaleway's Instance and Block APIs, which can't be had here: it serves over HTTPS on
// 127.0.0.1, with a self-signed certificate made at start, the calls the plug-in's ScalewayApiClient
// makes. Servers and volumes live in memory; the types and images come from catalogue.json.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ScalewayApi;

/// <summary>Builds the stand-in from its settings: --port, --secret-key and --project-id.</summary>
public static class StandInApi
{
    private const string Instance = "/instance/v1/zones/{zone}";

    internal static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var port = builder.Configuration.GetValue("port", 8443);
        var key = builder.Configuration["secret-key"] ?? throw new ArgumentException("--secret-key is missing");
        var project = builder.Configuration["project-id"] ?? throw new ArgumentException("--project-id is missing");
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(kestrel =>
            kestrel.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(SelfSigned())));
        builder.Services.ConfigureHttpJsonOptions(json => json.SerializerOptions.PropertyNamingPolicy = Json.PropertyNamingPolicy);

        var catalogue = JsonSerializer.Deserialize<Catalogue>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalogue.json")), Json)!;
        var state = new StandInState(project, catalogue);
        var app = builder.Build();

        app.Use(async (context, next) =>
        {
            var refusal = context.Request.Headers["X-Auth-Token"] != key
                ? Error(401, "denied_authentication", "the secret key is not valid")
                : context.Request.Query.TryGetValue("project", out var asked) && asked != project
                    ? Error(403, "permissions_denied", "the key has no access to that project")
                    : null;
            await (refusal?.ExecuteAsync(context) ?? next(context));
        });

        app.MapGet(Instance + "/servers", (string zone, HttpRequest request) => state.List(zone, request));
        app.MapPost(Instance + "/servers", (string zone, NewServer body) => state.Create(zone, body));
        app.MapGet(Instance + "/servers/{id}", (string zone, string id) => state.Get(zone, id));
        app.MapPatch(Instance + "/servers/{id}", (string zone, string id, TypeChange body) =>
            state.ChangeType(zone, id, body.CommercialType));
        app.MapDelete(Instance + "/servers/{id}", (string zone, string id) => state.Delete(zone, id));
        app.MapPost(Instance + "/servers/{id}/action", (string zone, string id, ServerAction body) =>
            state.Act(zone, id, body.Action));
        app.MapGet(Instance + "/servers/{id}/compatible-types", (string zone, string id) =>
            state.CompatibleTypes(zone, id));
        app.MapGet(Instance + "/products/servers", (HttpRequest request) =>
            Results.Ok(new { servers = Page(catalogue.Types, request).ToDictionary() }));
        app.MapGet(Instance + "/products/servers/availability", (HttpRequest request) =>
            Results.Ok(new { servers = Page(catalogue.Types, request).ToDictionary(type => type.Key, type => new { availability = type.Value.Availability }) }));
        app.MapGet(Instance + "/images", (HttpRequest request) => Results.Ok(new { images = Page(catalogue.Images, request) }));
        app.MapGet(Instance + "/images/{id}", (string id) =>
            catalogue.Images.Find(image => image.Id == id) is { } image ? Results.Ok(new { image }) : Missing("instance_image", id));
        app.MapDelete(Instance + "/volumes/{id}", (string zone, string id) => state.DeleteVolume(zone, id, block: false));
        app.MapDelete("/block/v1/zones/{zone}/volumes/{id}", (string zone, string id) => state.DeleteVolume(zone, id, block: true));
        app.MapFallback(() => Error(404, "not_found", "there is nothing at this path"));
        return app;
    }

    /// <summary>The page the request asks for, 50 a page unless it says otherwise, 100 at most.</summary>
    internal static List<T> Page<T>(IEnumerable<T> items, HttpRequest request)
    {
        var page = int.TryParse(request.Query["page"], out var asked) && asked > 0 ? asked : 1;
        var size = int.TryParse(request.Query["per_page"], out var per) && per > 0 ? Math.Min(per, 100) : 50;
        return items.Skip((page - 1) * size).Take(size).ToList();
    }

    internal static IResult Error(int status, string type, string message) =>
        Results.Json(new { type, message }, Json, statusCode: status);

    internal static IResult Missing(string resource, string id) =>
        Results.Json(new { type = "unknown_resource", message = $"{resource} {id} does not exist", resource, resource_id = id },
            Json, statusCode: 404);

    private static X509Certificate2 SelfSigned()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256);
        using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(30));
        return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pkcs12), null);
    }
}

/// <summary>The project's servers and volumes, changed one request at a time.</summary>
internal sealed class StandInState(string project, Catalogue catalogue)
{
    private const string Stopped = "stopped";
    private const string Running = "running";
    private const string BlockType = "sbs_volume";

    private readonly object _gate = new();
    private readonly Dictionary<string, Server> _servers = [];
    private readonly Dictionary<string, Volume> _volumes = [];
    private int _addresses;

    public IResult List(string zone, HttpRequest request)
    {
        string? name = request.Query["name"];
        lock (_gate)
        {
            var servers = _servers.Values.Where(server => server.Zone == zone && (name is null || server.Name.Contains(name)));
            return Results.Ok(new { servers = StandInApi.Page(servers, request) });
        }
    }

    public IResult Get(string zone, string id)
    {
        lock (_gate)
        {
            return Find(zone, id) is { } server ? Results.Ok(new { server }) : StandInApi.Missing("instance_server", id);
        }
    }

    public IResult Create(string zone, NewServer body)
    {
        if (body.Project != project)
        {
            return StandInApi.Error(403, "permissions_denied", "the key has no access to that project");
        }

        if (!catalogue.Types.TryGetValue(body.CommercialType, out var type))
        {
            return StandInApi.Error(400, "invalid_arguments", $"{body.CommercialType} is not a commercial type");
        }

        if (type.Availability == "shortage")
        {
            return StandInApi.Error(400, "out_of_stock", $"{body.CommercialType} is out of stock");
        }

        if (catalogue.Images.Find(image => image.Id == body.Image) is not { } image)
        {
            return StandInApi.Missing("instance_image", body.Image);
        }

        lock (_gate)
        {
            var server = new Server(Guid.NewGuid().ToString(), body.Name, zone)
            {
                CommercialType = body.CommercialType,
                Tags = body.Tags ?? [],
                DynamicIpRequired = body.DynamicIpRequired,
            };
            var root = new Volume(Guid.NewGuid().ToString(), image.RootVolume.VolumeType, zone) { ServerId = server.Id };
            server.Volumes["0"] = root;
            _volumes[root.Id] = root;
            _servers[server.Id] = server;
            return Results.Json(new { server }, StandInApi.Json, statusCode: 201);
        }
    }

    public IResult Act(string zone, string id, string action)
    {
        lock (_gate)
        {
            if (Find(zone, id) is not { } server)
            {
                return StandInApi.Missing("instance_server", id);
            }

            // Each allowed action switches the state at once, and any other action, such as reboot
            // while stopped, gets 400. With Scaleway, power actions run as asynchronous tasks, and
            // the server passes through transitional states such as starting and stopping before
            // it settles.
            switch (action, server.State)
            {
                case ("poweron", Stopped):
                    server.State = Running;
                    if (server.DynamicIpRequired)
                    {
                        // Addresses are made locally by a counter that wraps: the nth address ends
                        // in n mod 254 + 1. The first is .1, the 254th is .254 and the 255th is .1
                        // again, so addresses repeat after 254 power-ons.
                        server.PublicIps.Add(new Ip($"203.0.113.{_addresses++ % 254 + 1}", "inet"));
                    }

                    break;
                case ("poweroff", Running):
                    server.State = Stopped;
                    server.PublicIps.Clear();
                    break;
                case ("reboot", Running):
                    break;
                default:
                    return StandInApi.Error(400, "invalid_request_error", $"{action} is not allowed while the server is {server.State}");
            }

            return Results.Json(new { task = new { id = Guid.NewGuid(), description = action, status = "pending" } },
                StandInApi.Json, statusCode: 202);
        }
    }

    public IResult ChangeType(string zone, string id, string commercialType)
    {
        lock (_gate)
        {
            if (Find(zone, id) is not { } server)
            {
                return StandInApi.Missing("instance_server", id);
            }

            if (server.State != Stopped)
            {
                return StandInApi.Error(400, "invalid_request_error", "the server must be stopped to change its type");
            }

            if (!Compatible(server).Contains(commercialType))
            {
                return StandInApi.Error(400, "invalid_arguments", $"{commercialType} is not compatible with the server");
            }

            server.CommercialType = commercialType;
            return Results.Ok(new { server });
        }
    }

    public IResult CompatibleTypes(string zone, string id)
    {
        lock (_gate)
        {
            return Find(zone, id) is { } server
                ? Results.Ok(new { compatible_types = Compatible(server) })
                : StandInApi.Missing("instance_server", id);
        }
    }

    public IResult Delete(string zone, string id)
    {
        lock (_gate)
        {
            if (Find(zone, id) is not { } server)
            {
                return StandInApi.Missing("instance_server", id);
            }

            if (server.State != Stopped)
            {
                return StandInApi.Error(400, "invalid_request_error", "the server must be stopped to be deleted");
            }

            // The volumes stay, detached, until they are deleted themselves.
            _servers.Remove(id);
            foreach (var volume in server.Volumes.Values)
            {
                volume.ServerId = null;
            }

            return Results.NoContent();
        }
    }

    public IResult DeleteVolume(string zone, string id, bool block)
    {
        lock (_gate)
        {
            if (!_volumes.TryGetValue(id, out var volume) || volume.Zone != zone || (volume.VolumeType == BlockType) != block)
            {
                return StandInApi.Missing(block ? "volume" : "instance_volume", id);
            }

            if (volume.ServerId is not null)
            {
                return StandInApi.Error(400, "invalid_request_error", "the volume is attached to a server");
            }

            _volumes.Remove(id);
            return Results.NoContent();
        }
    }

    /// <summary>The catalogue's other types of the server's arch.</summary>
    private List<string> Compatible(Server server) =>
        catalogue.Types
            .Where(type => type.Key != server.CommercialType && type.Value.Arch == catalogue.Types[server.CommercialType].Arch)
            .Select(type => type.Key)
            .ToList();

    private Server? Find(string zone, string id) =>
        _servers.TryGetValue(id, out var server) && server.Zone == zone ? server : null;
}

internal sealed record Catalogue(Dictionary<string, ServerType> Types, List<Image> Images);

internal sealed record ServerType(int Ncpus, long Ram, string Arch, bool EndOfService, VolumesConstraint VolumesConstraint, string Availability);

internal sealed record VolumesConstraint(long MinSize, long MaxSize);

internal sealed record Image(string Id, string Name, string Arch, string State, RootVolume RootVolume);

internal sealed record RootVolume(string VolumeType);

internal sealed record Ip(string Address, string Family);

internal sealed record NewServer(string Name, string CommercialType, string Image, string Project, List<string>? Tags, bool DynamicIpRequired);

internal sealed record ServerAction(string Action);

internal sealed record TypeChange(string CommercialType);

internal sealed class Volume(string id, string volumeType, string zone)
{
    public string Id { get; } = id;

    public string VolumeType { get; } = volumeType;

    [JsonIgnore]
    public string Zone { get; } = zone;

    [JsonIgnore]
    public string? ServerId { get; set; }
}

internal sealed class Server(string id, string name, string zone)
{
    public string Id { get; } = id;

    public string Name { get; } = name;

    public string Zone { get; } = zone;

    public required string CommercialType { get; set; }

    public string State { get; set; } = "stopped";

    public required List<string> Tags { get; init; }

    public bool DynamicIpRequired { get; init; }

    public List<Ip> PublicIps { get; } = [];

    public Dictionary<string, Volume> Volumes { get; } = [];
}
