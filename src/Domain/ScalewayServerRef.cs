namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain
{
    /// <summary>
    /// Where one Scaleway instance lives: its zone and its identifier, the pair every one
    /// of its endpoints is scoped by.
    /// </summary>
    /// <param name="Zone">The zone's name.</param>
    /// <param name="Id">The server's identifier.</param>
    public sealed record ScalewayServerRef(string Zone, string Id);
}
