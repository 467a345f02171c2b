using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.Scaleway.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Exceptions;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Application;

/// <summary>
/// How an operation on an existing server reaches it and answers the panel: the server is loaded
/// from the service's reference, and a failure becomes the panel's refusal.
/// </summary>
internal static class ScalewayServerAccess
{
    /// <summary>
    /// Loads the service's server. A reference that is missing or unreadable is a NotFound failure,
    /// and no call is made.
    /// </summary>
    public static Task<ScalewayResult<ScalewayServer>> LoadAsync(
        IScalewayApi api, PanelService service, CancellationToken ct) =>
        ScalewayReferences.TryParse(service.ProvisioningRef, out var location)
            ? api.GetServerAsync(location, ct)
            : Task.FromResult(ScalewayResult<ScalewayServer>.Fail(ScalewayFailure.NotFound));

    /// <summary>The refusal for a failure; NotFound is a server that is not there.</summary>
    public static PanelActionResult ActionFor(ScalewayFailure failure) =>
        PanelActionResult.Refused(ReasonFor(failure));

    /// <summary>The failure's refusal, or the given answer when the call worked.</summary>
    public static PanelActionResult ActionFor(ScalewayResult result, PanelActionResult answer) =>
        result.Failure is { } failure ? ActionFor(failure) : answer;

    /// <summary>The same refusal, for an operation that answers with a value.</summary>
    public static ValueResult<T, PanelRefusalReason> ValueFor<T>(ScalewayFailure failure) =>
        ValueResult<T, PanelRefusalReason>.Refused(ReasonFor(failure));

    /// <summary>The refusal for a service that is suspended.</summary>
    public static PanelActionResult Suspended() =>
        PanelActionResult.Refused(PanelRefusalReason.ServiceSuspended);

    /// <summary>Throws when the server is neither running nor stopped, so no action meets it half way.</summary>
    public static void RequireSettled(ScalewayServer server)
    {
        if (!server.IsSettled)
        {
            throw new ScalewayApiException(ScalewayApiFailureKind.Unsettled,
                $"the server is {server.State}, neither running nor stopped");
        }
    }

    private static PanelRefusalReason ReasonFor(ScalewayFailure failure) =>
        failure is ScalewayFailure.NotFound
            ? PanelRefusalReason.InstanceNotFound
            : ScalewayErrors.ToRefusal(failure);
}
