// The panel's part for trying the plug-in here: the transport and the store a panel hands it.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins.Store;

namespace ScalewayHost;

/// <summary>
/// Keeps every address as the plug-in wrote it but dials each connection to the given host:port,
/// and takes the certificate it is shown there, which is the stand-in API's self-signed one.
/// </summary>
public sealed class StandInTransport(string address) : IPanelTransport
{
    public HttpClient CreateClient() => new(Handler(address));

    public static SocketsHttpHandler Handler(string address)
    {
        var colon = address.LastIndexOf(':');
        var dialled = new DnsEndPoint(address[..colon], int.Parse(address[(colon + 1)..]));
        return new SocketsHttpHandler
        {
            ConnectCallback = async (_, ct) =>
            {
                var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                try
                {
                    await socket.ConnectAsync(dialled, ct);
                    return new NetworkStream(socket, ownsSocket: true);
                }
                catch
                {
                    socket.Dispose();
                    throw;
                }
            },
            SslOptions = { RemoteCertificateValidationCallback = (_, _, _, _) => true },
        };
    }
}

/// <summary>The panel's store, kept in memory for one run.</summary>
public sealed class MemoryStore : IPluginStore
{
    private readonly ConcurrentDictionary<string, string> _values = new();

    public Task<string?> GetAsync(string key, CancellationToken ct) => Task.FromResult(_values.GetValueOrDefault(key));

    public Task SetAsync(string key, string value, CancellationToken ct)
    {
        _values[key] = value;
        return Task.CompletedTask;
    }

    public Task RemoveAsync(string key, CancellationToken ct)
    {
        _values.TryRemove(key, out _);
        return Task.CompletedTask;
    }
}
