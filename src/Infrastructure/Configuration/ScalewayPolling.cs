using System;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Configuration;

/// <summary>How often and how long the plugin watches the platform finish a thing.</summary>
public static class ScalewayPolling
{
    /// <summary>Seconds between two status reads.</summary>
    public const int IntervalSeconds = 3;

    /// <summary>Seconds a power-on or power-off waits to finish.</summary>
    public const int ChangeSeconds = 90;

    /// <summary>Seconds an install waits for a server to become runnable.</summary>
    public const int CreateSeconds = 180;

    /// <summary>Gets the gap between two status reads.</summary>
    public static readonly TimeSpan Interval = TimeSpan.FromSeconds(IntervalSeconds);

    /// <summary>Gets how long a power-on or power-off waits to finish.</summary>
    public static readonly TimeSpan ChangeWait = TimeSpan.FromSeconds(ChangeSeconds);

    /// <summary>Gets how long an install waits for a server to become runnable.</summary>
    public static readonly TimeSpan CreateWait = TimeSpan.FromSeconds(CreateSeconds);
}
