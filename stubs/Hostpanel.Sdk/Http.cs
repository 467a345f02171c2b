// Stand-in for the hosting panel's plug-in SDK (Hostpanel.Sdk), which no registry serves: the
// bounded HTTP exchange a plug-in makes through the panel's client.
namespace Hostpanel.Sdk.Plugins.Http;

/// <summary>Why an exchange gave no usable answer.</summary>
public enum PluginHttpFault
{
    Timeout,
    Unreachable,
    AnswerIsOversized,
    AnswerIsNotFromThePlatform,
}

/// <summary>An exchange that gave no usable answer, and why.</summary>
public sealed class PluginHttpException(PluginHttpFault fault, Exception? inner = null)
    : Exception($"The HTTP exchange failed: {fault}.", inner)
{
    public PluginHttpFault Fault { get; } = fault;
}

/// <summary>Sends and reads within a deadline on the given clock.</summary>
public sealed class PluginHttp(TimeProvider time)
{
    /// <summary>Sends the message and returns once the headers are in.</summary>
    public Task<HttpResponseMessage> SendAsync(
        HttpClient client, HttpRequestMessage message, TimeSpan deadline, CancellationToken ct) =>
        WithinAsync(deadline, ct, token => client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token));

    /// <summary>Reads the body, refusing one past maxBytes.</summary>
    public Task<byte[]> ReadBoundedAsync(
        HttpResponseMessage response, int maxBytes, TimeSpan deadline, CancellationToken ct) =>
        WithinAsync(deadline, ct, async token =>
        {
            await using var stream = await response.Content.ReadAsStreamAsync(token);
            using var body = new MemoryStream();
            var chunk = new byte[16 * 1024];
            int read;
            while ((read = await stream.ReadAsync(chunk, token)) > 0)
            {
                if (body.Length + read > maxBytes)
                {
                    throw new PluginHttpException(PluginHttpFault.AnswerIsOversized);
                }

                body.Write(chunk, 0, read);
            }

            return body.ToArray();
        });

    /// <summary>Refuses a response whose final request address is not on the base address's scheme, host and port.</summary>
    public static void EnsureFinalHost(HttpResponseMessage response, Uri baseAddress)
    {
        var final = response.RequestMessage?.RequestUri;
        if (final is not { IsAbsoluteUri: true }
            || Uri.Compare(final, baseAddress, UriComponents.SchemeAndServer, UriFormat.Unescaped,
                StringComparison.OrdinalIgnoreCase) != 0)
        {
            throw new PluginHttpException(PluginHttpFault.AnswerIsNotFromThePlatform);
        }
    }

    private async Task<T> WithinAsync<T>(TimeSpan deadline, CancellationToken ct, Func<CancellationToken, Task<T>> run)
    {
        using var expiry = new CancellationTokenSource(deadline, time);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, expiry.Token);
        try
        {
            return await run(linked.Token);
        }
        catch (OperationCanceledException error) when (!ct.IsCancellationRequested)
        {
            throw new PluginHttpException(PluginHttpFault.Timeout, error);
        }
        catch (Exception error) when (error is HttpRequestException or IOException)
        {
            throw new PluginHttpException(PluginHttpFault.Unreachable, error);
        }
    }
}
