namespace ImportFromGalraNex;

/// <summary>
/// One progress report of an import: a message for the window's list and the percentage for its bar.
/// </summary>
public class ProgressRecord
{
    public string Message { get; set; } = string.Empty;

    public int Perc { get; set; }
}
