// Stand-in for the game's saving, not the game's code: the current game's save folder (null in
// the menu), and Save, which writes the game's own file there when the player saves.
using System.IO;

namespace Sons.Save;

public static class SaveGame
{
    public static string Folder { get; set; }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static void Save()
    {
        Directory.CreateDirectory(Folder);
        File.WriteAllText(Path.Combine(Folder, "GameSetupSaveData.json"), "{}");
    }
}
