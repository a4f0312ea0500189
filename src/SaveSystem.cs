using System.IO;
using UnityEngine;

/// <summary>
/// Keeps the player's data in one JSON file under Application.persistentDataPath.
/// </summary>
public static class SaveSystem
{
    static string SavePath
    {
        get { return Path.Combine(Application.persistentDataPath, "player.json"); }
    }

    public static void SaveData(PlayerData data)
    {
        File.WriteAllText(SavePath, JsonUtility.ToJson(data));
    }

    /// <summary>
    /// Returns null when there is no save.
    /// </summary>
    public static PlayerData LoadData()
    {
        if (!File.Exists(SavePath))
        {
            return null;
        }

        return JsonUtility.FromJson<PlayerData>(File.ReadAllText(SavePath));
    }

    public static void DeleteData()
    {
        File.Delete(SavePath);
    }
}
