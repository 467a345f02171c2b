using System;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Configuration;

/// <summary>How large one request may get and how long it may take.</summary>
internal sealed record ScalewayLimits(TimeSpan Deadline, int MaxBodyBytes)
{
    /// <summary>Seconds before a request with no deadline of its own is abandoned.</summary>
    private const int DeadlineSeconds = 30;

    /// <summary>The largest request body the plugin sends. No request is near it; the cap bounds a bug or a bad input.</summary>
    private const int BodyBytes = 4 * 1024 * 1024;

    /// <summary>Gets the limits every client is built with.</summary>
    public static ScalewayLimits Default { get; } = new(TimeSpan.FromSeconds(DeadlineSeconds), BodyBytes);
}
