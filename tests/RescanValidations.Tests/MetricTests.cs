/*
 * Checks three share-based checks: empty transactions (12.2), metrics added or lost between
 * snapshots (16.1) and the AEFP/AETP ratio (17.1). Each case edits a few rows and compares the
 * whole result field or its colour.
 */
namespace RescanValidations.Tests;

/// <summary>Checks 12.2, 16.1 and 17.1.</summary>
public class MetricTests
{
    // 106 transactions, forms 10001 to 10106; above 10% empty is AMBER, above 30% RED.
    [Theory]
    [InlineData("empty_amber", 10096, "Success; Check2SmellEmptyTxn; AMBER; Empty Txn % : 10.377;")]
    [InlineData("empty_red", 10074, "Success; Check2SmellEmptyTxn; RED; Empty Txn % : 31.132;")]
    public void Check122BandsOfEmptyTransactions(string prefix, int firstEmptyForm, string result)
    {
        // Forms from firstEmptyForm to 10106 become empty. From 10096 that is 11 of 106, or
        // 10.377% (AMBER); from 10074 it is 33 of 106, or 31.132% (RED).
        var run = StandIn.Run(prefix, $"update :\"local\".dss_transaction set tf_ex = 0 where form_id >= {firstEmptyForm};");
        Assert.Equal(result, run.Result("Check 12.2"));
    }

    [Fact]
    public void Check122NoTransactionIsRed()
    {
        var run = StandIn.Run("empty_none", "delete from :\"local\".dss_transaction;");
        // With no transactions the share comes out as 0, yet the band is RED.
        Assert.Equal("Success; Check2SmellEmptyTxn; RED; Empty Txn % : 0;", run.Result("Check 12.2"));
    }

    [Theory]
    [InlineData("metric_added", "7104", "Success; Check 16.1; Red; Added or lost metric count : 1 <br/>Added : 1 <br/>;")]
    [InlineData("metric_lost", "7103", "Success; Check 16.1; Red; Added or lost metric count : 1 <br/>Lost : 1;")]
    [InlineData("metric_same", "7103, 7104", "Success; Check 16.1;Green; No added or lost metrics;")]
    public void Check161SplitsAddedAndLost(string prefix, string deletedMetrics, string result)
    {
        // The shipped rows have one added and one lost metric. Deleting 7104 leaves only the added
        // one, deleting 7103 leaves only the lost one, and deleting both leaves none (Green).
        var run = StandIn.Run(prefix, $"delete from :\"central\".dss_metric_results where metric_id in ({deletedMetrics});");
        Assert.Equal(result, run.Result("Check 16.1"));
    }

    [Fact]
    public void Check171ShareAtTheThresholdIsRed()
    {
        // AEFP 60 of AEP 200 is 30%, the threshold in App.config.
        var run = StandIn.Run("aep_threshold", "update :\"central\".csv_quantity_val set meas_value = 140 where measure_id = 10470 and snapshot_id = 3;");
        // A ratio exactly at 30% is Red, so the threshold counts as reached.
        Assert.Equal("Red", run.Colour("Check 17.1"));
        Assert.StartsWith("Success; Check 17.1; Red; Current AEFP/AETP ratio : 30 % <br/>", run.Result("Check 17.1"));
    }

    [Fact]
    public void Check171NoAetpSaysSo()
    {
        var run = StandIn.Run("aep_none", "delete from :\"central\".csv_quantity_val where measure_id = 10470;");
        Assert.Equal("Success; Check 17.1;Green;AEP data not present;", run.Result("Check 17.1"));
    }
}
