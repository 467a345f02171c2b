namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;

/// <summary>How an API exchange failed to produce an answer at all.</summary>
public enum ScalewayApiFailureKind
{
    /// <summary>The provider answered a status that means nothing to the caller.</summary>
    Unexpected = 1,

    /// <summary>The exchange hit the provider's rate limit after every attempt.</summary>
    RateLimited = 2,

    /// <summary>The provider failed on its own side after every attempt.</summary>
    ServerError = 3,

    /// <summary>No connection could be made.</summary>
    Unreachable = 4,

    /// <summary>No answer came within the time allowed.</summary>
    TimedOut = 5,

    /// <summary>
    /// A state transition did not complete within the time allowed. Distinct from
    /// <see cref="TimedOut"/> — that is one request taking too long, this is an operation that was
    /// accepted and then did not settle, so the server is probably still half way there and the
    /// operator should look.
    /// </summary>
    Unsettled = 6
}
