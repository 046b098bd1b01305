namespace ImportFromGalraNex;

/// <summary>
/// The application's start-up settings; on .NET 6+ a source generator makes this class, on net48
/// nothing does.
/// </summary>
internal static class ApplicationConfiguration
{
    /// <summary>
    /// Turns on visual styles and GDI+ text rendering before the first window is made.
    /// </summary>
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
