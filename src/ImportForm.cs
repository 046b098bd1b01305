namespace ImportFromGalraNex;

/// <summary>
/// The main window: the export archive and the data folder to import into, the Import and Cancel
/// buttons, and the import's progress.
/// </summary>
public partial class ImportForm : Form
{
    private readonly IImportManager _importManager;

    public ImportForm(IImportManager importManager)
    {
        _importManager = importManager;
        InitializeComponent();
    }
}
