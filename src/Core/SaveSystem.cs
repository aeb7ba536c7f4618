/*
 * Keeps the wave number and fullscreen setting in a JSON file under the user's application data
 * folder. Load returns defaults (wave 1, fullscreen) when the file is missing, unreadable or
 * deserialises to null. Save creates the folder and overwrites the file, and both methods ignore
 * any exception.
 */
using System;
using System.IO;
using System.Text.Json;

namespace SpellCaster.Core;

public class SaveData
{
    public int Wave { get; set; } = 1;
    public bool Fullscreen { get; set; } = true;
}

public static class SaveSystem
{
    private static string Dir =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Veldetor", "SpellCaster");
    private static string FilePath => Path.Combine(Dir, "save.json");

    public static bool Exists => File.Exists(FilePath);

    public static SaveData Load()
    {
        try
        {
            if (File.Exists(FilePath))
                return JsonSerializer.Deserialize<SaveData>(File.ReadAllText(FilePath)) ?? new SaveData();
        }
        catch { }
        return new SaveData();
    }

    public static void Save(SaveData data)
    {
        try
        {
            Directory.CreateDirectory(Dir);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(data));
        }
        catch { }
    }
}
