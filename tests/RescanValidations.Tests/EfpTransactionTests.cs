/*
 * Exercises the transaction checks 15.1 to 15.3 by retagging status metrics, deleting transaction
 * details or moving links, each under its own prefix. The shipped rows make all three RED with a
 * count of 1. Each change here clears that one finding or drives a check into its error or empty
 * branch.
 */
namespace RescanValidations.Tests;

/// <summary>Checks 15.1 to 15.3: transactions and their objects (Check151EFPVldtn).</summary>
public class EfpTransactionTests
{
    [Fact]
    public void Check151CountsOnlyModifiedTransactionsWithUnchangedObjects()
    {
        // TXN_ORDER, holding the unchanged PGM_ORDER, is now an added transaction.
        var run = StandIn.Run("efp_added", "update :\"central\".dss_metric_results set metric_id = 10302 where object_id = 301 and snapshot_id = 3;");
        Assert.Equal("Success; Check 15.1; GREEN; No Modified objects;", run.Result("Check 15.1"));
    }

    [Fact]
    public void Check152SharedCounterOf100IsGreen()
    {
        // Deleting object 20101's details leaves the shared counter at exactly 100, which does not
        // exceed the limit, so the check is GREEN.
        var run = StandIn.Run("efp_sc100", "delete from :\"local\".dss_transactiondetails where object_id = 20101;");
        Assert.Equal("Success; Check 15.2; GREEN; No Shared counter exceeds 100;", run.Result("Check 15.2"));
    }

    // Check 15.3 groups the rows per transaction: the last group counts too, and an added and a
    // deleted object in two transactions don't.
    [Theory]
    [InlineData("efp_last_group", "update :\"central\".dss_objects set object_full_name = 'TXN_ZPAYMENT' where object_id = 303;",
        "Success; Check 15.3; RED; Added and deleted transaction count : 1 <br/>;")]
    [InlineData("efp_two_groups", "update :\"central\".dss_link_info set previous_object_id = 301 where next_object_id = 405;",
        "Success; Check 15.3; GREEN; No same added and deleted transaction;")]
    public void Check153GroupsPerTransaction(string prefix, string changes, string result)
    {
        Assert.Equal(result, StandIn.Run(prefix, changes).Result("Check 15.3"));
    }

    [Fact]
    public void FailingQueryFailsTheCheck()
    {
        // Dropping a table the query reads makes the query throw, and the check then reports a
        // runtime exception instead of a colour.
        var run = StandIn.Run("efp_no_links", "drop table :\"central\".dss_link_info;");
        Assert.Equal("Failed; Check 15.1; runtime exception;", run.Result("Check 15.1"));
    }

    [Fact]
    public void NoTransactionStatusLeavesNothingToCount()
    {
        var run = StandIn.Run("efp_none", "delete from :\"central\".dss_metric_results where metric_id in (10302, 10312, 10322);");
        // With no status metrics, 15.1 and 15.3 are GREEN with an empty detail, while 15.2 reports
        // Failure in WHITE.
        Assert.Equal("Success; Check 15.1; GREEN; ;", run.Result("Check 15.1"));
        Assert.Equal("Failure; Check 15.2; WHITE; Recheck Application Properties;", run.Result("Check 15.2"));
        Assert.Equal("Success; Check 15.3; GREEN; ;", run.Result("Check 15.3"));
    }
}
