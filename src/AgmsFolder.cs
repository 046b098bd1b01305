namespace ImportFromGalraNex;

/// <summary>
/// A mail folder of an account in AgmsExport.xml; each message is the path of its file inside the
/// archive.
/// </summary>
public class AgmsFolder
{
    public string Name { get; set; } = string.Empty;

    public List<string> Messages { get; set; } = [];
}
