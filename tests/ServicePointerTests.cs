/*
 * Runs a built utility end to end under Mono. Each test gets a fresh ProgramRun whose
 * DIRECTORY_LDIF environment variable points at a private copy of the directory data, then checks
 * what the program printed, the XML map or log it wrote, or the directory file it rewrote. Some
 * tests change that file before starting the program, and the /s test runs /g first so the map it
 * reads exists. Disposing a run deletes its Home, so tests share no files.
 */
using System.Xml;
using Xunit;

namespace Tests;

/// <summary>
/// Program 002 against the directory of tests/data/directory.ldif: a hosting OU with one reseller and
/// two customers, of which only the first has service types.
/// </summary>
public class ServicePointerTests
{
    private const string Exe = "ServicePointerUpgradeUtility.exe";
    /// <summary>
    /// The DN suffix both customers share: "OU=Customer1" + Customers is Customer1's DN.
    /// </summary>
    private const string Customers = ",OU=Reseller1,OU=Hosting,DC=example,DC=com";
    /// <summary>
    /// Joined between a container CN and a customer name: "CN=WebSites" + Services + "Customer2" +
    /// Customers is the WebSites container of Customer2.
    /// </summary>
    private const string Services = ",CN=Services,CN=_Private,OU=";

    private static ProgramRun Directory()
    {
        ProgramRun run = new("002_ServicePointerUpgradeUtility");
        // Set before any Start, which copies Environment into the process, so the program reads
        // and rewrites this run's copy in Home rather than the shared data file.
        run.Environment["DIRECTORY_LDIF"] = Path.Combine(run.Home, "directory.ldif");
        File.Copy(ProgramRun.Data("directory.ldif"), run.Environment["DIRECTORY_LDIF"]);
        return run;
    }

    /// <summary>
    /// Runs as the current user, since no user is passed.
    /// </summary>
    private static string Utility(ProgramRun run, params string[] args) => run.Start(Exe, args);

    /// <summary>
    /// The directory's entries by DN, ignoring case, each with its "attribute: value" lines.
    /// </summary>
    private static Dictionary<string, string[]> Entries(ProgramRun run) =>
        File.ReadAllText(run.Environment["DIRECTORY_LDIF"]).Split("\n\n", StringSplitOptions.RemoveEmptyEntries)
            .Select(entry => entry.Trim().Split('\n'))
            .ToDictionary(lines => lines[0].Substring(4), lines => lines[1..], StringComparer.OrdinalIgnoreCase);

    [Theory]
    [InlineData("map.xml")]
    [InlineData(@"C:\map.xml")]
    public void GetWritesEveryCustomersServicePointersToTheFileAndLogs(string file)
    {
        using ProgramRun run = Directory();
        // Under Mono, a drive letter is a folder of the working directory.
        System.IO.Directory.CreateDirectory(Path.Combine(run.App, "C:"));
        // Afterwards the test reads upgrade_get.log from App, the working directory.
        Utility(run, "/g", file, "/l");

        XmlDocument map = new();
        // Backslashes become slashes, so "C:\map.xml" is found at App/C:/map.xml in the folder
        // made above; "map.xml" is unchanged.
        map.Load(Path.Combine(run.App, file.Replace('\\', '/')));
        XmlNodeList customers = map.SelectNodes("/Hosting/Resellers/Reseller/Customers/Customer");
        Assert.Equal(new[] { "OU=Customer1" + Customers, "OU=Customer2" + Customers },
            customers.Cast<XmlNode>().Select(c => c["Dn"].InnerText));
        // Customer2 has no service types in the data, so its Customer element has no ServiceTypes
        // child at all.
        Assert.Null(customers[1]["ServiceTypes"]);
        Assert.Equal(4, customers[0].SelectNodes("ServiceTypes/ServiceTypeCollection").Count);
        XmlNode site = customers[0].SelectSingleNode("ServiceTypes/ServiceTypeCollection/ServiceInstances/ServiceInstance");
        Assert.Equal("IIS://web01/W3SVC/7",
            site.SelectSingleNode("Properties/ServiceProperty[PropertyName='displayName']/PropertyValue").InnerText);
        // A multivalued attribute becomes one ServiceProperty per value, in order.
        Assert.Equal(new[] { "top", "serviceConnectionPoint" },
            site.SelectNodes("Properties/ServiceProperty[PropertyName='objectClass']/PropertyValue").Cast<XmlNode>().Select(v => v.InnerText));
        Assert.Equal("contosoweb",
            site.SelectSingleNode("InstanceChildren/ServiceInstanceChild/Properties/ServiceProperty[PropertyName='cn']/PropertyValue").InnerText);
        Assert.Contains("Processing Customer: Customer2", File.ReadAllText(Path.Combine(run.App, "upgrade_get.log")));
    }

    [Fact]
    public void SetRebuildsEachCustomersOwnServiceTypesInTheNewFormat()
    {
        using ProgramRun run = Directory();
        string web = "CN=WebSites" + Services + "Customer2" + Customers;
        // Adds an old-shape Services tree to Customer2: one site with one child container. Blank
        // lines separate the entries, as the split in Entries expects.
        File.AppendAllText(run.Environment["DIRECTORY_LDIF"], string.Join("\n",
            "dn: CN=Services,CN=_Private,OU=Customer2" + Customers, "objectClass: container", "cn: Services", "",
            "dn: " + web, "objectClass: container", "cn: WebSites", "",
            "dn: CN=www.fabrikam.test," + web, "objectClass: serviceConnectionPoint", "cn: www.fabrikam.test",
            "displayName: IIS://web02/W3SVC/9", "",
            "dn: CN=fabrikamweb,CN=www.fabrikam.test," + web, "objectClass: container", "cn: fabrikamweb", ""));
        // The /s run reads the map that this /g run writes, so this order is required.
        Utility(run, "/g", "map.xml");

        Utility(run, "/s", "map.xml");

        Dictionary<string, string[]> entries = Entries(run);
        // No DN containing "CN=NEW" may be left in the rewritten file.
        Assert.DoesNotContain(entries.Keys, dn => dn.Contains("CN=NEW", StringComparison.OrdinalIgnoreCase));
        string customer1 = "OU=Customer1" + Customers;
        Assert.Equal(new[] { "objectClass: msHostingIISService", "cn: www.contoso.test", "msHostingServiceLocation: contosoweb",
                "msHostingServerName: web01", "msHostingSubscriberDN: " + customer1, "msHostingWebSiteName: www.contoso.test",
                "msHostingWebSiteID: 7", "msHostingObjectType: IISWebServer" },
            entries["CN=www.contoso.test,CN=WebSites" + Services + "Customer1" + Customers]);
        Assert.Equal(new[] { "objectClass: msHostingSQLService", "cn: SalesDb", "msHostingServiceLocation: SQLCLUSTER1",
                "msHostingServerName: sql01", "msHostingSubscriberDN: " + customer1, "msHostingDatabaseName: SalesDb" },
            entries["CN=SalesDb,CN=SQLDatabases" + Services + "Customer1" + Customers]);
        Assert.Equal(new[] { "objectClass: msHostingGenericService", "cn: contoso.test", "msHostingSubscriberDN: " + customer1 },
            entries["CN=contoso.test,CN=DNSZones" + Services + "Customer1" + Customers]);
        Assert.Contains("msHostingServiceLocation: ftp.contoso.test",
            entries["CN=ftp.contoso.test,CN=FTPSites" + Services + "Customer1" + Customers]);
        // Only the site remains under WebSites; its child is gone. The comparison is
        // case-sensitive, so this also expects the rewritten DN to begin with a lowercase "cn=".
        Assert.Equal(new[] { "cn=www.fabrikam.test," + web },
            entries.Keys.Where(dn => dn.EndsWith("," + web, StringComparison.OrdinalIgnoreCase)));
        // The "CN=" key still matches because Entries builds its dictionary with a
        // case-insensitive comparer.
        Assert.Contains("msHostingSubscriberDN: OU=Customer2" + Customers, entries["CN=www.fabrikam.test," + web]);
        // Customer2 had no FTP sites, so no FTPSites container should be created for it.
        Assert.DoesNotContain(entries.Keys, dn => dn.StartsWith("CN=FTPSites" + Services + "Customer2", StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public void SetStopsWhenTheSchemaExtensionsAreNotInstalled()
    {
        using ProgramRun run = Directory();
        string ldif = run.Environment["DIRECTORY_LDIF"];
        // Dropping every msHostingSchemaVersion line leaves a directory without the schema
        // version.
        File.WriteAllLines(ldif, File.ReadAllLines(ldif).Where(line => !line.StartsWith("msHostingSchemaVersion")));

        // No /g run comes first, so map.xml is absent; the schema message is expected anyway.
        string output = Utility(run, "/s", "map.xml");

        Assert.Contains("Hosting Schema extensions are not installed.", output);
    }

    /// <summary>
    /// The first value is the expected text, and the rest become the args array.
    /// </summary>
    [Theory]
    [InlineData("Should not enter both /g and /s", "/g", "a", "/s", "b")]
    [InlineData("/?\t\tDisplays usage information about the utility", "/?")]
    public void ArgumentsThatAskForNoJobPrintTheUsage(string expected, params string[] args)
    {
        using ProgramRun run = Directory();
        string output = Utility(run, args);

        Assert.Contains(expected, output);
        Assert.Contains("Service Pointer Upgrade Utility", output);
        // "a" would be the /g output file, so its absence shows no job ran.
        Assert.False(File.Exists(Path.Combine(run.App, "a")));
    }

    [Fact]
    public void AUserOutsideDomainAdminsIsTurnedAway()
    {
        using ProgramRun run = Directory();
        // setpriv starts mono with this user and group id and no supplementary groups.
        string output = run.Start(Exe, new[] { "/?" }, user: "65534");

        Assert.Contains("User is not a domain administrator. Please use a domain admin account.", output);
        // The usage text is missing, so the refusal comes before "/?" is handled.
        Assert.DoesNotContain("Service Pointer Upgrade Utility", output);
    }
}
