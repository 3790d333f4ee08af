/*
 * Runs the program end to end. A class fixture runs it once on the shipped rows to pin every
 * check's line and advice and the final verdict; other tests run it on prefixes with one snapshot,
 * with none, and with changes that turn every check green. Result reads the third " | " field of a
 * check line and Advice the fourth. The verdict is the second-to-last non-empty output line, and
 * the exit code is 1 for NO GO or no snapshot and 0 for GO or a single snapshot.
 */
namespace RescanValidations.Tests;

/// <summary>
/// xUnit creates this fixture once for ProgramTests, so the shipped prefix is loaded and the
/// program runs a single time for all of its tests.
/// </summary>
public class StandInRun
{
    public ProgramRun Run { get; } = StandIn.Run("shipped");
}

/// <summary>
/// The program run once against the stand-in as it ships: every check computes its line from the
/// stand-in's rows, and the verdict follows the colours.
/// </summary>
public class ProgramTests : IClassFixture<StandInRun>
{
    readonly ProgramRun run;

    public ProgramTests(StandInRun standIn)
    {
        run = standIn.Run;
    }

    [Fact]
    public void PrintsEveryCheckThenNoGoWithExitCodeOne()
    {
        // 26 matches the number of rows in CheckLine's data, one for each check line.
        Assert.Equal(26, run.Lines.Count(l => l.StartsWith("Check ")));
        Assert.Equal("Final Verdict: NO GO", run.Lines[^2]);
        Assert.Equal(1, run.ExitCode);
    }

    [Theory]
    [InlineData("Check 1", "Success; Check 4; Red; Technologies with difference % : Cobol(40) <br>Java(0) <br>SQL(0) <br>;", "NO GO")]
    [InlineData("Check 2", "Success; Check 5; Green; DB`s Matched   -   Current DB`s-<br> PRODDB, <br>Previous DB`s-<br> PRODDB, ;", "GO")]
    [InlineData("Check 3", "Success; Check 2; Red; Technologies added or removed : SQL <br>;", "NO GO")]
    [InlineData("Check 4", "Success; Check 10; Red; Technologies with NO CHANGE in LOC : Java <br>;", "NO GO")]
    [InlineData("Check 5", "Success; Check 1; Amber; Total DLMs: 10<br> New DLMs: 1<br> % Difference: 10%;", "NO GO")]
    [InlineData("Check 6", "Success; Check 3; Green; % File extns with more than 2% difference: 1 ( cpy,   );", "GO")]
    [InlineData("Check 7", "Success; Check 6; Amber; Added # Objects: 3<br>Deleted # Objects: 2<br> Common Objects: 1;", "NO GO")]
    [InlineData("Check 8", "Success; Check 7; Green; # Diagnostics > 20% increase/decrease: 1;", "GO")]
    [InlineData("Check 9.1", "Success; Check 81; Red; 1 dropped and added functions;", "NO GO")]
    [InlineData("Check 10.1", "Success; Check 91; Green; Current score: 3.05<br> Previous score: 3<br> % Diff: 1.67;", "GO")]
    [InlineData("Check 10.2", "Success; Check 92; Green; Current score: 3.18<br> Previous score: 3.2<br> % Diff: -0.62;", "GO")]
    [InlineData("Check 10.3", "Success; Check 93; Green; Current score: 2.95<br> Previous score: 2.9<br> % Diff: 1.72;", "GO")]
    [InlineData("Check 10.4", "Success; Check 94; Red; Current score: 2.7<br> Previous score: 3<br> % Diff: -10;", "NO GO")]
    [InlineData("Check 10.5", "Success; Check 95; Green; Current score: 3.02<br> Previous score: 3.05<br> % Diff: -0.98;", "GO")]
    [InlineData("Check 10.6", "Success; Check 96; Green; Current score: 3.12<br> Previous score: 3.1<br> % Diff: 0.65;", "GO")]
    [InlineData("Check 11", "Success; Check 11; Green; Transactions in Current more than Previous<br>Current:3<br>Previous:2;", "GO")]
    [InlineData("Check 12.1", "Success; Check1SmellArtifactCoverage; AMBER; Artifact Coverage % : 50;", "NO GO")]
    [InlineData("Check 12.2", "Success; Check2SmellEmptyTxn; GREEN; Empty Txn % : 3.774;", "GO")]
    [InlineData("Check 13.1", "Success; Check 13.1; GREEN; No excluded object exists in common object;", "GO")]
    [InlineData("Check 13.2", "Success; Check 13.2; GREEN; Delta of evolution is less than 5%;", "GO")]
    [InlineData("Check 14.1", "Success; Check 14.1; RED; Total number of DMT alerts : 3;", "NO GO")]
    [InlineData("Check 15.1", "Success; Check 15.1; RED; Modified objects count : 1 <br/>;", "NO GO")]
    [InlineData("Check 15.2", "Success; Check 15.2; RED; Shared count : 1 <br/>;", "NO GO")]
    [InlineData("Check 15.3", "Success; Check 15.3; RED; Added and deleted transaction count : 1 <br/>;", "NO GO")]
    [InlineData("Check 16.1", "Success; Check 16.1; Red; Added or lost metric count : 2 <br/>Added : 1 <br/>Lost : 1;", "NO GO")]
    [InlineData("Check 17.1", "Success; Check 17.1; Green; Current AEFP/AETP ratio : 40 % <br/>AEFP : 60 <br/>AETP : 90 <br/>AEFP/AETP ratio : 0.667;", "GO")]
    public void CheckLine(string check, string result, string advice)
    {
        // In these rows a Red, RED, Amber or AMBER result gives NO GO advice and a Green or GREEN
        // one gives GO.
        Assert.Equal(result, run.Result(check));
        Assert.Equal(advice, run.Advice(check));
    }

    [Fact]
    public void OneSnapshotSaysSoAndEndsZero()
    {
        // Deleting snapshot 2 leaves a single snapshot: the program prints its notice, runs no
        // check and exits with 0.
        var one = StandIn.Run("one_snapshot", "delete from :\"central\".dss_snapshots where snapshot_id = 2;");
        Assert.Contains("Only one snapshot found, this extention is valid only for rescan", one.Lines);
        Assert.DoesNotContain(one.Lines, l => l.StartsWith("Check "));
        Assert.Equal(0, one.ExitCode);
    }

    [Fact]
    public void NoSnapshotEndsOne()
    {
        var none = StandIn.Run("no_snapshot", "delete from :\"central\".dss_snapshots;");
        Assert.Contains("No snapshot found, this extention is valid only for rescan", none.Lines);
        Assert.Equal(1, none.ExitCode);
    }

    [Fact]
    public void AllChecksGreenGiveGoWithExitCodeZero()
    {
        // The report's only package has all of its alerts ignored, so Check 14.1 is GREEN.
        string delivery = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(delivery, "V2"));
        File.WriteAllText(Path.Combine(delivery, "V2", "dmt_alerts.xml"),
            "<packages><package><name>Cobol sources</name><alerts>2</alerts><ignored>2</ignored></package></packages>");
        // Most of these changes repeat ones that other tests use to turn a single check green: the
        // context 12 update (Check 4), deleting module 13 (Check 3), prop 32769 (Check 5), object
        // 407 (Check 7), the links of 601 (Check 9.1), metrics 7103 and 7104 (Check 16.1), the
        // detail rows for 5402 and 20101 (Checks 12.1 and 15.2), and the 10302 and link moves
        // (Checks 15.1 and 15.3).
        var green = StandIn.Run("all_green", @"
            update :""central"".csv_quantity_val set meas_value = 1100 where snapshot_id = 3 and context_id = 11;
            update :""central"".csv_quantity_val set meas_value = 5100 where snapshot_id = 3 and context_id = 12;
            delete from :""central"".csv_portf_tree where module_id = 13;
            update :""local"".acc set prop = 32769;
            delete from :""central"".adgv_cost_statuses where object_id = 407;
            delete from :""central"".dss_links where previous_object_id = 601;
            delete from :""central"".dss_metric_results where metric_id in (7103, 7104);
            update :""central"".dss_metric_results set metric_num_value = 3 where metric_id = 60016;
            insert into :""local"".dss_transactiondetails values (20102, 5402);
            delete from :""local"".dss_transactiondetails where object_id = 20101;
            update :""central"".dss_metric_results set metric_id = 10302 where object_id = 301 and snapshot_id = 3;
            update :""central"".dss_link_info set previous_object_id = 301 where next_object_id = 405;", delivery);
        // Every check line must end with GO advice; a single NO GO would change the verdict and
        // the exit code.
        Assert.All(green.Lines.Where(l => l.StartsWith("Check ")), l => Assert.EndsWith(" | GO", l));
        Assert.Equal("Final Verdict: GO", green.Lines[^2]);
        Assert.Equal(0, green.ExitCode);
    }
}
