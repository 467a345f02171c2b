using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain;

/// <summary>
/// The outcome of a request that returns nothing when it works.
/// </summary>
public sealed record ScalewayResult(ScalewayFailure? Failure)
{
    /// <summary>A request that worked.</summary>
    public static ScalewayResult Accept() => new((ScalewayFailure?)null);

    /// <summary>A request that did not work, and why.</summary>
    public static ScalewayResult Fail(ScalewayFailure failure) => new(failure);
}
