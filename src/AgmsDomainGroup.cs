namespace ImportFromGalraNex;

/// <summary>
/// A domain group of AgmsExport.xml, with its domains and accounts.
/// </summary>
public class AgmsDomainGroup
{
    public string Name { get; set; } = string.Empty;

    public List<string> Domains { get; set; } = [];

    public List<AgmsAccount> Accounts { get; set; } = [];
}
