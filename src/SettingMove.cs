using BepInEx.Configuration;

// Moving an old setting to an existing place, so that the file keeps what the player
// had chosen. A setting that does not exist yet is skipped and removed again, so that
// the page of the settings mod does not gain a setting of the player's with the same
// name that does nothing.

internal static class SettingMove
{
    internal static void Move(ConfigFile config, string oldSection, string oldKey, ConfigEntryBase to)
    {
        // The default for the old key, so a value that differs from it means the player's file
        // held the old key.
        const string Missing = "\x01";
        var keep = config.SaveOnConfigSet;
        // Off so that Bind and the copy do not each write the file; the file is written at most
        // once.
        config.SaveOnConfigSet = false;
        try
        {
            var from = config.Bind(oldSection, oldKey, Missing, "Old place of a moved setting.");
            var found = from.Value != Missing;
            if (found)
            {
                to.SetSerializedValue(from.GetSerializedValue());
            }
            // Removed even when not found, so the bound default does not stay in the file.
            config.Remove(from.Definition);
            if (found)
            {
                config.Save();
            }
        }
        finally
        {
            config.SaveOnConfigSet = keep;
        }
    }
}
