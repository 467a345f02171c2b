using System.Net;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure;

/// <summary>
/// An answer the client has accepted: the final address is still the platform's, the body fits the cap,
/// the status is not a redirect and reads as success. The body is held as text so that the operation in
/// hand can read it into the shape it needs.
/// </summary>
/// <param name="Status">How the platform says the call finished. None of the values is a redirect.</param>
/// <param name="Text">The body, as the platform wrote it.</param>
internal sealed record ScalewayReply(HttpStatusCode Status, string Text);
