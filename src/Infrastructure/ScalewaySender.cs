using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Dtos;
using Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Configuration;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure;

/// <summary>
/// The one path every call the client makes takes on its way to the platform. Each part sits in a type
/// meant for it alone: the endpoint resolves the address and the identity, the http the transport and its
/// limits, and the json the two directions of the wire.
///
/// It does not dispose the transport it is given; that belongs to whoever built it.
/// </summary>
internal sealed class ScalewaySender
{
    private const string JsonMediaType = "application/json";

    private readonly HttpClient _client;
    private readonly PluginHttp _http;
    private readonly ScalewayEndpoint _endpoint;
    private readonly ILogger _logger;
    private readonly ScalewayLimits _limits;

    /// <param name="http">The transport through which every call travels.</param>
    /// <param name="endpoint">The distinct base address, the account prefix and the secret key.</param>
    /// <param name="logger">Where a refusal worth keeping is written down, so an operator can find it later.</param>
    /// <param name="limits">How long a call waits and the most that is read of the answer.</param>
    /// <param name="time">The clock the deadline is measured against.</param>
    public ScalewaySender(HttpClient http, ScalewayEndpoint endpoint, ILogger logger, ScalewayLimits limits, TimeProvider time)
    {
        _client = http;
        // The sender builds its own PluginHttp on the given clock, so deadlines follow that
        // TimeProvider rather than the wall clock.
        _http = new PluginHttp(time);
        _endpoint = endpoint;
        _logger = logger;
        _limits = limits;
    }

    /// <summary>
    /// Sends a call to which the platform has nothing to say, and judges the answer by its status alone. A
    /// call that succeeds carries no report an answer could be read out of, so none is read.
    /// </summary>
    public async Task<ScalewayResult> SendAsync(ScalewayCall call, CancellationToken ct)
    {
        var result = await ExchangeAsync(call, ct);

        // Only the failure is looked at; a success body has already been read under the cap and is
        // then dropped.
        return result.Failure is { } failure ? ScalewayResult.Fail(failure) : ScalewayResult.Accept();
    }

    /// <summary>
    /// Sends a call whose answer is a JSON report and reads it into the wire shape the caller asked for,
    /// which is why the asker names the shape rather than leaving it to be derived from the reply. The
    /// answer is read after it has been accepted, never while the call is still being judged.
    /// </summary>
    public async Task<ScalewayResult<TWire>> SendAsync<TWire>(ScalewayCall call, CancellationToken ct)
        where TWire : class
    {
        var result = await ExchangeAsync(call, ct);

        // Read runs only on an accepted reply and may itself throw, so a success status can still
        // end in an exception.
        return result.Failure is { } failure
            ? ScalewayResult<TWire>.Fail(failure)
            : ScalewayResult<TWire>.Accept(Read<TWire>(call, result.Value));
    }

    // The type a refusal's body names, or null when the body is not a report that can be read.
    private static string? ReadErrorType(string text)
    {
        // A body that cannot be parsed is treated as one carrying no report at all.
        try
        {
            // A body that is literally JSON null deserializes to null, and the type is then null
            // too.
            return JsonSerializer.Deserialize<ScalewayErrorWire>(text, ScalewayJson.Options)?.Type;
        }
        catch (JsonException)
        {
            // The type then reaches ScalewayErrors.Classify as null, and the status is all it has
            // to go on.
            return null;
        }
    }

    // What the platform wrote, read into the shape the caller asked for. A body that cannot be read, or
    // one reading to nothing, is not the answer the call is owed: the status accepted it as a success,
    // so the client failing to read it names what the client could not understand rather than reporting
    // a result with nothing in it that the platform never gave.
    private static TWire Read<TWire>(ScalewayCall call, ScalewayReply reply)
        where TWire : class
    {
        try
        {
            var wire = JsonSerializer.Deserialize<TWire>(reply.Text, ScalewayJson.Options);

            // A body of JSON null parses without error but gives null, which is why it needs its
            // own failure apart from the catch.
            return wire ?? throw new ScalewayApiException(
                ScalewayApiFailureKind.Unexpected,
                call.Operation,
                reply.Status,
                "the answer is empty");
        }
        catch (JsonException)
        {
            throw new ScalewayApiException(
                ScalewayApiFailureKind.Unexpected,
                call.Operation,
                reply.Status,
                "the answer is not the expected JSON");
        }
    }

    // A redirect is never followed: it is refused here, and the final address must still be the
    // platform's own.
    private void RequireApiAnswer(ScalewayCall call, HttpResponseMessage response)
    {
        var status = response.StatusCode;

        // Without this check a 3xx would reach Classify as a non-success status and could be taken
        // for a refusal.
        if ((int)status is >= 300 and < 400)
        {
            throw new ScalewayApiException(
                ScalewayApiFailureKind.Unexpected,
                call.Operation,
                response.StatusCode,
                "the platform answered with a redirect");
        }

        // The final address is checked here too: the status is success but the connection may have
        // answered as something else, and the secret key travels in a header this call owns.
        PluginHttp.EnsureFinalHost(response, _endpoint.BaseAddress);
    }

    // Every call passes this, whatever the caller turns the answer into afterwards: the headers, the
    // account in the address, the bound on what is read and the interpretation of a refusal are one
    // decision rather than several, so they are not repeated where a call is prepared.
    private async Task<ScalewayResult<ScalewayReply>> ExchangeAsync(ScalewayCall call, CancellationToken ct)
    {
        // Disposing the message also disposes the StringContent attached in BuildMessage.
        using var message = BuildMessage(call);

        HttpResponseMessage response;

        try
        {
            // No answer has arrived if this throws, so the translated failure carries no status.
            response = await _http.SendAsync(_client, message, _limits.Deadline, ct);
        }
        catch (PluginHttpException error)
        {
            throw Translate(call, null, error);
        }

        // The response is disposed on every path, including the exceptions thrown by
        // RequireApiAnswer, Read's caller and Classify.
        using (response)
        {
            // The answer is checked before it is read, and read into a bounded buffer this call owns.
            try
            {
                RequireApiAnswer(call, response);

                // The body is read only after the redirect and host checks, stops at MaxBodyBytes,
                // and uses the same Deadline as the send.
                var body = await _http.ReadBoundedAsync(response, _limits.MaxBodyBytes, _limits.Deadline, ct);

                // The body is decoded as UTF-8 whatever charset the response declares.
                return Classify(call, response, Encoding.UTF8.GetString(body));
            }
            catch (PluginHttpException error)
            {
                // By this point the status is known, so an oversized or foreign answer names it.
                throw Translate(call, response.StatusCode, error);
            }
        }
    }

    // A successful status is accepted as a reply; any other is either a refusal the platform names, or an
    // answer the client does not expect.
    private ScalewayResult<ScalewayReply> Classify(ScalewayCall call, HttpResponseMessage response, string text)
    {
        if (response.IsSuccessStatusCode)
        {
            return ScalewayResult<ScalewayReply>.Accept(new ScalewayReply(response.StatusCode, text));
        }

        // Only a refusal that ScalewayErrors recognises becomes a result the caller can branch on,
        // and only those are logged.
        if (ScalewayErrors.Classify(response.StatusCode, ReadErrorType(text)) is { } failure)
        {
            // A refusal is written down here once, where every call comes through, rather than at each of
            // the places one arrives. The operation and the status are all that is reported.
            _logger.LogWarning(
                "Scaleway {Operation} was refused (HTTP {Status}).",
                call.Operation,
                (int)response.StatusCode);

            return ScalewayResult<ScalewayReply>.Fail(failure);
        }

        // Any other non-success status is thrown instead, with the kind derived from the status
        // alone.
        throw new ScalewayApiException(ScalewayErrors.KindOf(response.StatusCode), call.Operation, response.StatusCode, "unexpected answer");
    }

    /// <summary>
    /// Turns a transport fault into the failure the operation raises, naming the status when one had
    /// already arrived.
    /// </summary>
    private static ScalewayApiException Translate(ScalewayCall call, HttpStatusCode? status, PluginHttpException exception)
    {
        return exception.Fault switch
        {
            PluginHttpFault.AnswerIsOversized => Refuse(call, status, "the answer is larger than the plugin reads"),
            PluginHttpFault.AnswerIsNotFromThePlatform => Refuse(call, status, "the answer did not come from the platform's address"),
            PluginHttpFault.Timeout => new(ScalewayApiFailureKind.TimedOut, call.Operation, "the platform did not answer within the deadline"),
            PluginHttpFault.Unreachable => new(ScalewayApiFailureKind.Unreachable, call.Operation, "the platform could not be reached"),

            _ => throw new InvalidOperationException("Unknown HTTP fault."),
        };
    }

    // The two ways an answer can be refused for what it is rather than what it says: one larger than the
    // plugin reads and one that was not the platform's. The status is named when one had arrived.
    private static ScalewayApiException Refuse(ScalewayCall call, HttpStatusCode? status, string problem)
    {
        return status is { } code
            ? new(ScalewayApiFailureKind.Unexpected, call.Operation, code, problem)
            : new(ScalewayApiFailureKind.Unexpected, call.Operation, problem);
    }

    // The key travels in the header rather than anywhere else, so the call here is the only one that ever
    // carries the secret.
    private HttpRequestMessage BuildMessage(ScalewayCall call)
    {
        var message = new HttpRequestMessage(call.Method, _endpoint.Resolve(call.Path, call.Query));
        message.Headers.Add(ScalewayEndpoint.AuthHeader, _endpoint.SecretKey());
        message.Headers.Accept.Add(new(JsonMediaType));

        // A null body attaches no content, so a GET or DELETE carries no Content-Type.
        if (call.Body is { } body)
        {
            message.Content = new StringContent(body, Encoding.UTF8, JsonMediaType);
        }

        return message;
    }
}
