/*
 * Each test builds a fresh run with Farm and starts the program through Update. It then checks
 * what the run leaves behind: snapshot files in the App folder and its WSSXMLData archive, event
 * instance IDs that Events reads back, and rows of db/Reports.db that Sql reads.
 */
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests;

/// <summary>
/// Program 001: collects the farm of tests/data/farm.xml into a snapshot and loads every snapshot
/// into the SQLite files of folder db.
/// </summary>
public class CollectUpdateTests
{
    private const string Exe = "UpdateWindowsSharePointServices.exe";

    private static ProgramRun Farm()
    {
        ProgramRun run = new("001_microsoftCollectandupdateSharePo");
        run.Environment["SHAREPOINT_FARM"] = ProgramRun.Data("farm.xml");
        // Mono's local event log type stores each entry as a file under the given folder, one
        // subfolder per log, and Events reads those files from the Application subfolder.
        run.Environment["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(run.Home, "events");
        Directory.CreateDirectory(Path.Combine(run.Home, "db"));
        return run;
    }

    /// <summary>
    /// With no arguments given, the program gets -d Reports and -s set to the db folder, so the
    /// SqlClient stub writes to db/Reports.db; passing any argument replaces both.
    /// </summary>
    private static string Update(ProgramRun run, params string[] args) =>
        run.Start(Exe, args.Length > 0 ? args : new[] { "-d", "Reports", "-s", Path.Combine(run.Home, "db") });

    private static string Archive(ProgramRun run) => Path.Combine(run.App, "WSSXMLData");

    private static List<int> Events(ProgramRun run) =>
        Directory.GetFiles(Path.Combine(run.Home, "events", "Application"), "*.log")
            .Select(f => int.Parse(Regex.Match(File.ReadAllText(f), @"InstanceID: (\d+)").Groups[1].Value)).ToList();

    /// <summary>
    /// The sqlite3 shell prints each row on its own line with columns joined by "|", the form of
    /// the expected strings below.
    /// </summary>
    private static string Sql(ProgramRun run, string query)
    {
        ProcessStartInfo start = new("sqlite3", new[] { Path.Combine(run.Home, "db", "Reports.db"), query })
        {
            RedirectStandardOutput = true,
        };
        using Process sqlite = Process.Start(start);
        string rows = sqlite.StandardOutput.ReadToEnd().Trim();
        sqlite.WaitForExit();
        return rows;
    }

    [Fact]
    public void CollectWritesTheReadyServersFarmIntoOneSnapshot()
    {
        using ProgramRun run = Farm();
        Update(run);

        string snapshot = Assert.Single(Directory.GetFiles(Archive(run)));
        Assert.Matches(@"/\d{14}_WindowsSharePointServices\.xml$", snapshot);
        DataSet farm = new();
        farm.ReadXml(snapshot);
        DataTableCollection t = farm.Tables;
        Assert.Single(t["WssGlobal"].Rows);
        Assert.Equal(2, t["WssWebServer"].Rows.Count);
        Assert.Equal("Intranet", Assert.Single(t["WssVirtualServer"].Select()).Field<string>("Description"));
        Assert.Single(t["WssContentDatabase"].Rows);
        Assert.Single(t["WssSite"].Rows);
        Assert.Equal(new[] { "true", "false" }, t["WssWeb"].Select().Select(w => w.Field<string>("IsADMailEnabled")));
        Assert.Equal(new[] { "", "images", "Shared Documents", "2026", "", "Lists" },
            t["WssFolder"].Select().Select(f => f.Field<string>("Name")));
        Assert.Equal(new[] { "default.aspx", "plan.doc", "budget.xls", "tasks.xml" },
            t["WssFile"].Select().Select(f => f.Field<string>("Name")));
        Assert.Equal(3, t["WssWebAllUser"].Rows.Count);
        Assert.Equal(2, t["WssWebUser"].Rows.Count);
        Assert.Superset(new HashSet<int> { 10000, 10002, 10111 }, Events(run).ToHashSet());
    }

    [Theory]
    [InlineData("-s", 50001)]
    [InlineData("-d", 50002)]
    public void AMissingParameterPrintsTheUsageAndCollectsNothing(string given, int error)
    {
        using ProgramRun run = Farm();
        // Only one flag is passed: giving -s leaves -d missing, which must log event 50001 and
        // nothing else, and giving -d must log only 50002.
        string output = Update(run, given, "value");

        Assert.Contains("Usage: UpdateWindowsSharePointServices -d <SqlServer Database Name> -s <SQLServer>", output);
        Assert.Equal(new[] { error }, Events(run));
        Assert.Empty(Directory.GetFiles(run.App, "*.xml", SearchOption.AllDirectories));
    }

    [Fact]
    public void LoadStoresEverySnapshotInTheDatabaseAndArchivesIt()
    {
        using ProgramRun run = Farm();
        string earlier = "20261201000000_WindowsSharePointServices.xml";
        // The file goes into App, where the load looks for snapshots, so two snapshots are loaded
        // and both end up in the archive.
        File.Copy(ProgramRun.Data("earlier_WindowsSharePointServices.xml"), Path.Combine(run.App, earlier));

        string output = Update(run);

        Assert.Equal(0, run.ExitCode);
        Assert.Contains("Done.", output);
        Assert.Contains(10010, Events(run));
        Assert.Empty(Directory.GetFiles(run.App, "*.xml"));
        Assert.Equal(2, Directory.GetFiles(Archive(run), "*_WindowsSharePointServices.xml").Length);
        Assert.True(File.Exists(Path.Combine(Archive(run), earlier)));
        // Each count sums both snapshots. Global 2 is one row from each. Site 2, against the new
        // farm's single site, means the earlier file holds one site. Folder 6 and File 4 match the
        // new farm alone.
        Assert.Equal("2|2|1|1|2|2|3|2|6|4", Sql(run, "select " + string.Join(", ",
            new[] { "Global", "WebServer", "VirtualServer", "ContentDatabase", "Site", "Web", "WebAllUser", "WebUser", "Folder", "File" }
                .Select(table => "(select count(*) from Wss" + table + ")"))));
        // The comparison gives 1 for the OLDHOST row, so sorting descending puts that row first
        // and the new snapshot's row, named after this machine, second.
        Assert.Equal("OLDHOST|0\n" + Environment.MachineName + "|0",
            Sql(run, "select deployServer, useHostHeaderAsSiteName from WssGlobal order by deployServer = 'OLDHOST' desc"));
        Assert.Equal("2", Sql(run, "select count(*) from WssSite where lockIssue is null"));
    }

    [Fact]
    public void CleanUpDeletesArchivedFilesOlderThanTenDays()
    {
        using ProgramRun run = Farm();
        Directory.CreateDirectory(Archive(run));
        // Ages of 11 and 9 days lie on either side of the ten-day limit.
        foreach (var (name, age) in new[] { ("old.xml", -11), ("recent.xml", -9) })
        {
            File.WriteAllText(Path.Combine(Archive(run), name), "<NewDataSet />");
            File.SetLastWriteTime(Path.Combine(Archive(run), name), DateTime.Now.AddDays(age));
        }

        Update(run);

        Assert.False(File.Exists(Path.Combine(Archive(run), "old.xml")));
        Assert.True(File.Exists(Path.Combine(Archive(run), "recent.xml")));
    }

    [Fact]
    public void ASnapshotThatIsNotXmlStopsTheRunAndStaysWhereItWas()
    {
        using ProgramRun run = Farm();
        string broken = Path.Combine(run.App, "20261201000000_WindowsSharePointServices.xml");
        // The unclosed elements make the file fail to parse.
        File.WriteAllText(broken, "<NewDataSet><WssGlobal>");

        string output = Update(run);

        Assert.Equal(1, run.ExitCode);
        Assert.Contains("Error reading WindowsSharePointServices XML file", output);
        Assert.Contains(50004, Events(run));
        // The broken snapshot is neither loaded nor moved to the archive.
        Assert.True(File.Exists(broken));
    }
}
