// Stand-in for the hosting panel's plug-in SDK (Hostpanel.Sdk), which no registry serves: the
// key-value store the panel keeps for each plug-in.
namespace Hostpanel.Sdk.Plugins.Store;

/// <summary>String values the panel keeps for a plug-in, by key.</summary>
public interface IPluginStore
{
    /// <summary>The value under the key, or null when there is none.</summary>
    Task<string?> GetAsync(string key, CancellationToken ct);

    /// <summary>Sets the value under the key.</summary>
    Task SetAsync(string key, string value, CancellationToken ct);

    /// <summary>Removes the key; a key that is not there is no error.</summary>
    Task RemoveAsync(string key, CancellationToken ct);
}
