/*
 * Tests the lines-of-code checks 1, 3 and 4 by setting snapshot 3's counts in csv_quantity_val, by
 * moving one technology's rows to snapshot 2, or by deleting its module. The cases set context 11
 * for Cobol and context 12 for another technology, and the checks compare each technology's count
 * across the two snapshots.
 */
namespace RescanValidations.Tests;

/// <summary>Checks 1, 3 and 4: lines of code per technology (CheckTechLOCUnified).</summary>
public class TechnologyLocTests
{
    // Check 1 is Red above +30% or below -20%; Cobol had 1000 lines in the previous snapshot.
    [Theory]
    [InlineData("loc_plus30", 1300, "Green", "Cobol(30)")]
    [InlineData("loc_minus21", 790, "Red", "Cobol(-21)")]
    public void Check1BandsOfTheChange(string prefix, int cobolLines, string colour, string listed)
    {
        // 1300 against the previous 1000 is +30%, which is not above the limit and so Green; 790
        // is -21%, below -20%, and so Red.
        var run = StandIn.Run(prefix, $"update :\"central\".csv_quantity_val set meas_value = {cobolLines} where snapshot_id = 3 and context_id = 11;");
        Assert.Equal(colour, run.Colour("Check 1"));
        Assert.Contains(listed, run.Result("Check 1"));
    }

    // Check 3 is Red for a technology in one snapshot only, either way round.
    [Theory]
    [InlineData("tech_removed", "update :\"central\".csv_portf_tree set snapshot_id = 2 where module_id = 13; update :\"central\".csv_quantity_val set snapshot_id = 2 where context_id = 13;",
        "Success; Check 2; Red; Technologies added or removed : SQL <br>;")]
    [InlineData("tech_same", "delete from :\"central\".csv_portf_tree where module_id = 13;",
        "Success; Check 2; Green; Technologies added or removed :  NONE;")]
    public void Check3AddedOrRemovedTechnology(string prefix, string changes, string result)
    {
        // tech_removed moves module 13 (SQL) and its counts to snapshot 2, so SQL exists only in
        // the previous snapshot; tech_same deletes the module, so both snapshots hold the same
        // technologies.
        Assert.Equal(result, StandIn.Run(prefix, changes).Result("Check 3"));
    }

    [Fact]
    public void Check4GreenWhenNoCountStaysEqual()
    {
        var run = StandIn.Run("loc_all_changed", "update :\"central\".csv_quantity_val set meas_value = 5001 where snapshot_id = 3 and context_id = 12;");
        // Setting context 12 to 5001 leaves no technology with an equal count in both snapshots,
        // so nothing is listed.
        Assert.Equal("Success; Check 10; Green; Technologies with NO CHANGE in LOC :  NONE;", run.Result("Check 4"));
    }

    [Fact]
    public void NoLinesOfCodeFailsAllThree()
    {
        var run = StandIn.Run("loc_none", "delete from :\"central\".csv_quantity_val where measure_id = 10151;");
        // With no rows for measure 10151 all three checks fail, each with its own status word and
        // wording.
        Assert.Equal("Failed; Check 4; Red; No Technology related data in central schema;", run.Result("Check 1"));
        Assert.Equal("Failed; Check 2; No CDT/App_Compare;", run.Result("Check 3"));
        Assert.Equal("Failure; Check 10; Red; Error querying central for data;", run.Result("Check 4"));
    }
}
