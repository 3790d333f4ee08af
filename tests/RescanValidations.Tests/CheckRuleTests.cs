/*
 * Drives single checks of the program through StandIn.Run. Each case loads the platform rows under
 * a prefix of its own, applies a few SQL changes that push one check across a colour band or into
 * its no-data branch, and compares the check's result field or colour. The label a line is looked
 * up by (such as "Check 2") and the number inside its result field (such as "Check 5") differ, and
 * the expected strings pin both, down to their spacing and trailing separators. psql fills
 * :"central" and :"local" with the prefix's schemas.
 */
namespace RescanValidations.Tests;

/// <summary>
/// Colour bands and no-data branches of checks 2, 5, 6, 7, 8, 9.1, 10.x, 11, 12.1, 13.1 and 13.2.
/// </summary>
public class CheckRuleTests
{
    /// <summary>
    /// Runs the program once per call and returns the third field of the line whose label is check;
    /// the label is the line's prefix, not the number inside the result.
    /// </summary>
    static string Result(string prefix, string changes, string check) => StandIn.Run(prefix, changes).Result(check);

    /// <summary>
    /// In the shipped rows object 501 is PRODDB in both snapshots. db_new takes it out of snapshot
    /// 3 and adds object 502, SALESDB, there, so the two lists differ and the check is Red. db_none
    /// deletes 501's rows in every snapshot, leaving no database, which is Green.
    /// </summary>
    [Theory]
    [InlineData("db_new", "delete from :\"central\".dss_object_info where object_id = 501 and snapshot_id = 3; insert into :\"central\".dss_objects values (502, 'SALESDB', 'PRODSRV.SALESDB', 1001); insert into :\"central\".dss_object_info values (502, 3);",
        "Success; Check 5; Red; New DB Exists - Current DB`s-<br> SALESDB, <br>Previous DB`s-<br> PRODDB, ;")]
    [InlineData("db_none", "delete from :\"central\".dss_object_info where object_id = 501;", "Success; Check 5; Green; No DB;")]
    public void Check2DatabaseNames(string prefix, string changes, string result)
    {
        Assert.Equal(result, Result(prefix, changes, "Check 2"));
    }

    // Share of the ten dynamic links that are valid but not reviewed: 0 Green, over 10% Red.
    [Theory]
    [InlineData("dlm_reviewed", "update :\"local\".acc set prop = 32769;", "Success; Check 1; Green; No Additional DLM;")]
    [InlineData("dlm_twenty", "update :\"local\".acc set prop = 1 where idacc <= 2;", "Success; Check 1; Red; Total DLMs: 10<br> New DLMs: 2<br> % Difference: 20%;")]
    public void Check5NewDynamicLinks(string prefix, string changes, string result)
    {
        // dlm_reviewed sets prop to 32769 on every acc row, leaving none counted as new;
        // dlm_twenty changes the first two rows, and 2 of 10 gives 20%, which is above 10% and so
        // Red.
        Assert.Equal(result, Result(prefix, changes, "Check 5"));
    }

    // Two analysed files each of extensions that the module content lacks: 6 differing extensions
    // are Amber, 11 Red.
    [Theory]
    [InlineData("ext_amber", 5, "Amber")]
    [InlineData("ext_red", 10, "Red")]
    public void Check6CountOfDifferingExtensions(string prefix, int extraExtensions, string colour)
    {
        // For each g from 1 to extraExtensions it adds two files whose extension is the letter
        // chr(96 + g), so every g brings one new extension with two analysed files.
        var run = StandIn.Run(prefix, $"insert into :\"central\".dss_source_texts select 3, '/src/other/f' || n || '.x' || chr(96 + g) from generate_series(1, {extraExtensions}) g, generate_series(1, 2) n;");
        Assert.Equal(colour, run.Colour("Check 6"));
        // The shipped rows already differ in one extension, cpy, so the count is one more than the
        // added ones: 5 gives 6 (Amber) and 10 gives 11 (Red).
        Assert.Contains("difference: " + (extraExtensions + 1) + " ( cpy,", run.Result("Check 6"));
    }

    [Fact]
    public void Check6NoAnalysedFiles()
    {
        // With no analysed files there is nothing to compare, so the check prints the no-records
        // line and no colour.
        Assert.Equal("Success; Check 3; No Records in Analyzed for Module content extns;",
            Result("ext_none", "delete from :\"central\".dss_source_texts;", "Check 6"));
    }

    // Dropped and re-added objects out of all added and deleted ones: none Green, 1 of 2 Red.
    [Theory]
    [InlineData("objects_no_common", "delete from :\"central\".adgv_cost_statuses where object_id = 407;", "Success; Check 6; Green; No Added or Deleted Objects;")]
    [InlineData("objects_half", "delete from :\"central\".adgv_cost_statuses where object_id in (404, 405, 408);",
        "Success; Check 6; Red; Added # Objects: 1<br>Deleted # Objects: 1<br> Common Objects: 1;")]
    public void Check7CommonShare(string prefix, string changes, string result)
    {
        // objects_no_common deletes object 407's status rows, after which the check reports no
        // added or deleted objects (Green). objects_half deletes 404, 405 and 408, leaving 1
        // added, 1 deleted and 1 common object; 1 of 2 is Red.
        Assert.Equal(result, Result(prefix, changes, "Check 7"));
    }

    // Rules whose violations change by more than 20%: 6 Amber, 11 Red; under 100 violations a
    // change of 10 or less is noise, of 11 it counts.
    [Theory]
    [InlineData("diag_amber", 5, "", "Success; Check 7; Amber; # Diagnostics > 20% increase/decrease: 6;")]
    [InlineData("diag_red", 10, "", "Success; Check 7; Red; # Diagnostics > 20% increase/decrease: 11;")]
    [InlineData("diag_noise", 0, "update :\"central\".dss_metric_results set metric_num_value = 31 where metric_id = 7102 and snapshot_id = 3 and metric_value_index = 1;",
        "Success; Check 7; Green; # Diagnostics > 20% increase/decrease: 2;")]
    public void Check8ChangedDiagnostics(string prefix, int extraRules, string changes, string result)
    {
        // Adds extraRules rules with ids from 7201, each with value-index-1 counts of 300 in
        // snapshot 2 and 100 in snapshot 3, a change far above 20%. Each one adds to the shipped
        // count of 1, so 5 gives 6 and 10 gives 11. diag_noise adds none and sets rule 7102's
        // current count to 31, which makes that rule count as well, for a total of 2.
        var run = StandIn.Run(prefix, changes + $@"
            insert into :""central"".csv_quality_tree select 7200 + g, 'Rule ' || g, 1, 61001, 'Programming Practices', 'Robustness' from generate_series(1, {extraRules}) g;
            insert into :""central"".dss_metric_type_trees select 7200 + g, 61001, 0 from generate_series(1, {extraRules}) g;
            insert into :""central"".dss_metric_results select o, s, 7200 + g, i, case when i = 1 and s = 2 then 300 when i = 1 then 100 when i = 0 then 3 else 1000 end
              from generate_series(1, {extraRules}) g, unnest(array[2, 3]) s, unnest(array[0, 1, 2]) i, lateral (select case when i = 0 then 3 else 4 end as o) obj;");
        Assert.Equal(result, run.Result("Check 8"));
    }

    [Fact]
    public void Check8NoPreviousDiagnostics()
    {
        // Deleting snapshot 2's value-index-1 results leaves no previous counts, and the check
        // fails without a colour.
        Assert.Equal("Failed; Check 7; No version information;",
            Result("diag_none", "delete from :\"central\".dss_metric_results where snapshot_id = 2 and metric_value_index = 1;", "Check 8"));
    }

    [Fact]
    public void Check91NoDroppedFunctionIsGreen()
    {
        // Deleting the links whose previous object is 601 removes the one dropped-and-added
        // function in the shipped rows.
        Assert.Equal("Success; Check 81; Green; No Dropped or Added Functions;",
            Result("functions_none", "delete from :\"central\".dss_links where previous_object_id = 601;", "Check 9.1"));
    }

    [Fact]
    public void Check10GradeMissingInOneSnapshotIsRed()
    {
        var run = StandIn.Run("grade_none", "delete from :\"central\".dss_metric_results where metric_id = 60011 and snapshot_id = 2;");
        // A grade missing from one snapshot fails the check but still colours it Red, so its
        // advice is NO GO.
        Assert.Equal("Failed; Check 96; Red; Data for current or previous version not available!;", run.Result("Check 10.6"));
        Assert.Equal("NO GO", run.Advice("Check 10.6"));
    }

    [Theory]
    [InlineData("twri_fewer", "delete from :\"central\".dss_link_info where snapshot_id = 3 and previous_object_id in (302, 303);",
        "Success; Check 11; Red; Transactions in Current less than Previous<br>Current:1<br>Previous:2;")]
    [InlineData("twri_none", "delete from :\"central\".dss_snapshot_ranking;", "Success; Check 11; Green; No Transactions Data in Current and Previous;")]
    public void Check11TransactionsRanked(string prefix, string changes, string result)
    {
        // twri_fewer removes two of snapshot 3's links, dropping current to 1 against previous 2
        // (Red); deleting every ranking row leaves no data, which is Green.
        Assert.Equal(result, Result(prefix, changes, "Check 11"));
    }

    // Artifact coverage: up to 30% RED, above 50% GREEN (two of the four artifacts are covered).
    [Theory]
    [InlineData("coverage_red", "delete from :\"local\".dss_transactiondetails where child_id in (5401, 5411);", "Success; Check1SmellArtifactCoverage; RED; Artifact Coverage % : 0;")]
    [InlineData("coverage_green", "insert into :\"local\".dss_transactiondetails values (20102, 5402);", "Success; Check1SmellArtifactCoverage; GREEN; Artifact Coverage % : 75;")]
    public void Check121CoverageBands(string prefix, string changes, string result)
    {
        // The shipped rows cover two of the four artifacts (50%, AMBER). Deleting the details for
        // children 5401 and 5411 gives 0%, and adding the row for 5402 gives 3 of 4, 75%.
        Assert.Equal(result, Result(prefix, changes, "Check 12.1"));
    }

    [Theory]
    [InlineData("excluded_common", "insert into :\"central\".dss_object_exceptions values (407, 7101, 1);",
        "Success; Check 13.1; RED; One or more of the excluded objects exists in the common objects. ;")]
    [InlineData("excluded_none", "delete from :\"central\".dss_object_exceptions;", "Success; Check 13.1; GREEN; No excluded Objects;")]
    public void Check131ExcludedAmongCommonObjects(string prefix, string changes, string result)
    {
        // An exception row for object 407 puts an excluded object among the common ones (RED);
        // with no exception rows the check is GREEN.
        Assert.Equal(result, Result(prefix, changes, "Check 13.1"));
    }

    [Theory]
    [InlineData("excluded_more", "insert into :\"central\".dss_object_exceptions values (501, 7101, 2);",
        "Success; Check 13.2; RED; Percentage of objects excluded has a difference of  more than 5% from the previous rescan;")]
    [InlineData("excluded_empty", "delete from :\"central\".dss_object_exceptions;", "Success; Check 13.2; Green; No excluded objects in current or previous;")]
    public void Check132ExcludedEvolution(string prefix, string changes, string result)
    {
        // An extra exception row for object 501 moves the excluded share by more than 5% between
        // the scans; with no exceptions in either snapshot the check is Green.
        Assert.Equal(result, Result(prefix, changes, "Check 13.2"));
    }
}
