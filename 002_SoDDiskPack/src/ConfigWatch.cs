using UnityEngine;

namespace SoDDiskPack;

/// <summary>
/// Re-reads the config file when it changes while the game is up and logs which settings changed.
/// </summary>
internal static class ConfigWatch
{
    private static BepInEx.Configuration.ConfigFile file;
    private static BepInEx.Logging.ManualLogSource log;

    private static readonly System.Collections.Generic.List<string> changed = new();
    private static System.DateTime seen;
    private static System.DateTime pending;   // the stamp seen at the last tick; the file is read once the next tick agrees
    private static float next;
    private static bool reading;              // true while the file is reloaded, so the settings that changes are noted

    internal static void Start(BepInEx.Unity.IL2CPP.BasePlugin plugin, BepInEx.Configuration.ConfigFile own = null)
    {
        if (file != null) return;             // each plugin asks for this, and there is one watch between them

        try
        {
            file = own ?? plugin.Config;
            log = plugin.Log;
            seen = Stamp();
            file.SettingChanged += (_, e) =>
            {
                if (reading) changed.Add(e.ChangedSetting.Definition.Section + "/" + e.ChangedSetting.Definition.Key);
            };
            plugin.AddComponent<ConfigWatchPump>();
        }
        catch (System.Exception e)
        {
            plugin.Log.LogWarning("[CONFIG] live settings off: " + e.Message);
        }
    }

    private static System.DateTime Stamp()
    {
        try
        {
            if (file == null) return default;
            var written = System.IO.File.GetLastWriteTimeUtc(file.ConfigFilePath);
            // A missing file reports a 1601 stamp; anything before 1700 counts as no stamp, so
            // nothing is reloaded.
            return written.Year >= 1700 ? written : default;
        }
        catch { return default; }
    }

    internal static void Tick()
    {
        if (file == null) return;
        // A next of 0 means not yet set. The first check lands 1 to just under 2 seconds in; a low
        // hash byte of 128 gives 1.5.
        if (next == 0f) next = Time.unscaledTime + 1f + (file.ConfigFilePath.GetHashCode() & 255) / 256f;   // spread them out
        if (Time.unscaledTime < next) return;
        next = Time.unscaledTime + 1f;

        // Reading only after two ticks that see the same stamp means the write has finished.
        var now = Stamp();
        // No stamp or an unchanged one clears any half-seen change.
        if (now == default || now == seen) { pending = default; return; }
        // A new stamp is only noted; if writing goes on, the stamp changes again and the wait
        // restarts.
        if (now != pending) { pending = now; return; }
        pending = default;

        // SaveOnConfigSet is switched off over the reload, so this does not write the file back into itself.
        bool saveOnSet = file.SaveOnConfigSet;
        reading = true;
        changed.Clear();
        try
        {
            file.SaveOnConfigSet = false;
            file.Reload();
            // Only a successful reload marks the stamp as seen, so after a failure the same stamp
            // is read again two ticks later.
            seen = now;
        }
        catch (System.Exception e) { log?.LogWarning("[CONFIG] could not read the settings: " + e.Message); }
        finally
        {
            reading = false;
            file.SaveOnConfigSet = saveOnSet;
        }

        // Names only, without the values.
        if (changed.Count > 0) log?.LogInfo("[CONFIG] settings changed while playing: " + string.Join(", ", changed));
    }
}

/// <summary>Drives the config watch every frame.</summary>
public sealed class ConfigWatchPump : MonoBehaviour
{
    /// <summary>
    /// Il2CppInterop needs this pointer constructor to create the component on the game side.
    /// </summary>
    public ConfigWatchPump(System.IntPtr ptr) : base(ptr) { }

    private void Update()
    {
        // Errors are swallowed so a failing tick does not log every frame.
        try { ConfigWatch.Tick(); }
        catch { }
    }
}
