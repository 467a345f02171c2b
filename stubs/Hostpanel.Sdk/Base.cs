// Stand-in for the hosting panel's plug-in SDK (Hostpanel.Sdk), which no registry serves: the
// provider base class and the transport the panel hands a plug-in.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Hostpanel.Sdk.Base;

/// <summary>What every provisioning plug-in derives from: its settings and its logger.</summary>
public abstract class ProvisioningProviderBase
{
    private readonly IConfiguration _configuration;

    /// <param name="pluginId">The plug-in's registry key.</param>
    /// <param name="configuration">The plug-in's own settings, as the panel hands them in.</param>
    /// <param name="logger">Where the plug-in writes.</param>
    protected ProvisioningProviderBase(string pluginId, IConfiguration configuration, ILogger logger)
    {
        _configuration = configuration;
        Logger = logger;
    }

    /// <summary>Where the plug-in writes.</summary>
    protected ILogger Logger { get; }

    /// <summary>The plug-in's setting under the key, or null when it has none.</summary>
    protected string? GetConfig(string key) => _configuration[key];
}

/// <summary>The panel's outbound HTTP: every client a plug-in uses comes from here.</summary>
public interface IPanelTransport
{
    /// <summary>A client for one operation.</summary>
    HttpClient CreateClient();
}
