namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;

/// <summary>
/// The API failures an operation meets deliberately rather than by accident. They are ordinary
/// results to the operation that meets them, so they travel as values and never as exceptions; an
/// answer nothing anticipated is an exception instead.
/// </summary>
public enum ScalewayFailure
{
    /// <summary>The provider has no such resource.</summary>
    NotFound = 1,

    /// <summary>
    /// The provider refuses the requested resources — a quota, an allocation, or something the
    /// account cannot do. Not an outage, so not retried.
    /// </summary>
    AccessDenied = 2,

    /// <summary>
    /// The provider refuses because the account's own ceiling is reached. The account reads as
    /// valid and the request was well formed; what is missing is headroom, which an operator can
    /// fix by deleting something.
    /// </summary>
    LimitReached = 3
}
