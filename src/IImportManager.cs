namespace ImportFromGalraNex;

/// <summary>
/// Imports a zipped mail-server export into the mail store of a data folder.
/// </summary>
public interface IImportManager
{
    Task ExecuteAsync(string zipFilePath, string dataFolder, IProgress<ProgressRecord>? progress = null, CancellationToken cancellationToken = default);
}
