/*
 * Tests Check 14.1, which counts the alerts in V2/dmt_alerts.xml of a temporary delivery folder
 * passed to StandIn.Run. Each package adds its alerts minus its ignored ones: 4 - 4 plus 0 - 0
 * gives 0 (GREEN), and 5 - 2 plus 2 - 0 gives 5 (RED), whether or not the second entry's name
 * carries spaces.
 */
namespace RescanValidations.Tests;

/// <summary>Check 14.1: the delivery tool's alert report (fetchDMTAlerts, app_dmtreport).</summary>
public class DmtAlertTests
{
    /// <summary>
    /// Each call makes a fresh folder, so no two tests read the same report.
    /// </summary>
    static string Delivery(string packages)
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        WriteReport(folder, packages);
        return folder;
    }

    static void WriteReport(string folder, string packages)
    {
        Directory.CreateDirectory(Path.Combine(folder, "V2"));
        File.WriteAllText(Path.Combine(folder, "V2", "dmt_alerts.xml"), "<packages>" + packages + "</packages>");
    }

    static string Package(string name, int alerts, int ignored) =>
        $"<package><name>{name}</name><alerts>{alerts}</alerts><ignored>{ignored}</ignored></package>";

    [Fact]
    public void AllAlertsIgnoredIsGreen()
    {
        var run = StandIn.Run("dmt_ignored", delivery: Delivery(Package("Cobol sources", 4, 4) + Package("Java sources", 0, 0)));
        Assert.Equal("Success; Check 14.1; GREEN; Total number of DMT alerts : 0;", run.Result("Check 14.1"));
    }

    // A name with surrounding spaces is the same package.
    [Theory]
    [InlineData("dmt_twice", "Cobol sources")]
    [InlineData("dmt_spaced", " Cobol sources ")]
    public void PackageListedTwiceCountsBothEntries(string prefix, string secondName)
    {
        var run = StandIn.Run(prefix, delivery: Delivery(Package("Cobol sources", 5, 2) + Package(secondName, 2, 0)));
        Assert.Equal("Success; Check 14.1; RED; Total number of DMT alerts : 5;", run.Result("Check 14.1"));
    }

    [Fact]
    public void NewestReportWins()
    {
        string folder = Delivery(Package("Cobol sources", 5, 2));
        Assert.Contains("alerts : 3;", StandIn.Run("dmt_newest", delivery: folder).Result("Check 14.1"));
        // RunProgram runs the program again without reloading the rows, so only the rewritten
        // report changes and the count follows it, from 3 to 1.
        WriteReport(folder, Package("Cobol sources", 1, 0));
        Assert.Equal("Success; Check 14.1; RED; Total number of DMT alerts : 1;", StandIn.RunProgram("dmt_newest").Result("Check 14.1"));
    }
}
