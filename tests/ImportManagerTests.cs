/*
 * Runs imports end to end: each test writes an AgmsExport.xml with the Xml, Group, Account and
 * Message helpers, zips it with MakeExport and calls ExecuteAsync on an ImportManager made by
 * NewImportManager. It then reads agms.dat in the data folder through Query and checks the mail
 * files and folderinfo.json. Message must be called before MakeExport, because it only records the
 * file in _messageFiles and MakeExport zips what is recorded. Each test instance works in its own
 * Guid-named temp folder, which Dispose deletes.
 */
using System.IO.Compression;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Xunit;

namespace ImportFromGalraNex.Tests;

/// <summary>
/// Runs imports through ImportManager as the host makes it, with exports and a data folder made in
/// a temp folder, and agms.dat in the current folder as the program has it.
/// </summary>
public class ImportManagerTests : IDisposable
{
    /// <summary>
    /// Every zip entry gets this date, so a test can compare it with the last-write time of a
    /// message file that the import has written.
    /// </summary>
    private static readonly DateTime MessageTime = new(2021, 3, 4, 5, 6, 8);
    private readonly string _tempFolder = Path.Combine(Path.GetTempPath(), "ImportManagerTests", Guid.NewGuid().ToString());
    private readonly string _dataFolder;
    /// <summary>
    /// Maps zip entry paths to their text. It is filled by Message and by MakeExport and is never
    /// cleared, so a second MakeExport in the same test would zip the earlier files too.
    /// </summary>
    private readonly Dictionary<string, string> _messageFiles = [];

    /// <summary>
    /// Sets up the SQLite native provider once, before any SqliteConnection in Query is opened.
    /// </summary>
    static ImportManagerTests() => SQLitePCL.Batteries.Init();

    /// <summary>
    /// CreateDirectory also creates the temp folder above it, and FullName gives the absolute path
    /// that is passed to the import.
    /// </summary>
    public ImportManagerTests() => _dataFolder = Directory.CreateDirectory(Path.Combine(_tempFolder, "data")).FullName;

    /// <summary>
    /// Deletes recursively, taking the zips, agms.dat and the mail tree with it.
    /// </summary>
    public void Dispose() => Directory.Delete(_tempFolder, true);

    [Fact]
    public async Task ImportAddsTheRowsAndTheMessageFiles()
    {
        var reports = new Reports();
        // Three messages in two folders. The test expects UIDL to count 1, 2, 3 across the account
        // while Uid starts again at 1 in Sent.
        var zip = MakeExport(Xml(Group("sales", ["example.com"],
            Account("john", ["john@example.com"], ("INBOX", [Message("m/1.eml"), Message("m/2.eml")]), ("Sent", [Message("m/3.eml")])))));

        await NewImportManager().ExecuteAsync(zip, _dataFolder, reports);

        Assert.Equal(["sales"], Query("SELECT GroupId FROM domaingroups"));
        Assert.Equal(["sales example.com"], Query("SELECT GroupId || ' ' || DomainName FROM domains"));
        Assert.Equal(["john HASH_pw john@example.com"], Query("SELECT AccountId || ' ' || Password || ' ' || Logins FROM accounts"));
        Assert.Equal(["john john@example.com"], Query("SELECT AccountId || ' ' || Login FROM logins"));
        Assert.Equal(["INBOX 1 1", "INBOX 2 2", "Sent 3 1"], Query("SELECT FolderName || ' ' || UIDL || ' ' || Uid FROM messages ORDER BY RecNo"));
        var inbox = Path.Combine(_dataFolder, "mail", "sales", "john", "INBOX");
        // The file's time is expected to come from its zip entry, not from when it was written.
        Assert.Equal(MessageTime, File.GetLastWriteTime(Path.Combine(inbox, "2.eml")));
        Assert.Equal("Subject: m/3.eml", File.ReadAllText(Path.Combine(_dataFolder, "mail", "sales", "john", "Sent", "3.eml")).Split('\r')[0]);
        // INBOX received UIDs 1 and 2, so the next one is expected to be 3.
        Assert.Equal(3, FolderInfo.Load(Path.Combine(inbox, "folderinfo.json"))!.UidNext);
        Assert.Equal("Added 1 domain groups, 1 domains, 1 accounts and 1 logins", reports.Last());
    }

    [Theory]
    [InlineData(null, "Input file path is empty or file does not exist.")]
    [InlineData("<ArrayOfAgmsDomainGroup />", "No domain groups found in the exported data.")]
    public async Task BadExportIsRefused(string? xml, string error)
    {
        // With null, the zip holds no AgmsExport.xml, because a new test instance starts with an
        // empty _messageFiles.
        var zip = MakeExport(xml);

        // ThrowsAsync only matches the exact Exception type, not a subclass of it.
        var exception = await Assert.ThrowsAsync<Exception>(() => NewImportManager().ExecuteAsync(zip, _dataFolder));

        Assert.Equal(error, exception.Message);
    }

    [Fact]
    public async Task CancelledImportStopsBeforeTheStore()
    {
        var zip = MakeExport(Xml(Group("sales", ["example.com"], Account("john", [], ("INBOX", [Message("m/1.eml")])))));

        // The token is already cancelled. ThrowsAnyAsync also accepts subclasses such as
        // TaskCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => NewImportManager().ExecuteAsync(zip, _dataFolder, null, new CancellationToken(true)));

        Assert.False(File.Exists(Path.Combine(_dataFolder, "agms.dat")));
    }

    [Fact]
    public async Task NamesAreNormalisedAndRepeatsAddedOnce()
    {
        var reports = new Reports();
        // The test expects names to be trimmed, runs of inner spaces to become one underscore and
        // text to be lowercased, so " Sales  Team " and "SALES TEAM" both give sales_team and are
        // added once.
        var zip = MakeExport(Xml(
            Group(" Sales  Team ", ["Example.COM", " example.com "], Account(" John  Doe ", ["John@Example.com", "john@example.com "])),
            Group("SALES TEAM", ["example.com"])));

        await NewImportManager().ExecuteAsync(zip, _dataFolder, reports);

        Assert.Equal(["sales_team"], Query("SELECT GroupId FROM domaingroups"));
        Assert.Equal(["example.com"], Query("SELECT DomainName FROM domains"));
        Assert.Equal(["john_doe"], Query("SELECT AccountId FROM accounts"));
        Assert.Equal(["john@example.com"], Query("SELECT Login FROM logins"));
        Assert.True(Directory.Exists(Path.Combine(_dataFolder, "mail", "sales_team", "john_doe", "INBOX")));
        Assert.Equal("Added 1 domain groups, 1 domains, 1 accounts and 1 logins", reports.Last());
    }

    [Fact]
    public async Task SecondImportGoesOnFromUidNext()
    {
        // The group has no domains and the account has no logins, so the second report expects 0
        // for both.
        var zip = MakeExport(Xml(Group("sales", [], Account("john", [], ("INBOX", [Message("m/1.eml"), Message("m/2.eml")])))));

        var reports = new Reports();
        var importManager = NewImportManager();

        await importManager.ExecuteAsync(zip, _dataFolder);
        await importManager.ExecuteAsync(zip, _dataFolder, reports);

        // The first run uses UIDs 1 and 2 and leaves UidNext at 3. Importing the same two messages
        // again is expected to give 3 and 4, leaving UidNext at 5.
        Assert.Equal(["3", "4"], Query("SELECT Uid FROM messages ORDER BY RecNo"));
        Assert.Equal(5, FolderInfo.Load(Path.Combine(_dataFolder, "mail", "sales", "john", "INBOX", "folderinfo.json"))!.UidNext);
        Assert.Equal("Added 1 domain groups, 0 domains, 1 accounts and 0 logins", reports.Last());
    }

    [Fact]
    public async Task SubjectTakesItsFoldedLine()
    {
        // The Subject header is folded onto a second line. The later "Subject:" comes after the
        // blank line, so it belongs to the body.
        var mail = "Subject: Quarterly\r\n report\r\nFrom: a@example.com\r\n\r\nSubject: not a header\r\n";
        var zip = MakeExport(Xml(Group("sales", [], Account("john", [], ("INBOX", [Message("m/1.eml", mail)])))));

        await NewImportManager().ExecuteAsync(zip, _dataFolder);

        // Whitespace runs are collapsed, so the test passes however the fold's CRLF and space are
        // unfolded.
        Assert.Equal(["Quarterly report"], Query("SELECT Subject FROM messages").Select(s => Regex.Replace(s, @"\s+", " ")));
        Assert.DoesNotContain("not a header", Query("SELECT Headers FROM messages")[0]);
    }

    [Fact]
    public async Task AccountIdLeavingMailIsRefused()
    {
        // An Id that climbs out of the mail folder is expected to throw, and no folder may appear
        // outside it.
        var zip = MakeExport(Xml(Group("sales", [], Account("../../outside", []))));

        await Assert.ThrowsAsync<InvalidOperationException>(() => NewImportManager().ExecuteAsync(zip, _dataFolder));

        Assert.False(Directory.Exists(Path.Combine(_dataFolder, "outside")));
    }

    /// <summary>
    /// Builds the manager through dependency injection, with Serilog as the logging provider.
    /// </summary>
    private static IImportManager NewImportManager() =>
        new ServiceCollection()
            .AddLogging(builder => builder.AddSerilog())
            .AddSingleton<IImportManager, ImportManager>()
            .BuildServiceProvider()
            .GetRequiredService<IImportManager>();

    /// <summary>
    /// Zips AgmsExport.xml, where given, and the message files named so far, dated MessageTime.
    /// </summary>
    private string MakeExport(string? xml)
    {
        var zipPath = Path.Combine(_tempFolder, Guid.NewGuid() + ".zip");
        // The archive is disposed when the method returns, which completes the zip before its path
        // is handed to the import.
        using var archive = new ZipArchive(File.Create(zipPath), ZipArchiveMode.Create);
        if (xml != null)
        {
            _messageFiles["AgmsExport.xml"] = xml;
        }

        foreach (var file in _messageFiles)
        {
            var entry = archive.CreateEntry(file.Key);
            entry.LastWriteTime = MessageTime;
            // The writer closes its entry at the end of each pass. In Create mode only one entry
            // may be open at a time.
            using var writer = new StreamWriter(entry.Open());
            writer.Write(file.Value);
        }

        return zipPath;
    }

    private string Message(string path, string? text = null)
    {
        // By default the message is a minimal mail whose Subject is its own path, which lets a
        // test find a file by its content.
        _messageFiles[path] = text ?? $"Subject: {path}\r\nFrom: a@example.com\r\n\r\nBody\r\n";
        return path;
    }

    private static string Xml(params string[] groups) => $"<ArrayOfAgmsDomainGroup>{string.Concat(groups)}</ArrayOfAgmsDomainGroup>";

    private static string Group(string name, string[] domains, params string[] accounts) =>
        $"<AgmsDomainGroup><Name>{name}</Name><Domains>{Strings(domains)}</Domains><Accounts>{string.Concat(accounts)}</Accounts></AgmsDomainGroup>";

    private static string Account(string id, string[] logins, params (string Name, string[] Messages)[] folders) =>
        $"<AgmsAccount><Id>{id}</Id><Password>pw</Password><Logins>{Strings(logins)}</Logins><Folders>" +
        string.Concat(folders.Select(f => $"<AgmsFolder><Name>{f.Name}</Name><Messages>{Strings(f.Messages)}</Messages></AgmsFolder>")) +
        "</Folders></AgmsAccount>";

    /// <summary>
    /// Wraps each value in a string element, the form XmlSerializer uses for a List&lt;string&gt;.
    /// </summary>
    private static string Strings(IEnumerable<string> values) => string.Concat(values.Select(v => $"<string>{v}</string>"));

    private List<string> Query(string sql)
    {
        using var connection = new SqliteConnection("Data Source=" + Path.Combine(_dataFolder, "agms.dat"));
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        using var reader = command.ExecuteReader();
        var rows = new List<string>();
        while (reader.Read())
        {
            // Only the first column is read as text, so a query that needs several fields joins
            // them with || into one column.
            rows.Add(reader.GetString(0));
        }

        return rows;
    }

    /// <summary>
    /// Keeps the reported messages as they come, on the import's own thread.
    /// </summary>
    private sealed class Reports : List<string>, IProgress<ProgressRecord>
    {
        /// <summary>
        /// Called directly rather than through Progress&lt;T&gt;, so each message is added before
        /// the import goes on, and Last() gives the final report.
        /// </summary>
        public void Report(ProgressRecord value) => Add(value.Message);
    }
}
