/*
 * Imports an exported mail archive into a local SQLite database and a mail folder tree.
 * ExecuteAsync runs a fixed sequence: it extracts the zip to a fresh temp folder, copies agms.dat
 * from the working directory into the data folder, deserializes AgmsExport.xml and normalizes
 * names. It then walks groups, domains, accounts, logins and folders, inserting rows and copying
 * each message file with its own row. The private steps share the open connection, progress
 * reporter, cancellation token and insert counters held in fields, so they only work inside an
 * ExecuteAsync call.
 */
using System.IO.Compression;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace ImportFromGalraNex;

public class ImportManager : IImportManager
{
    #region Declarations

    public string Result { get; set; }

    private readonly ILogger<ImportManager> _logger;
    /// <summary>
    /// These are per-run counts of rows actually inserted. Rows that already exist are skipped by
    /// the Add methods and not counted, and ExecuteAsync resets all four before each run, so the
    /// final summary covers one import only.
    /// </summary>
    private int _domainGroupsCount;
    private int _domainsCount;
    private int _accountsCount;
    private int _loginsCount;
    /// <summary>
    /// Set by ExecuteAsync so the private steps can report progress and honour cancellation without
    /// taking them as parameters.
    /// </summary>
    private IProgress<ProgressRecord> _progress;
    private CancellationToken _cancellationToken;
    /// <summary>
    /// Opened by PerformExportAsync and closed in its finally block; the Add methods and
    /// PutToMessagesTableAsync create commands on it and assume it is open.
    /// </summary>
    private SqliteConnection _conn;

    #endregion

    public ImportManager(ILogger<ImportManager> logger)
    {
        _logger = logger;
    }

    #region private Methods

    /// <summary>
    /// Throws unless path resolves to baseFolder itself or somewhere beneath it, with
    /// case-insensitive comparison and an empty baseFolder meaning the current directory. For
    /// example, base /data/mail with path /data/mail/../x resolves to /data/x and throws.
    /// </summary>
    private static string EnsureWithinFolder(string baseFolder, string path)
    {
        string basePath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder));
        // The trailing separator stops a sibling such as /data/mailbox from passing as inside
        // /data/mail, because /data/mailbox does not start with /data/mail/.
        string prefix = basePath.EndsWith(Path.DirectorySeparatorChar) ? basePath : basePath + Path.DirectorySeparatorChar;
        string fullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
        if (!string.Equals(fullPath, basePath, StringComparison.OrdinalIgnoreCase) &&
            !fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException($"Path {path} is outside the folder {baseFolder}");
        }

        // Returns the argument unchanged rather than the resolved full path, so callers keep the
        // form they built.
        return path;
    }

    /// <summary>
    /// The source agms.dat is resolved against the current working directory, and overwrite is
    /// true, so any agms.dat already in the data folder is replaced before the import writes to it.
    /// </summary>
    private void CopyDatFile(string dataFolder)
    {
        _logger.LogInformation("Copying the file agms.dat to the data folder: {DataFolder}", dataFolder);
        File.Copy("agms.dat", Path.Combine(dataFolder, "agms.dat"), true);
        _logger.LogInformation("The file has been successfully copied.");
        _progress?.Report(new ProgressRecord { Message = "agms.dat file copied to data folder." });
    }

    /// <summary>
    /// Check-then-insert: the group is inserted lowercased, and the counter rises only when a row
    /// was actually added.
    /// </summary>
    private async Task AddDomainGroupAsync(string domainGroup)
    {
        _logger.LogInformation("Adding domain group {dgName}", domainGroup);

        var dbExists = async () =>
        {
            await using var cmd = _conn.CreateCommand();
            cmd.CommandText = "SELECT Count(RecNo) FROM domaingroups WHERE LOWER(GroupId)=@GroupId";
            cmd.Parameters.AddWithValue("@GroupId", domainGroup);
            var s = await cmd.ExecuteScalarAsync();
            return s != null && Convert.ToInt32(s) > 0;
        };

        if (await dbExists())
        {
            _logger.LogInformation("Domain group {dgName} already exists", domainGroup);
            return;
        }

        await using var cmd = _conn.CreateCommand();
        _progress?.Report(new ProgressRecord { Message = "Adding domain group " + domainGroup });
        cmd.CommandText = "INSERT INTO domaingroups (GroupId) VALUES (@GroupId)";
        cmd.Parameters.AddWithValue("@GroupId", domainGroup.ToLowerInvariant());
        await cmd.ExecuteNonQueryAsync();
        _logger.LogInformation("Domain group {dgName} has been added", domainGroup);
        _domainGroupsCount++;
    }

    /// <summary>
    /// Both sides of the lookup are uppercased, so "Example.COM" matches a stored "example.com"
    /// (both become "EXAMPLE.COM"); new rows are stored lowercased.
    /// </summary>
    private async Task AddDomainAsync(string domainGroup, string domainName)
    {
        _logger.LogInformation("Adding domain {domain} to domain group {dgName}", domainName, domainGroup);

        var dbExists = async () =>
        {
            await using var cmd = _conn.CreateCommand();
            cmd.CommandText = "SELECT Count(RecNo) FROM domains WHERE UPPER(GroupId)=@GroupId AND UPPER(DomainName)=@DomainName";
            cmd.Parameters.AddWithValue("@GroupId", domainGroup.ToUpperInvariant());
            cmd.Parameters.AddWithValue("@DomainName", domainName.ToUpperInvariant());
            var s = await cmd.ExecuteScalarAsync();
            return s != null && Convert.ToInt32(s) > 0;
        };

        if (await dbExists())
        {
            _logger.LogInformation("Domain {domainName} already exists in the group {domainGroup}", domainName, domainGroup);
            return;
        }

        await using var cmd = _conn.CreateCommand();
        cmd.CommandText = "INSERT INTO domains (GroupId,DomainName) VALUES (@GroupId,@DomainName)";
        cmd.Parameters.AddWithValue("@GroupId", domainGroup.ToLowerInvariant());
        cmd.Parameters.AddWithValue("@DomainName", domainName.ToLowerInvariant());
        await cmd.ExecuteNonQueryAsync();
        _logger.LogInformation("Domain {domainName} has been added to the group {domainGroup}", domainName, domainGroup);
        _domainsCount++;
    }

    /// <summary>
    /// Builds mail/&lt;ParentGroup&gt;/&lt;Id&gt;/INBOX under dataFolder, creating only the levels
    /// that are missing. Each built path is checked by EnsureWithinFolder so an Id or group name
    /// containing ".." cannot leave the mail root.
    /// </summary>
    public void AddDirectoriesForNewAccount(AgmsAccount account, string dataFolder)
    {
        if (account == null)
        {
            throw new ArgumentNullException(nameof(account), "Account cannot be null.");
        }

        _logger.LogDebug("Creating folder structure for new account {AccountId} to group {GroupId} if it does not exist...", account.Id, account.ParentGroup);

        string mailRoot = Path.Combine(dataFolder, "mail");
        string folderPath = EnsureWithinFolder(mailRoot, Path.Combine(mailRoot, account.ParentGroup));
        if (!Directory.Exists(folderPath))
        {
            _logger.LogDebug("Creating domain group folder {DomainGroupFolderName}", folderPath);
            Directory.CreateDirectory(folderPath);
        }

        string accountFolderPath = EnsureWithinFolder(mailRoot, Path.Combine(folderPath, account.Id));
        string inboxPath = Path.Combine(accountFolderPath, "INBOX");
        if (!Directory.Exists(accountFolderPath))
        {
            _logger.LogDebug("Creating account folder {AccountFolderName}", accountFolderPath);
            Directory.CreateDirectory(accountFolderPath);
            _logger.LogDebug("Creating INBOX for {accountid}", account.Id);
            Directory.CreateDirectory(inboxPath);
        }

        // Covers an account folder that already existed without an INBOX; the block above only
        // creates INBOX together with a new account folder.
        if (!Directory.Exists(inboxPath))
        {
            _logger.LogDebug("Creating INBOX for {accountid}", account.Id);
            Directory.CreateDirectory(inboxPath);
        }
    }

    /// <summary>
    /// When the account already exists in the group, neither the row nor the directories are
    /// created here. The caller still goes on to add the account's logins and import its folders.
    /// </summary>
    private async Task AddAccountAsync(string domainGroup, AgmsAccount account, string dataFolder)
    {
        _logger.LogInformation("Adding account with Id {accountId} to domain group {domainGroup}", account.Id, domainGroup);

        var dbExists = async () =>
        {
            await using var cmd = _conn.CreateCommand();
            cmd.CommandText = "SELECT Count(RecNo) FROM accounts WHERE UPPER(GroupId)=@GroupId AND UPPER(AccountId)=@AccountId";
            cmd.Parameters.AddWithValue("@GroupId", domainGroup.ToUpperInvariant());
            cmd.Parameters.AddWithValue("@AccountId", account.Id.ToUpperInvariant());
            var s = await cmd.ExecuteScalarAsync();
            return s != null && Convert.ToInt32(s) > 0;
        };

        if (await dbExists())
        {
            _logger.LogInformation("Account with Id {id} already exists in domain group {domainGroup}", account.Id, domainGroup);
            return;
        }

        await using var cmd = _conn.CreateCommand();
        _progress?.Report(new ProgressRecord { Message = "Adding account " + account.Id + " to domain group " + domainGroup });
        cmd.CommandText = "INSERT INTO accounts (AccountId,GroupId,Password,Logins) VALUES (@AccountId,@GroupId,@Password,@Logins)";
        cmd.Parameters.AddWithValue("@AccountId", account.Id);
        cmd.Parameters.AddWithValue("@GroupId", domainGroup.ToLowerInvariant());
        cmd.Parameters.AddWithValue("@Password", "HASH_" + account.Password);
        cmd.Parameters.AddWithValue("@Logins", string.Join(",", account.Logins));
        await cmd.ExecuteNonQueryAsync();

        // Directories are created only after the insert succeeds, so a failed insert leaves no
        // folder tree behind.
        AddDirectoriesForNewAccount(account, dataFolder);
        _logger.LogInformation("Account with id {id} has been added to domain group {domainGroup}", account.Id, domainGroup);
        _accountsCount++;
    }

    /// <summary>
    /// The lookup uses group and login only, not the account. The same login under another account
    /// of the same group counts as existing and is skipped.
    /// </summary>
    private async Task AddLoginAsync(string domainGroup, string accountId, string login)
    {
        _logger.LogInformation("Adding the login {login} to account with Id {id} on the domain group {domainGroup}", login, accountId, domainGroup);

        var dbExists = async () =>
        {
            await using var cmd = _conn.CreateCommand();
            cmd.CommandText = "SELECT Count(RecNo) FROM logins WHERE UPPER(GroupId)=@GroupId AND UPPER(Login)=@Login";
            cmd.Parameters.AddWithValue("@GroupId", domainGroup.ToUpperInvariant());
            cmd.Parameters.AddWithValue("@Login", login.ToUpperInvariant());
            var s = await cmd.ExecuteScalarAsync();
            return s != null && Convert.ToInt32(s) > 0;
        };

        if (await dbExists())
        {
            _logger.LogInformation("Login {login} already exists on the account {Id} on the domain group {domainGroup}", login, accountId, domainGroup);
            return;
        }

        await using var cmd = _conn.CreateCommand();
        cmd.CommandText = "INSERT INTO logins (GroupId,AccountId,Login) VALUES (@GroupId,@AccountId,@Login)";
        cmd.Parameters.AddWithValue("@GroupId", domainGroup.ToLowerInvariant());
        cmd.Parameters.AddWithValue("@AccountId", accountId);
        cmd.Parameters.AddWithValue("@Login", login.ToLowerInvariant());
        await cmd.ExecuteNonQueryAsync();
        _logger.LogInformation("Login {login} has been inserted for the account {Id} on the domain group {domainGroup}", login, accountId, domainGroup);
        _progress?.Report(new ProgressRecord { Message = $"Login {login} added to account {accountId} in group {domainGroup}." });
        _loginsCount++;
    }

    /// <summary>
    /// Returns 1 when folderinfo.json is missing or yields no object; otherwise returns the stored
    /// next UID for that folder.
    /// </summary>
    public int GetUidNext(string folderPath)
    {
        var folderInfo = FolderInfo.Load(Path.Combine(folderPath, "folderinfo.json"));
        return folderInfo?.UidNext ?? 1;
    }

    /// <summary>
    /// Read-modify-write of folderinfo.json: it creates a fresh FolderInfo when none loads, bumps
    /// UidNext by one and stamps local time before saving.
    /// </summary>
    public void IncrementUidNext(string folderPath)
    {
        var fiName = Path.Combine(folderPath, "folderinfo.json");
        var folderInfo = FolderInfo.Load(fiName);
        folderInfo ??= new FolderInfo();
        folderInfo.UidNext++;
        folderInfo.LastUpdated = DateTime.Now;
        folderInfo.Save(fiName);
    }

    /// <summary>
    /// The header block runs up to the first empty line. All its lines are returned as headers, and
    /// the subject is taken from a line starting with "subject" in any case, plus any following
    /// lines that start with a space or tab.
    /// </summary>
    private static (string subject, string headers) RetrieveSubjectAndHeaders(string mailData)
    {
        string subject = string.Empty;
        string headers = string.Empty;
        StringBuilder headerLines = new StringBuilder();
        string? line;

        using (var reader = new StringReader(mailData))
        {
            bool contSubject = false;
            while ((line = reader.ReadLine()) != null) // At end of String, ReadLine returns null
            {
                if (string.IsNullOrEmpty(line)) // First empty line, end of headings
                {
                    break;
                }

                headerLines.AppendLine(line);

                // This check runs before the subject test so that the subject line itself, which
                // sets contSubject, is not treated as its own continuation.
                if (contSubject)
                {
                    if (line.StartsWith(' ') || line.StartsWith('\t')) // it's a continuation line
                    {
                        subject += " " + line;
                    }
                    else
                    {
                        contSubject = false;
                    }
                }

                if (line.StartsWith("subject", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Skips the eight characters of "Subject:". "Subject: Hello" gives "Hello",
                    // and a next line "\tWorld" appends " \tWorld" untrimmed.
                    subject = line[8..].Trim();
                    contSubject = true;
                }
            }

            headers = headerLines.ToString();
        }

        return (subject, headers);
    }

    private static DateTime GetFileDateTime(string fileName)
    {
        return new FileInfo(fileName).LastWriteTime;
    }

    private static void SetFileDateTime(string fileName, DateTime dateTime)
    {
        new FileInfo(fileName).LastWriteTime = dateTime;
    }

    /// <summary>
    /// Inserts one messages row for a file already copied into folderPath. The UIDL is the file
    /// name without extension, and the UID comes from folderinfo.json, which is incremented only
    /// after the insert succeeds. With UidNext 5, the row gets Uid 5 and the file then holds 6 for
    /// the next message.
    /// </summary>
    private async Task PutToMessagesTableAsync(AgmsAccount account, string folderPath, string folderName, string fileName)
    {
        var mailData = await File.ReadAllTextAsync(fileName);
        var (subject, headers) = RetrieveSubjectAndHeaders(mailData);

        var uidl = Path.GetFileNameWithoutExtension(fileName);

        await using var cmd = _conn.CreateCommand();
        var uid = GetUidNext(folderPath); // Determine the Uid for this message
        // The flags are fixed for imported mail: Seen and Recent true, the rest false, with an
        // empty FromAddress.
        cmd.CommandText =
            "INSERT INTO messages (GroupId,UserId,FolderName,UIDL,Uid,Received,Size,Seen,Answered,Flagged,Deleted,Draft,Recent,Headers,Subject,FromAddress) " +
            "VALUES (@GroupId,@UserId,@FolderName,@UIDL,@Uid,@Received,@Size,true,false,false,false,false,true,@Headers,@Subject,'')";
        // An empty ParentGroup falls back to "_default"; AdjustData normally fills ParentGroup
        // from the group name.
        cmd.Parameters.AddWithValue("@GroupId", string.IsNullOrEmpty(account.ParentGroup) ? "_default" : account.ParentGroup);
        cmd.Parameters.AddWithValue("@UserId", account.Id);
        cmd.Parameters.AddWithValue("@FolderName", folderName);
        cmd.Parameters.AddWithValue("@UIDL", uidl);
        cmd.Parameters.AddWithValue("@Uid", uid);
        // Received is the file's last write time, which the caller has just set from the source
        // file, which in turn came from the zip entry.
        cmd.Parameters.AddWithValue("@Received", GetFileDateTime(fileName));
        // Size is the character count of the decoded text, not the byte length of the file.
        cmd.Parameters.AddWithValue("@Size", mailData.Length);
        cmd.Parameters.AddWithValue("@Headers", headers);
        cmd.Parameters.AddWithValue("@Subject", subject);
        await cmd.ExecuteNonQueryAsync();
        _logger.LogDebug("Message with UIDL {uidl} has been inserted into the database for account {account}, folder {folderName}", uidl, account.Id, folderName);

        IncrementUidNext(folderPath);
    }

    /// <summary>
    /// Opens the connection and processes in dependency order: group, its domains, then each
    /// account with its logins and folders, then each folder's messages. The connection is closed
    /// in finally even when an insert or cancellation throws.
    /// </summary>
    private async Task PerformExportAsync(List<AgmsDomainGroup> data, string tempFolder, string dataFolder, string connString)
    {
        _logger.LogInformation("Using connection string {connString}", connString);
        _conn = new SqliteConnection(connString);
        await _conn.OpenAsync();

        try
        {
            foreach (var domainGroup in data)
            {
                await AddDomainGroupAsync(domainGroup.Name);

                foreach (var domainName in domainGroup.Domains)
                {
                    await AddDomainAsync(domainGroup.Name, domainName);
                }

                foreach (var account in domainGroup.Accounts)
                {
                    await AddAccountAsync(domainGroup.Name, account, dataFolder);

                    foreach (var login in account.Logins)
                    {
                        await AddLoginAsync(domainGroup.Name, account.Id, login);
                    }

                    foreach (var folder in account.Folders)
                    {
                        _logger.LogDebug("Processing folder {FolderName} for account {AccountId}", folder.Name, account.Id);
                        var mailRoot = Path.Combine(dataFolder, "mail");
                        // Builds the path as mail/<group>/<account>/<folder>; a folder name that
                        // resolves outside the mail root throws instead of creating a directory.
                        var folderPath = EnsureWithinFolder(mailRoot, Path.Combine(mailRoot, domainGroup.Name, account.Id, folder.Name));
                        if (!Directory.Exists(folderPath))
                        {
                            _logger.LogDebug("Creating folder {FolderPath}", folderPath);
                            Directory.CreateDirectory(folderPath);
                        }

                        for (var i = 0; i < folder.Messages.Count; i++)
                        {
                            var msg = folder.Messages[i];
                            _cancellationToken.ThrowIfCancellationRequested();
                            // Message paths from the XML are relative to the extraction folder and
                            // must stay inside it.
                            string sourceFileName = EnsureWithinFolder(tempFolder, Path.Combine(tempFolder, msg));
                            // Only the file name is kept, so any subfolders in the message path
                            // are flattened into the target folder.
                            string destFileName = Path.Combine(folderPath, Path.GetFileName(msg));

                            _logger.LogDebug("Copying file {MailFileName}", Path.GetFileName(msg));
                            // The percentage is taken before the copy. With 4 messages it reports
                            // 0, 25, 50 and 75.
                            _progress?.Report(new ProgressRecord { Message = $"Copying messages: account \"{account.Id}\" folder \"{folder.Name}\"", Perc = (100 * i) / folder.Messages.Count });

                            // A message listed in the XML but missing from the archive is skipped
                            // and gets no messages row.
                            if (File.Exists(sourceFileName))
                            {
                                await using (var sourceStream = new FileStream(sourceFileName, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, true))
                                await using (var destStream = new FileStream(destFileName, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true))
                                    await sourceStream.CopyToAsync(destStream, 81920, _cancellationToken);

                                // The timestamp must be copied before PutToMessagesTableAsync,
                                // which reads it as the Received value.
                                SetFileDateTime(destFileName, GetFileDateTime(sourceFileName));
                                await PutToMessagesTableAsync(account, folderPath, folder.Name, destFileName);
                            }
                        }
                    }
                }
            }
        }
        finally
        {
            await _conn.CloseAsync();
        }
    }

    /// <summary>
    /// Recreates tempFolder empty, then extracts each entry with its modification time. Each
    /// entry's resolved path must lie under tempFolder, otherwise the whole extraction throws.
    /// Cancellation is checked per entry and passed into each copy.
    /// </summary>
    private async Task UnzipFileAsync(string zipFilePath, string tempFolder)
    {
        // Clean up temp folder if it exists
        if (Directory.Exists(tempFolder))
        {
            Directory.Delete(tempFolder, true);
        }

        _logger.LogInformation("Unzipping file {ZipFilePath} to folder {ExtractToFolder}", zipFilePath, tempFolder);
        Directory.CreateDirectory(tempFolder);
        await using var zipStream = new FileStream(zipFilePath, FileMode.Open, FileAccess.Read);
        using var archive = new ZipArchive(zipStream, ZipArchiveMode.Read);

        int totalEntries = archive.Entries.Count;
        int processedEntries = 0;
        foreach (var entry in archive.Entries)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            // Normalize entry path to handle any path separators
            string destinationPath = Path.GetFullPath(Path.Combine(tempFolder, entry.FullName));

            // Ensure the destination path is within the temp folder to prevent security issues
            if (!destinationPath.StartsWith(Path.TrimEndingDirectorySeparator(tempFolder) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new InvalidOperationException("Entry is outside target directory");
            }

            // If entry is a directory, create it
            if (Path.GetFileName(destinationPath).Length == 0)
            {
                Directory.CreateDirectory(destinationPath);
            }
            else
            {
                // Ensure the directory exists
                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);
                // Extract file and preserve last modified time
                await using (var entryStream = entry.Open())
                await using (var fileStream = new FileStream(
                    destinationPath,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None,
                    81920, // 80 KB buffer size
                    useAsync: true))
                    await entryStream.CopyToAsync(fileStream, 81920, _cancellationToken);

                // The entry's DateTimeOffset is reduced to its DateTime part, so the offset is
                // dropped and the clock time is kept as recorded.
                SetFileDateTime(destinationPath, entry.LastWriteTime.DateTime);
            }

            processedEntries++;
            // This is incremented before reporting, so the last entry reports 100; with 8 entries,
            // the third reports 37. An empty archive never enters the loop, so there is no
            // division by zero.
            _progress?.Report(new ProgressRecord { Message = "Extracting data", Perc = (processedEntries * 100) / totalEntries });
        }

        _logger.LogInformation("Unzipping completed to {ExtractToFolder}", tempFolder);
        _progress?.Report(new ProgressRecord { Message = "Unzipping completed." });
    }

    /// <summary>
    /// Reads the whole export with XmlSerializer as a list of domain groups. It throws up front
    /// when the path is blank or the file is absent.
    /// </summary>
    private List<AgmsDomainGroup> DeserializeAgmsDomainGroupsFromFile(string filePath)
    {
        _logger.LogInformation("Starting deserialization from file: {FilePath}", filePath);
        // Check if the input file path is empty
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
        {
            throw new Exception("Input file path is empty or file does not exist.");
        }

        var s = new XmlSerializer(typeof(List<AgmsDomainGroup>));
        using Stream reader = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        var data = s.Deserialize(reader) as List<AgmsDomainGroup>;

        // The "as" cast yields null when the root object is not the expected list type, which is
        // turned into an explicit error here.
        if (data == null)
        {
            throw new Exception("The file does not contain the expected data structure.");
        }

        return data;
    }

    /// <summary>
    /// Normalizes the data in place. Group names and account ids are trimmed, lowercased, spaces
    /// turn into underscores and a double underscore is collapsed, so " Sales  Team " becomes
    /// "sales_team". Domains and logins are trimmed and lowercased, while passwords, folder names
    /// and message paths are only trimmed.
    /// </summary>
    private void AdjustData(ref List<AgmsDomainGroup> data)
    {
        if (data == null)
        {
            return;
        }

        _logger.LogInformation("Adjusting deserialized data...");
        foreach (var dg in data)
        {
            dg.Name = dg.Name.Trim().ToLowerInvariant().Replace(' ', '_').Replace("__", "_");
            for (var d = 0; d < dg.Domains.Count; d++)
            {
                dg.Domains[d] = dg.Domains[d].Trim().ToLowerInvariant();
            }

            foreach (var acc in dg.Accounts)
            {
                // ParentGroup is filled here because AddDirectoriesForNewAccount and
                // PutToMessagesTableAsync read the group from the account, not from the loop.
                acc.ParentGroup = dg.Name;
                acc.Id = acc.Id.Trim().ToLowerInvariant().Replace(' ', '_').Replace("__", "_");
                acc.Password = acc.Password.Trim();

                for (var j = 0; j < acc.Logins.Count; j++)
                {
                    acc.Logins[j] = acc.Logins[j].Trim().ToLowerInvariant();
                }

                foreach (var folder in acc.Folders)
                {
                    folder.Name = folder.Name.Trim();
                    for (var k = 0; k < folder.Messages.Count; k++)
                    {
                        folder.Messages[k] = folder.Messages[k].Trim();
                    }
                }
            }
        }

        _logger.LogInformation("Data adjustment completed.");
    }
    #endregion

    /// <summary>
    /// Runs one whole import; the numbered steps must stay in this order. The database is copied
    /// before any insert, the XML only exists after extraction, and normalization must precede the
    /// empty check and the export.
    /// </summary>
    public async Task ExecuteAsync(string zipFilePath, string dataFolder, IProgress<ProgressRecord>? progress = null, CancellationToken cancellationToken = default)
    {
        // A null progress keeps the reporter from an earlier call, since one instance can serve
        // several imports.
        _progress = progress ?? _progress;
        _cancellationToken = cancellationToken;
        _domainGroupsCount = _domainsCount = _accountsCount = _loginsCount = 0;

        progress?.Report(new ProgressRecord { Message = "Starting the import from GalraNex..." });

        // 1) Unzip archive to a temp folder
        var tempFolder = Path.Combine(Path.GetTempPath(), "AgmsUnzip", Guid.NewGuid().ToString());
        await UnzipFileAsync(zipFilePath, tempFolder);

        // 2) Copy agms.dat to dataFolder
        CopyDatFile(dataFolder);

        // 3) Mailstore init data
        var connString = "Data Source=" + Path.Combine(dataFolder, "agms.dat");

        // 4) Deserialize the xml data
        var data = DeserializeAgmsDomainGroupsFromFile(Path.Combine(tempFolder, "AgmsExport.xml"));

        // 5) Adjust the data
        AdjustData(ref data);

        // The null or empty check runs after AdjustData, which returns early on null rather than
        // throwing.
        if (data == null || data.Count == 0)
        {
            throw new Exception("No domain groups found in the exported data.");
        }

        // 6) Export the data to agms.dat
        await PerformExportAsync(data, tempFolder, dataFolder, connString);

        // The counts include only rows newly inserted in this run; entries skipped as existing are
        // left out.
        progress?.Report(new ProgressRecord
        {
            Message = $"Added {_domainGroupsCount} domain groups, {_domainsCount} domains, {_accountsCount} accounts and {_loginsCount} logins"
        });

        // 7) Delete the temporary files
        Directory.Delete(tempFolder, true);

        _logger.LogInformation("The result {result}", Result);
    }
}
