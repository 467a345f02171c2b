using System;
using System.Threading;
using System.Threading.Tasks;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Exceptions;
using Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Configuration;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure;

/// <summary>
/// Waits for a server to settle after a call the platform accepted. The platform settles a transition
/// only some seconds after it accepts a call, and ending there would answer a caller with something the
/// platform has not recorded.
///
/// The wait is bounded by the patience it is given, and reads the server again after each polling
/// interval until then.
/// </summary>
internal sealed class ScalewayWaiter
{
    // Read the server the way everything reads one, so a wait between two of its calls is not walking
    // around the client.
    private readonly Func<ScalewayServerRef, CancellationToken, Task<ScalewayResult<ScalewayServer>>> _read;
    private readonly TimeProvider _time;

    /// <param name="time">The clock the patience is measured against and the wait between reads.</param>
    public ScalewayWaiter(
        Func<ScalewayServerRef, CancellationToken, Task<ScalewayResult<ScalewayServer>>> read,
        TimeProvider time)
    {
        _read = read;
        _time = time;
    }

    /// <summary>The server once it is in the wanted state.</summary>
    /// <param name="server">The server to watch.</param>
    /// <param name="operation">The name of the call that asked for this, carried into the failure it raises.</param>
    /// <param name="wanted">The state the call asked for.</param>
    /// <param name="patience">How long the wait lasts before giving up.</param>
    /// <param name="ct">Cancels the wait.</param>
    /// <exception cref="ScalewayApiException">The server was not in the wanted state before the patience ran out.</exception>
    public async Task<ScalewayServer> WaitForAsync(
        ScalewayServerRef server,
        string operation,
        ScalewayServerState wanted,
        TimeSpan patience,
        CancellationToken ct)
    {
        // The start is taken from the injected clock, so a test clock drives the patience and the
        // delay together.
        var start = _time.GetTimestamp();

        while (true)
        {
            var result = await _read(server, ct);
            // Any failed read ends the wait at once, and which failure it was is not carried into
            // the exception.
            if (result.Failure is not null)
            {
                throw new ScalewayApiException(
                    ScalewayApiFailureKind.Unexpected,
                    operation,
                    "the server could not be read while waiting");
            }

            // The state is checked before the patience, so the first read always happens and a
            // match on the last read wins even past the deadline.
            if (result.Value.State == wanted)
            {
                return result.Value;
            }

            // With zero patience there is one read and no delay. Because the check comes after a
            // read, the whole wait can overrun patience by up to one interval plus one read.
            if (_time.GetElapsedTime(start) >= patience)
            {
                throw new ScalewayApiException(
                    ScalewayApiFailureKind.Unsettled,
                    operation,
                    "the server did not reach the wanted state in time");
            }

            // Cancelling ct ends the delay with a cancellation exception rather than a
            // ScalewayApiException.
            await Task.Delay(ScalewayPolling.Interval, _time, ct);
        }
    }

    /// <summary>Returns when the server is gone, which is how a call that deletes one is told it worked.</summary>
    /// <exception cref="ScalewayApiException">The server was still there when the patience ran out.</exception>
    public async Task WaitUntilGoneAsync(
        ScalewayServerRef server,
        string operation,
        TimeSpan patience,
        CancellationToken ct)
    {
        var start = _time.GetTimestamp();

        while (true)
        {
            var result = await _read(server, ct);

            // Being gone is the end rather than a reading of its state, so it is the one place a not-found
            // is what the wait wanted rather than something to say in its place.
            if (result.Failure == ScalewayFailure.NotFound)
            {
                return;
            }

            if (result.Failure is not null)
            {
                throw new ScalewayApiException(
                    ScalewayApiFailureKind.Unexpected,
                    operation,
                    "the server could not be read while waiting");
            }

            if (_time.GetElapsedTime(start) >= patience)
            {
                throw new ScalewayApiException(
                    ScalewayApiFailureKind.Unsettled,
                    operation,
                    "the server still exists");
            }

            await Task.Delay(ScalewayPolling.Interval, _time, ct);
        }
    }
}
