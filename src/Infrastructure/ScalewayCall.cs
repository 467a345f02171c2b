using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Configuration;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure;

/// <summary>
/// One Scaleway call in the form the client knows: an HTTP method, an operation name used in errors and
/// logs, the path below the account prefix, the query and an optional JSON body. Holding the call rather
/// than assembling straight away is what lets any transport meet the platform.
/// </summary>
internal sealed record ScalewayCall(
    HttpMethod Method,
    string Operation,
    string Path,
    IReadOnlyList<KeyValuePair<string, string>> Query,
    string? Body)
{
    /// <summary>A call with no body.</summary>
    public static ScalewayCall Get(string operation, string path, IReadOnlyList<KeyValuePair<string, string>>? query = null)
        => new(HttpMethod.Get, operation, path, query ?? System.Array.Empty<KeyValuePair<string, string>>(), Body: null);

    /// <summary>A call whose body is the given wire payload, sent as JSON.</summary>
    public static ScalewayCall Post<TBody>(string operation, string path, TBody body)
        where TBody : class => new(
            HttpMethod.Post,
            operation,
            path,
            System.Array.Empty<KeyValuePair<string, string>>(),
            Serialize(body));

    /// <summary>A call whose body is the given wire payload, sent as JSON.</summary>
    public static ScalewayCall Patch<TBody>(string operation, string path, TBody body)
        where TBody : class => new(
            HttpMethod.Patch,
            operation,
            path,
            System.Array.Empty<KeyValuePair<string, string>>(),
            Serialize(body));

    /// <summary>A call with no body, for a delete.</summary>
    public static ScalewayCall Delete(string operation, string path)
        => new(HttpMethod.Delete, operation, path, System.Array.Empty<KeyValuePair<string, string>>(), Body: null);

    // The payload is a wire DTO, never the domain request itself: the JSON the platform receives follows
    // the DTO's serialisation attributes. It is written with the same options the client reads with.
    private static string Serialize<TWire>(TWire wire)
        where TWire : class => JsonSerializer.Serialize(wire, ScalewayJson.Options);
}
