using System.Net;
using Hostpanel.Sdk.Plugins.Enums;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Exceptions;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain;

/// <summary>
/// The typed errors one answer can carry, and their place in the domain vocabulary.
/// </summary>
/// <remarks>
/// Scaleway replies with a JSON object of type, message and per-field details. The type string is
/// the stable contract. Messages are prose and may change, so a branch must never read them.
/// </remarks>
public static class ScalewayErrors
{
    /// <summary>The type one read of a server or another resource carries when it does not exist.</summary>
    public const string NotFoundType = "not_found";

    /// <summary>The type a read carries when the path names a resource the platform does not know.</summary>
    public const string UnknownResourceType = "unknown_resource";

    /// <summary>The type one bad key or project carries.</summary>
    public const string DeniedAuthenticationType = "denied_authentication";

    /// <summary>The type a key without the needed permissions carries.</summary>
    public const string PermissionsDeniedType = "permissions_denied";

    /// <summary>The type an account or project limit carries.</summary>
    public const string QuotasExceededType = "quotas_exceeded";

    /// <summary>The type an out-of-stock zone carries.</summary>
    public const string OutOfStockType = "out_of_stock";

    /// <summary>Decides whether one error document names a failure the plugin knows.</summary>
    /// <param name="httpStatus">The status.</param>
    /// <param name="type">The type.</param>
    /// <returns>The failure, or nothing.</returns>
    public static ScalewayFailure? Classify(HttpStatusCode httpStatus, string? type)
    {
        // Only a 4xx answer that carries a type can be classified. A 5xx answer or a missing type
        // returns null, and the caller handles it as a non-answer.
        bool clientError = (int)httpStatus >= 400 && (int)httpStatus < 500;
        if (string.IsNullOrEmpty(type) || !clientError)
        {
            return null;
        }

        // Status and type must both match. Each when guard covers every status in its arm, and the
        // type compare is exact and case-sensitive. For example, 404 with "not_found" gives
        // NotFound, 404 with "quotas_exceeded" gives null, and 429 with "out_of_stock" gives
        // LimitReached. A known type under an unlisted status also gives null.
        return httpStatus switch
        {
            HttpStatusCode.NotFound when type is NotFoundType or UnknownResourceType => ScalewayFailure.NotFound,
            HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden
                when type is DeniedAuthenticationType or PermissionsDeniedType => ScalewayFailure.AccessDenied,
            HttpStatusCode.PaymentRequired
                or HttpStatusCode.TooManyRequests
                or HttpStatusCode.BadRequest or HttpStatusCode.UnprocessableEntity
                when type is QuotasExceededType or OutOfStockType => ScalewayFailure.LimitReached,
            _ => null,
        };
    }

    /// <summary>Maps a failure into the SDK's refusal vocabulary.</summary>
    /// <param name="failure">The failure.</param>
    /// <returns>The refusal reason.</returns>
    public static PanelRefusalReason ToRefusal(ScalewayFailure failure) => failure switch
    {
        ScalewayFailure.AccessDenied => PanelRefusalReason.ProviderRejected,
        ScalewayFailure.LimitReached => PanelRefusalReason.CapacityReached,
        ScalewayFailure.NotFound => throw new ScalewayApiException(
            ScalewayApiFailureKind.Unexpected,
            "the platform answered that a resource does not exist where it was expected"),
        _ => throw new System.InvalidOperationException("The failure is a value this code does not handle."),
    };

    /// <summary>Decides the inability class one non-answer belongs to.</summary>
    /// <param name="httpStatus">The status.</param>
    /// <returns>The class.</returns>
    public static ScalewayApiFailureKind KindOf(HttpStatusCode httpStatus) => (int)httpStatus switch
    {
        429 => ScalewayApiFailureKind.RateLimited,
        >= 500 => ScalewayApiFailureKind.ServerError,
        _ => ScalewayApiFailureKind.Unexpected,
    };
}
