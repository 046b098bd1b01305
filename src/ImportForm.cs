namespace ImportFromGalraNex;

/// <summary>
/// The main window: the export archive and the data folder to import into, the Import and Cancel
/// buttons, and the import's progress.
/// </summary>
public partial class ImportForm : Form
{
    private readonly IImportManager _importManager;
    private CancellationTokenSource? _cancellationTokenSource;

    public ImportForm(IImportManager importManager)
    {
        _importManager = importManager;
        InitializeComponent();
    }

    private void buttonBrowseArchive_Click(object sender, EventArgs e)
    {
        if (openFileDialog.ShowDialog(this) == DialogResult.OK)
        {
            textBoxArchive.Text = openFileDialog.FileName;
        }
    }

    private void buttonBrowseDataFolder_Click(object sender, EventArgs e)
    {
        if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
        {
            textBoxDataFolder.Text = folderBrowserDialog.SelectedPath;
        }
    }

    /// <summary>
    /// Runs the import, showing each progress report; a cancelled or failed import is told in the
    /// list and leaves the window ready for the next one.
    /// </summary>
    private async void buttonImport_Click(object sender, EventArgs e)
    {
        buttonImport.Enabled = false;
        buttonCancel.Enabled = true;
        _cancellationTokenSource = new CancellationTokenSource();
        // Errors go through the same reporter, so they are listed after the reports before them.
        IProgress<ProgressRecord> progress = new Progress<ProgressRecord>(record =>
        {
            listBoxMessages.TopIndex = listBoxMessages.Items.Add(record.Message);
            progressBar.Value = record.Perc;
        });

        try
        {
            await _importManager.ExecuteAsync(textBoxArchive.Text, textBoxDataFolder.Text, progress, _cancellationTokenSource.Token);
        }
        catch (OperationCanceledException)
        {
            progress.Report(new ProgressRecord { Message = "The import has been cancelled." });
        }
        catch (Exception ex)
        {
            progress.Report(new ProgressRecord { Message = "The import failed: " + ex.Message });
        }
        finally
        {
            buttonImport.Enabled = true;
            buttonCancel.Enabled = false;
        }
    }

    private void buttonCancel_Click(object sender, EventArgs e) => _cancellationTokenSource?.Cancel();
}
