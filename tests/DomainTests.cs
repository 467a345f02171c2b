/*
 * Checks the plug-in's domain rules directly, with no network: the formats of names, ids and
 * zones, zone/id references, page cursors, key-line tags, volume handles, the classification of
 * error answers, and the reading of state words into power states. Each test sets accepted and
 * rejected inputs side by side, so a changed rule shows exactly which edge case it moved.
 */
using System.Net;
using Hostpanel.Sdk.Plugins.Enums;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Exceptions;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Tests;

/// <summary>The rules the jobs rest on: names, ids, zones, references, cursors, tags, volumes, errors, states.</summary>
public sealed class DomainTests
{
    /// <summary>
    /// A well-formed lowercase id, reused by several tests as the known-good value.
    /// </summary>
    private const string Id = "2593538e-d7fb-4b2a-b664-b7d1e919b064";

    /// <summary>
    /// The cases pin these rules: a name starts with a lowercase letter, has no capitals or
    /// underscores, no doubled or trailing dash, and two characters are too few.
    /// </summary>
    [Theory]
    [InlineData("web-1", true)]
    [InlineData("ab", false)]
    [InlineData("1web", false)]
    [InlineData("Web", false)]
    [InlineData("web-", false)]
    [InlineData("we--b", false)]
    [InlineData("we_b", false)]
    public void NamesStartWithALetterAndJoinWithSingleDashes(string name, bool valid) =>
        Assert.Equal(valid, ScalewayNames.IsValid(name));

    /// <summary>
    /// Rejected cases: uppercase hex, a hex digit moved across a dash so the groups no longer have
    /// lengths 8-4-4-4-12, and one digit short.
    /// </summary>
    [Theory]
    [InlineData(Id, true)]
    [InlineData("2593538E-D7FB-4B2A-B664-B7D1E919B064", false)]
    [InlineData("2593538ed-7fb-4b2a-b664-b7d1e919b064", false)]
    [InlineData("2593538e-d7fb-4b2a-b664-b7d1e919b06", false)]
    public void IdsAreLowercaseHexInTheirFiveGroups(string id, bool valid) =>
        Assert.Equal(valid, ScalewayIds.IsValid(id));

    /// <summary>
    /// Rejected cases: capitals, a zero digit, an underscore, and a city of two letters followed by
    /// two digits. Together they fix the shape as two letters, three letters and a digit from 1 to
    /// 9.
    /// </summary>
    [Theory]
    [InlineData("fr-par-1", true)]
    [InlineData("FR-PAR-1", false)]
    [InlineData("fr-par-0", false)]
    [InlineData("fr_par-1", false)]
    [InlineData("fr-pa-12", false)]
    public void ZonesAreCountryCityAndDigit(string zone, bool valid) =>
        Assert.Equal(valid, ScalewayZones.IsValid(zone));

    [Fact]
    public void AReferenceIsTheZoneAndIdAndNothingElseReadsAsOne()
    {
        var server = new ScalewayServerRef("fr-par-1", Id);

        // A formatted reference must read back equal. Rejected forms: null, a bare id, an extra
        // segment, an unknown zone, and a second part that is not an id.
        Assert.True(ScalewayReferences.TryParse(ScalewayReferences.Format(server), out var read));
        Assert.Equal(server, read);
        Assert.All(new string?[] { null, Id, "fr-par-1/" + Id + "/x", "nowhere/" + Id, "fr-par-1/web" },
            reference => Assert.False(ScalewayReferences.TryParse(reference, out _)));
    }

    [Fact]
    public void ACursorIsAPageNumberThePluginCouldHaveIssued()
    {
        // A null cursor means page 1, and "200" is the highest page accepted. Leading zeros, a
        // sign, a space or words are refused, so only the plain forms the plug-in writes are read.
        Assert.True(ScalewayPaging.TryReadPage(null, out var first));
        Assert.Equal(1, first);
        Assert.True(ScalewayPaging.TryReadPage("200", out var last));
        Assert.Equal(200, last);
        Assert.All(new[] { "0", "201", "007", "+2", " 2", "two" }, cursor => Assert.False(ScalewayPaging.IsValidCursor(cursor)));
        Assert.False(ScalewayPaging.IsValidCursor(null));
        // A next cursor is issued only after a full page of PageSize items; a shorter page, or a
        // full page at MaxPages, ends paging with null.
        Assert.Equal("3", ScalewayPaging.NextCursor(2, ScalewayPaging.PageSize));
        Assert.Null(ScalewayPaging.NextCursor(2, ScalewayPaging.PageSize - 1));
        Assert.Null(ScalewayPaging.NextCursor(ScalewayPaging.MaxPages, ScalewayPaging.PageSize));
    }

    [Fact]
    public void AKeyLineBecomesATagOnlyInTheShapeOfAPublicKey()
    {
        // Surrounding and repeated spaces are dropped and the one-word comment is removed, leaving
        // type and key joined by an underscore. Refused: a key without a body, a dss key, an
        // uppercase type, a dash in the key, a comment of several words, and a body of 1025
        // characters.
        Assert.Equal("AUTHORIZED_KEY=ssh-ed25519_AAAA+/=", ScalewayTags.ForAuthorizedKey("  ssh-ed25519   AAAA+/= me@host "));
        Assert.All(new[] { "ssh-ed25519", "ssh-dss AAAA", "SSH-RSA AAAA", "ssh-rsa AA-A", "ssh-rsa AAAA my key", "ssh-rsa " + new string('A', 1025) },
            line => Assert.Null(ScalewayTags.ForAuthorizedKey(line)));
        // Ownership needs the exact service tag: the tag for service 420 does not own service 42.
        Assert.True(ScalewayTags.IsOwnedBy(["other", ScalewayTags.ForService(42)], 42));
        Assert.False(ScalewayTags.IsOwnedBy([ScalewayTags.ForService(420)], 42));
    }

    [Fact]
    public void VolumeHandlesRoundTripAndABadEntryIsSkipped()
    {
        ScalewayVolume[] volumes = [new(Id, ScalewayVolumeKind.Instance), new("0af41dc4-596a-418e-beaa-c71053555956", ScalewayVolumeKind.Block)];
        var handle = ScalewayVolumes.Format(volumes);

        Assert.Equal(volumes, ScalewayVolumes.Parse(handle));
        // All extra entries around the handle are dropped, leaving exactly the two formatted
        // volumes, so Parse skips entries it cannot read instead of failing.
        Assert.Equal(volumes, ScalewayVolumes.Parse("x:" + Id + ";" + handle + ";I:" + Id + ";b:nope;"));
        Assert.Empty(ScalewayVolumes.Parse(ScalewayVolumes.Format([])));
        // Only these two volume type words map to a kind; any other, such as "unified", gives
        // null.
        Assert.Equal(ScalewayVolumeKind.Block, ScalewayVolumes.KindOf("sbs_volume"));
        Assert.Equal(ScalewayVolumeKind.Instance, ScalewayVolumes.KindOf("l_ssd"));
        Assert.Null(ScalewayVolumes.KindOf("unified"));
    }

    /// <summary>
    /// Both the status and the exact lowercase type must fit one rule: the same type with another
    /// status, or a type in different case, gives null.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.NotFound, "unknown_resource", ScalewayFailure.NotFound)]
    [InlineData(HttpStatusCode.Forbidden, "permissions_denied", ScalewayFailure.AccessDenied)]
    [InlineData(HttpStatusCode.TooManyRequests, "quotas_exceeded", ScalewayFailure.LimitReached)]
    [InlineData(HttpStatusCode.NotFound, "quotas_exceeded", null)]
    [InlineData(HttpStatusCode.Unauthorized, "Denied_Authentication", null)]
    [InlineData(HttpStatusCode.InternalServerError, "not_found", null)]
    [InlineData(HttpStatusCode.Conflict, "out_of_stock", null)]
    public void AnErrorIsKnownOnlyWhenItsStatusAndTypeBothFit(HttpStatusCode status, string type, ScalewayFailure? failure) =>
        Assert.Equal(failure, ScalewayErrors.Classify(status, type));

    [Fact]
    public void FailuresMapToRefusalsAndANotFoundThereIsUnexpected()
    {
        Assert.Equal(PanelRefusalReason.ProviderRejected, ScalewayErrors.ToRefusal(ScalewayFailure.AccessDenied));
        Assert.Equal(PanelRefusalReason.CapacityReached, ScalewayErrors.ToRefusal(ScalewayFailure.LimitReached));
        // NotFound has no refusal: ToRefusal throws a ScalewayApiException of kind Unexpected
        // instead.
        Assert.Equal(ScalewayApiFailureKind.Unexpected,
            Assert.Throws<ScalewayApiException>(() => ScalewayErrors.ToRefusal(ScalewayFailure.NotFound)).Kind);
        // Mapping by status alone: 429 is RateLimited, 502 is ServerError, and 409 falls to
        // Unexpected.
        Assert.Equal(ScalewayApiFailureKind.RateLimited, ScalewayErrors.KindOf(HttpStatusCode.TooManyRequests));
        Assert.Equal(ScalewayApiFailureKind.ServerError, ScalewayErrors.KindOf(HttpStatusCode.BadGateway));
        Assert.Equal(ScalewayApiFailureKind.Unexpected, ScalewayErrors.KindOf(HttpStatusCode.Conflict));
    }

    [Theory]
    [InlineData("running", VirtualServerPowerState.Running, true)]
    [InlineData("stopped in place", VirtualServerPowerState.Off, true)]
    [InlineData("starting", null, false)]
    [InlineData("Running", null, false)]
    public void AServerIsSettledOnlyWhenRunningOrStopped(string word, VirtualServerPowerState? power, bool settled)
    {
        // Parse is case-sensitive, so "Running" is not read as running. A transitional word like
        // "starting" gives no power state and is not settled. "stopped in place" counts as Off,
        // and a suspended flag gives Suspended whatever the state.
        var server = new ScalewayServer(new("fr-par-1", Id), "web", "DEV1-S", ScalewayServerStates.Parse(word), [], null, null, []);

        Assert.Equal((power, settled), (server.PowerStateWhen(false), server.IsSettled));
        Assert.Equal(VirtualServerPowerState.Suspended, server.PowerStateWhen(true));
    }
}
