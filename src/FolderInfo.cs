using System.Text.Json;

namespace ImportFromGalraNex;

/// <summary>
/// The folderinfo.json of one mail folder: the UID that its next message gets, and when it changed.
/// </summary>
public class FolderInfo
{
    public int UidNext { get; set; } = 1;

    public DateTime LastUpdated { get; set; }

    /// <summary>
    /// Reads the file, or gives null where it does not exist.
    /// </summary>
    public static FolderInfo? Load(string path) =>
        File.Exists(path) ? JsonSerializer.Deserialize<FolderInfo>(File.ReadAllText(path)) : null;

    public void Save(string path) => File.WriteAllText(path, JsonSerializer.Serialize(this));
}
