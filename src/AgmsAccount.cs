namespace ImportFromGalraNex;

/// <summary>
/// An account of a domain group in AgmsExport.xml, with its logins and mail folders.
/// </summary>
public class AgmsAccount
{
    public string Id { get; set; } = string.Empty;

    public string Password { get; set; } = string.Empty;

    public string ParentGroup { get; set; } = string.Empty;

    public List<string> Logins { get; set; } = [];

    public List<AgmsFolder> Folders { get; set; } = [];
}
