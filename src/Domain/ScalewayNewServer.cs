namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain;

/// <summary>
/// What a server is created from: where it goes, what it is called, what
/// kind it is, the image it starts from, the service it belongs to, and
/// optionally the tag of the key allowed to log in.
/// </summary>
public sealed record ScalewayNewServer(
    string Zone,
    string Name,
    string CommercialType,
    string ImageId,
    int ServiceId,
    string? AuthorizedKeyTag = null);
