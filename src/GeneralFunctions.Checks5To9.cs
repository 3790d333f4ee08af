/*
 * Runs a series of version-to-version comparison checks against PostgreSQL schemas and returns
 * each result as a semicolon-separated string, such as "Success; Check N; Color; Message;" or a
 * "Failed" string giving a reason. Each RunCheck method first validates the connection string and
 * the central schema name. It then calls query helpers that return DataTables for the current and
 * previous version, compares their row sets or numeric totals, and maps a count or percentage onto
 * Green, Amber or Red bands. The query helpers shown here set the PostgreSQL search path to a
 * quoted schema name and then run a select through RunSelect; version names go through
 * EscapeSqlLiteral before they are placed in string literals. Every RunCheck method wraps its work
 * in a try/catch that turns any exception into a Failed string carrying the exception message, so
 * callers always get a string back.
 */
using log4net;
using Newtonsoft.Json;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

public partial class GeneralFunctions
{
    /// <summary>
    /// Turns a schema name into a double-quoted PostgreSQL identifier. It lowercases the name,
    /// doubles any embedded double quote and wraps the result in quotes, so My"Schema becomes
    /// "my""schema". Lowercasing matches the folding PostgreSQL applies to unquoted names, and
    /// quoting keeps characters such as semicolons or spaces inside the identifier. A null name
    /// yields the empty quoted identifier.
    /// </summary>
    private static string QuoteSqlIdentifier(string name)
    {
        string value = name == null ? "" : name.ToLowerInvariant();
        return "\"" + value.Replace("\"", "\"\"") + "\"";
    }

    #region "Check 5"/ Check DB's added/removed
    /// <summary>
    /// Compares the object_name lists returned for the current and previous version. It reports
    /// Green when both lists hold the same names and Red when either list has a name the other
    /// lacks. If either query returns no rows, the check reports Green with "No DB" and compares
    /// nothing. Otherwise the message lists both sets of names, each followed by a comma, with
    /// &lt;br&gt; between the two sets.
    /// </summary>
    public string RunCheck5(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            // An empty connection string fails the check before any query runs. A null string
            // passes this test, because null is not equal to "".
            if (strConnectionString != "")
            {
                int intRowsCount = 0;
                if (strCentralSchema != "")
                {
                    #region Query1
                    DataTable a = Check5Query1Current(strCentralSchema, strConnectionString, strCurrentVersion);
                    DataTable b = Check5Query2Previous(strCentralSchema, strConnectionString, strPreviousVersion);
                    string strColor = "";
                    string strMessage = "";
                    // Every branch where at least one side is empty gives the same Green "No DB"
                    // result; only intRowsCount differs between these branches.
                    if (a.Rows.Count == 0 && b.Rows.Count == 0)
                    {
                        intRowsCount = 1; strMessage = "No DB"; strColor = "Green";
                    }
                    else if (a.Rows.Count == 0 && b.Rows.Count != 0)
                    {
                        intRowsCount = 0; strMessage = "No DB"; strColor = "Green";
                    }
                    else if (a.Rows.Count != 0 && b.Rows.Count == 0)
                    {
                        intRowsCount = 1; strMessage = "No DB"; strColor = "Green";
                    }
                    else
                    {
                        List<string> list1 = new List<string>();
                        List<string> list2 = new List<string>();
                        int diff = 0;
                        if (a.Rows.Count > 0 && b.Rows.Count > 0)
                        {
                            for (int i = 0; i < a.Rows.Count; i++)
                            {
                                list1.Add(a.Rows[i]["object_name"].ToString());
                            }
                            for (int i = 0; i < b.Rows.Count; i++)
                            {
                                list2.Add(b.Rows[i]["object_name"].ToString());
                            }
                        }
                        // Except works as a set difference and drops duplicates. list3 holds names
                        // found only in the current version and list4 names found only in the
                        // previous one. For example, current {A,B,C} against previous {A,B} gives
                        // list3 {C} and an empty list4, which rates Red.
                        List<string> list3 = list1.Except(list2).ToList();
                        List<string> list4 = list2.Except(list1).ToList();
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Current DB`s-<br> ");
                        for (int i = 0; i < list1.Count(); i++)
                        {
                            sb.Append(list1[i]+ ", ");
                        }
                        sb.Append("<br>Previous DB`s-<br> ");
                        for (int i = 0; i < list2.Count(); i++)
                        {
                            sb.Append(list2[i] + ", ");
                        }
                        // Because Except compares distinct values, duplicate names and the order
                        // of names don't change the outcome, though both still show in the
                        // message.
                        if (list3.Count() == 0 && list4.Count() == 0)
                        {
                            strMessage = "DB`s Matched   -   " +sb.ToString(); strColor = "Green";
                        }
                        else
                        {
                            strMessage = "New DB Exists - "+sb.ToString(); strColor = "Red";
                        }
                    }
                    // The message can carry <br> markup and is placed between the color and the
                    // closing semicolon of the shared result format.
                    return "Success; Check 5; " + strColor + "; " + strMessage + ";";
                    #endregion
                }
                else
                {
                    return "Failed; Check 5; No Central schema name found in app properties;";
                }
            }
            else
            {
                return "Failed; Check 5; Invalid connection string;";
            }
        }
        catch (Exception e)
        {
            return "Failed; Check 5; Runtime Exception-" + e.Message + ";";
        }
    }

    #endregion
    #region "Check 6"/ CAL added/removed
    /// <summary>
    /// Returns object rows (id, name, full name, type name) whose full name appears in two sets.
    /// The first set has change type 1 and is reached through link type 3 from module links of the
    /// current snapshot. The second set has change type 2 and comes from module links of either the
    /// current or the previous snapshot. Both sets take cost statuses from the current snapshot
    /// only. INTERSECT keeps full names present in both sets, and the outer query then lists every
    /// object row with such a name, so one full name can yield several rows.
    /// </summary>
    public DataTable Check6Query2CommonObjects(string strCentralSchema, string strConnectionString, string strCurrVersion, string strPrevVersion)
    {
        // Version names appear only inside quoted string literals, so they go through
        // EscapeSqlLiteral. The schema name is an identifier rather than a literal, so it goes
        // through QuoteSqlIdentifier instead.
        string strCurr = EscapeSqlLiteral(strCurrVersion);
        string strPrev = EscapeSqlLiteral(strPrevVersion);
        // Setting search_path first makes the unqualified table names below resolve in the central
        // schema.
        string strQuery = "set search_path = " + QuoteSqlIdentifier(strCentralSchema) + "; " +
            "SELECT DISTINCT o.object_id, object_name, object_full_name, ot.object_type_name " +
            "FROM DSS_OBJECTS o, DSS_OBJECT_TYPES ot " +
            "WHERE o.object_type_id = ot.object_type_id " +
            "AND  object_full_name in ( " +
            "   SELECT DISTINCT object_full_name " +
            " FROM " +
            "   ADGV_COST_STATUSES cs, " +
            "  DSS_LINKS l, " +
            "  DSS_MODULE_LINKS m, " +
            "  DSS_OBJECTS o, " +
            "  DSS_OBJECT_TYPES ot " +
            "  WHERE m.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '"+ strCurr +"') " +
            "   AND cs.object_id = o.object_id " +
            "    AND o.object_type_id = ot.object_type_id " +
            "   AND l.PREVIOUS_OBJECT_ID = m.MODULE_ID AND l.LINK_TYPE_ID = 3 " +
            "   AND cs.OBJECT_ID = l.NEXT_OBJECT_ID " +
            "   AND cs.SNAPSHOT_ID in (select snapshot_id from dss_snapshots where snapshot_name = '" + strCurr + "') " +
            "  AND cs.CHANGE_TYPE = 1 " +
            "     INTERSECT " +
            "    SELECT DISTINCT object_full_name " +
            "    FROM " +
            "    ADGV_COST_STATUSES cs, " +
            " DSS_LINKS l, " +
            "   DSS_MODULE_LINKS m, " +
            "   DSS_OBJECTS o, " +
            "    DSS_OBJECT_TYPES ot " +
            "    WHERE " +
            "   m.SNAPSHOT_ID in ((select snapshot_id from dss_snapshots where snapshot_name = '" + strCurr + "') , (select snapshot_id from dss_snapshots where snapshot_name = '" + strPrev + "') ) " +
            "    AND cs.object_id = o.object_id " +
            "   AND o.object_type_id = ot.object_type_id " +
            "    AND l.PREVIOUS_OBJECT_ID = m.MODULE_ID AND l.LINK_TYPE_ID = 3 " +
            "    AND cs.OBJECT_ID = l.NEXT_OBJECT_ID " +
            "   AND cs.SNAPSHOT_ID in (select snapshot_id from dss_snapshots where snapshot_name = '" + strCurr + "') " +
            "    AND cs.CHANGE_TYPE = 2 " +
            "    ) ORDER BY Object_full_name ";
        DataTable dataTable = RunSelect(strQuery, strConnectionString);
        return dataTable;
    }

    /// <summary>
    /// Returns object rows whose full name has a change-type-1 cost status in the current snapshot,
    /// reached through link type 3 from a module in that snapshot's module links. This is the first
    /// half of the INTERSECT in Check6Query2CommonObjects taken alone. For the same current
    /// version, its result is therefore a superset of that method's result.
    /// </summary>
    public DataTable Check6Query3AllObjects(string strCentralSchema, string strConnectionString, string strCurrVersion, string strPrevVersion)
    {
        string strCurr = EscapeSqlLiteral(strCurrVersion);
        string strQuery = "set search_path = " + QuoteSqlIdentifier(strCentralSchema) + ";" +
            "SELECT DISTINCT o.object_id, object_name, object_full_name, ot.object_type_name " +
            "FROM DSS_OBJECTS o, DSS_OBJECT_TYPES ot " +
            "WHERE o.object_type_id = ot.object_type_id " +
            "AND  object_full_name in ( " +
            "   SELECT DISTINCT object_full_name " +
            " FROM " +
            "   ADGV_COST_STATUSES cs, " +
            "  DSS_LINKS l, " +
            "  DSS_MODULE_LINKS m, " +
            "  DSS_OBJECTS o, " +
            "  DSS_OBJECT_TYPES ot " +
            "  WHERE m.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '" + strCurr + "') " +
            "   AND cs.object_id = o.object_id " +
            "    AND o.object_type_id = ot.object_type_id " +
            "   AND l.PREVIOUS_OBJECT_ID = m.MODULE_ID AND l.LINK_TYPE_ID = 3 " +
            "   AND cs.OBJECT_ID = l.NEXT_OBJECT_ID " +
            "   AND cs.SNAPSHOT_ID in (select snapshot_id from dss_snapshots where snapshot_name = '" + strCurr + "') " +
            "  AND cs.CHANGE_TYPE = 1)";
        DataTable dataTable = RunSelect(strQuery, strConnectionString);
        return dataTable;
    }

    /// <summary>
    /// Reports how many rows of the added table share a full name with the deleted table, compared
    /// with the size of both tables together. The row count from Check6Query1DistinctVersions gates
    /// the comparison. A null or empty table gives Green "No Version" and a single row gives Green
    /// "No Previous Version", so the three report queries run only when at least two rows come
    /// back.
    /// </summary>
    public string RunCheck6(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {
                if (strCentralSchema != "")
                {
                    int intRowsCount = 0;
                    // Percentages from 0 to 15 rate Green, those above 15 up to 25 rate Amber, and
                    // those above 25 rate Red. The lower and upper bounds share values, so the
                    // bands meet without a gap.
                    int amberlb = 15, amberub = 15,redlb = 25, redub = 25;
                    string strColor = "";
                    string strMessage = "";
                    #region Query1
                    DataTable dataTable = Check6Query1DistinctVersions(strCentralSchema, strConnectionString);
                    if (dataTable ==null)
                    {
                        strColor = "Green";
                        strMessage = "No Version";
                    }
                    else if (dataTable.Rows.Count == 0)
                    {
                        strColor = "Green";
                        strMessage = "No Version";
                    }
                    else if (dataTable.Rows.Count==1)
                    {
                        strColor = "Green";
                        strMessage = "No Previous Version";
                    }
                    else
                    {
                        int commonCount = 0, totalCount = 0;
                        DataTable addedTable = Check8FPReportAdded(strCentralSchema, strConnectionString, strCurrentVersion);
                        DataTable deletedTable = Check8FPReportDeleted(strCentralSchema, strConnectionString, strCurrentVersion, strPreviousVersion);
                        DataTable commonTable = Check8FPReportCommon(strCentralSchema, strConnectionString, strCurrentVersion, strPreviousVersion);
                        // matchedTable starts as an empty copy of the common table's schema. It
                        // collects added rows whose full name also appears in the deleted table.
                        DataTable matchedTable = commonTable.Clone();
                        // Nested scan: the break means each added row is imported at most once, on
                        // its first match. Two added rows with the same full name are each
                        // counted.
                        for (int i = 0; i < addedTable.Rows.Count; i++)
                        {
                            foreach(DataRow row in deletedTable.Rows)
                            { 
                                if (addedTable.Rows[i]["object_full_name"].ToString() == row["object_full_name"].ToString())
                                {
                                    matchedTable.ImportRow(addedTable.Rows[i]);
                                break; //Breaks the 'Row' loop
                            }
                            }
                        }
                        commonCount = matchedTable.Rows.Count;
                        // The percentage is matched rows over added plus deleted rows. For
                        // example, 6 added, 4 deleted and 2 matched give 100*2/10 = 20, which
                        // rates Amber.
                        totalCount = addedTable.Rows.Count + deletedTable.Rows.Count;
                        // When nothing matched, the result is Green "No Added or Deleted Objects"
                        // even if the added and deleted tables have rows.
                        if (commonCount > 0 && totalCount > 0)
                        {
                            // Convert.ToInt32 rounds to the nearest integer and sends ties to the
                            // even number, so 20.5 becomes 20 and 21.5 becomes 22.
                            double PChange = 100.00 * commonCount / totalCount;
                            Int32 DifferenceScore = System.Convert.ToInt32(PChange);
                            string DifferenceScoreString = DifferenceScore.ToString();
                            Int32 DifferenceScore1Length = DifferenceScoreString.Length;
                            // Stripping a leading minus sign and parsing the rest again gives the
                            // absolute value of the rounded score.
                            if (DifferenceScoreString[0].ToString() == "-")
                            {
                                DifferenceScoreString = DifferenceScoreString.Substring(1, DifferenceScoreString.Length - 1);

                            }
                            Int32 DifferenceScore1 = System.Convert.ToInt32(DifferenceScoreString);
                            if (DifferenceScore1 >= 0 && DifferenceScore1 <= amberlb)
                            {
                                strColor = "Green";
                            }
                            else if (DifferenceScore1 > amberub && DifferenceScore1 <= redlb)
                            {
                                strColor = "Amber";
                            }
                            else { strColor = "Red"; }
                            strMessage = "Added # Objects: "+ addedTable.Rows.Count+ "<br>Deleted # Objects: "+ deletedTable.Rows.Count+ "<br> Common Objects: "+ commonCount;
                        }
                        else
                        {
                            strColor = "Green";
                            strMessage = "No Added or Deleted Objects";
                        }
                    }
                    
                    return "Success; Check 6; " + strColor + "; " + strMessage + ";";
                    #endregion
                }
                else
                {
                    return "Failed; Check 6; No Central Schema;";
                }
            }
            else
            {
                return "Failed; Check 6; Invalid connection string;";
            }
        }
        catch (Exception e)
        {
            return "Failed; Check 6; Runtime Exception-" + e.Message + ";";
        }
    }

    #endregion
    #region "Check 7"/ CAL change in diagnostic info
    /// <summary>
    /// Counts tables, matched by mtname, whose checkko value changed by more than 20 percent
    /// between the previous and current version, then rates that count. Each previous row is paired
    /// with the first current row that has the same name. Names found in only one version are
    /// ignored. If either version returns no rows, the check fails with "No version information".
    /// </summary>
    public string RunCheck7(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {
                if (strCentralSchema != "")
                {
                    DataTable dtCheckko = Check7Query1Current(strCentralSchema, strConnectionString, strCurrentVersion);
                    DataTable dtCheckko1 = Check7Query2Previous(strCentralSchema, strConnectionString, strPreviousVersion);
                    if (dtCheckko1.Rows.Count > 0 && dtCheckko.Rows.Count > 0)
                    {
                        //Initialse variable
                        int CheckkoCount = 0;
                        //1. Identify table name common in current and previous version
                        for (int p = 0; p < dtCheckko1.Rows.Count; p++)
                        {
                            for (int q = 0; q < dtCheckko.Rows.Count; q++)
                            {
                                // find the table name in previous and current version
                                if (dtCheckko1.Rows[p]["mtname"].ToString() == dtCheckko.Rows[q]["mtname"].ToString())
                                {
                                    //2. Check for count greater than hundred and less than hundred
                                    Int32 bCheck = 0;
                                    Int32 previousm = System.Convert.ToInt32(dtCheckko1.Rows[p]["checkko"]);
                                    Int32 currentm = System.Convert.ToInt32(dtCheckko.Rows[q]["checkko"]);
                                    // Zero values become 1 so the division below never divides by
                                    // zero. As a result, 0 and 1 are treated as equal.
                                    if (previousm == 0) { previousm = 1; }
                                    if (currentm == 0) { currentm = 1; }
                                    // Small values get a tolerance. When both are under 100 and
                                    // differ by 10 or less, bCheck becomes 1 and the percentage
                                    // test is skipped. For example, 40 against 48 is skipped even
                                    // though it is a 20 percent shift, while 40 against 55 goes on
                                    // to the percentage test.
                                    if (previousm < 100 && currentm < 100)
                                    {
                                        Int32 diffm = previousm - currentm;
                                        if (diffm > 10 || diffm < -10)
                                        {
                                            bCheck = 0;
                                        }
                                        else { bCheck = 1; ; }
                                        
                                    }
                                    //3. find the % difference count
                                    if (bCheck == 0)
                                    {
                                        // The change is measured against the current value.
                                        // Previous 50 and current 80 give 100*50/80 - 100 = -37.5,
                                        // rounded to -38, whose magnitude 38 is above 20, so it is
                                        // counted. Previous 200 and current 150 give 33.33,
                                        // rounded to 33, which is also counted.
                                        double PChange = 100.00 * previousm / currentm - 100.00;
                                        Int32 DifferenceScore = System.Convert.ToInt32(PChange);
                                        string DifferenceScoreString = DifferenceScore.ToString();
                                        Int32 DifferenceScore1Length = DifferenceScoreString.Length;
                                        if (DifferenceScoreString[0].ToString() == "-")
                                        {
                                            DifferenceScoreString = DifferenceScoreString.Substring(1, DifferenceScoreString.Length - 1);

                                        }
                                        Int32 DifferenceScore1 = System.Convert.ToInt32(DifferenceScoreString);

                                        if (DifferenceScore1 > 20)
                                        {
                                            CheckkoCount++;
                                        }
                                    }
                                    // Stops at the first current row with this name, so later
                                    // current rows with the same name are never compared. Repeated
                                    // names on the previous side are each compared.
                                    break;
                                }
                            }
                        }
                        // Counts of 0 to 5 rate Green, 6 to 10 Amber, and 11 or more Red. The
                        // count is never negative, so exactly one branch applies.
                        Int32 CheckkoLowerBound1 = 0, CheckkoUpperBound1 = 5, CheckkoLowerBound2 = 5, CheckkoUpperBothBound2 = 10;
                        Int32 CheckkoLowerBound3 = 10;
                        string strColor = "";
                        string strResult = "";
                        if (CheckkoCount >= CheckkoLowerBound1 && CheckkoCount <= CheckkoUpperBound1)
                        {
                            strColor = "Green";
                        }
                        else if (CheckkoCount > CheckkoLowerBound2 && CheckkoCount <= CheckkoUpperBothBound2)
                        {
                            strColor = "Amber";
                        }
                        else if (CheckkoCount > CheckkoLowerBound3)
                        {
                            strColor = "Red";
                        }
                        strResult = "# Diagnostics > 20% increase/decrease: " + CheckkoCount;
                        return "Success; Check 7; " + strColor + "; " + strResult + ";";
                    }
                    else { return "Failed; Check 7; No version information;"; }

                }
                else
                {
                    return "Failed; Check 7; No Central schema name specified in app properties;";
                }
            }
            else
            {
                return "Failed; Check 7; Invalid connection string;";
            }
        }
        catch (Exception e)
        {
            return "Failed; Check 7; Runtime Exception-" + e.Message + ";";
        }
    }

    #endregion
    #region "Check 8.1" / Check Added/Deleted Functions
    /// <summary>
    /// Serializes a DataTable as a JSON array with one object per row, keyed by column name. An
    /// empty table yields an empty string rather than "[]". For example, a row with id=5 and name=A
    /// becomes {"id":"5","name":"A"}, and objects are joined by commas with none after the last
    /// one.
    /// </summary>
    public string DataTableToJSONWithStringBuilder(DataTable table)
    {
        var JSONString = new StringBuilder();
        if (table.Rows.Count > 0)
        {
            JSONString.Append("[");
            for (int i = 0; i < table.Rows.Count; i++)
            {
                JSONString.Append("{");
                for (int j = 0; j < table.Columns.Count; j++)
                {
                    // The last column is written without a trailing comma, which keeps each object
                    // valid JSON.
                    if (j < table.Columns.Count - 1)
                    {
                        // Names and values are written as escaped JSON strings. Every value becomes
                        // a JSON string, including numbers and DBNull, which turns into an empty
                        // string.
                        JSONString.Append(JsonConvert.ToString(table.Columns[j].ColumnName) + ":" + JsonConvert.ToString(table.Rows[i][j].ToString()) + ",");
                    }
                    else if (j == table.Columns.Count - 1)
                    {
                        JSONString.Append(JsonConvert.ToString(table.Columns[j].ColumnName) + ":" + JsonConvert.ToString(table.Rows[i][j].ToString()));
                    }
                }
                // Only the final row's object is closed without a comma, so the array has no
                // trailing separator.
                if (i == table.Rows.Count - 1)
                {
                    JSONString.Append("}");
                }
                else
                {
                    JSONString.Append("},");
                }
            }
            JSONString.Append("]");
        }
        return JSONString.ToString();
    }
    /// <summary>
    /// Calls Check81Query1DroppedFunctionsNew and Check81Query2AddedFunctionsNew, passing the
    /// previous version before the current one, and collects rows of the second table whose
    /// object_full_name also appears in the first. Those matches, as a percentage of both tables'
    /// row counts, rate Green from 0 to 2, Amber above 2 up to 5, and Red above 5. When nothing
    /// matches, the check is Green with "No Dropped or Added Functions".
    /// </summary>
    public string RunCheck81(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if(strConnectionString !="")
            {
                if(strCentralSchema!="")
                {
                    DataTable m = Check81Query1DroppedFunctionsNew(strCentralSchema,strConnectionString,strPreviousVersion, strCurrentVersion);
                    DataTable n = Check81Query2AddedFunctionsNew(strCentralSchema, strConnectionString, strPreviousVersion, strCurrentVersion);
                    // n1 starts as an empty copy of n's schema. The nested loop imports each row
                    // of n at most once, on its first match in m.
                    DataTable n1 = n.Clone();
                    for (int i=0;i< n.Rows.Count;i++)
                    {
                        foreach(DataRow row in m.Rows)
                        {
                            if (n.Rows[i]["object_full_name"].ToString() == row["object_full_name"].ToString())
                            {
                                n1.ImportRow(n.Rows[i]);
                                break; //Breaks the 'Row' loop
                            }
                        }
                    }
                    int cCount = n.Rows.Count + m.Rows.Count;
                    int dCount = n1.Rows.Count;
                    string strColor = "";
                    string strResult = "";
                    if (cCount > 0 && dCount > 0)
                    {
                        // For example, 10 rows in n, 8 in m and 1 match give 100*1/18 = 5.56,
                        // rounded to 6, which rates Red. The message reports the match count, here
                        // "1 dropped and added functions".
                        double PChange = 100.00 * dCount / cCount;
                        Int32 DifferenceScore = System.Convert.ToInt32(PChange);
                        string DifferenceScoreString = DifferenceScore.ToString();
                        Int32 DifferenceScore1Length = DifferenceScoreString.Length;
                        if (DifferenceScoreString[0].ToString() == "-")
                        {
                            DifferenceScoreString = DifferenceScoreString.Substring(1, DifferenceScoreString.Length - 1);

                        }
                        Int32 DifferenceScore1 = System.Convert.ToInt32(DifferenceScoreString);
                        Int32 lowerCheckko = 0, lowerCheckkoAmber = 2, upperCheckkoAmber = 2, lowerCheckkoRed = 5, upperCheckkoRed = 5;
                        strResult = n1.Rows.Count.ToString() + " dropped and added functions";
                        strColor = "";
                        if (DifferenceScore1 >= lowerCheckko && DifferenceScore1 <= lowerCheckkoAmber) { strColor = "Green"; }
                        else if (DifferenceScore1 > upperCheckkoAmber && DifferenceScore1 <= lowerCheckkoRed) { strColor = "Amber"; }
                        else { strColor = "Red"; }
                    }
                    else
                    {
                        strColor = "Green";
                        strResult = "No Dropped or Added Functions";
                    }
                    return "Success; Check 81; " + strColor + "; " + strResult + ";";
                }
                else
                {
                    return "Failed; Check 81; Recheck Application Properties;";
                }
            }
            else
            {
                return "Failed; Check 81; Invalid connection string;";
            }
        }
        catch (Exception e)
        {
            return "Failed; Check 81; Runtime Exception-" + e.Message + ";";
        }
    }
    #endregion
    #region "Check 8.2" / Default FP Score
    /// <summary>
    /// Reads data-function rows from the local schema, joined to cdt_objects on the main table id,
    /// and keeps only rows whose cal_flags are 0 or 2. It returns DET, RET, default and override
    /// types and FP values, plus a Status label derived from cal_flags. Because of the filter, only
    /// the STD and Root labels can appear. ORDER BY 9 sorts on the ninth selected column, Status.
    /// </summary>
    public DataTable Check82UnifiedQuery(string strLocalSchema, string strConnectionString, string strCurrVersion)
    {
        string strQuery = "set search_path = " + QuoteSqlIdentifier(strLocalSchema) + "; " +
           " select cob.object_name as LogicalFile,  cob.object_fullname as LogicalFileFullname,   dtf.DET as DET,  dtf.RET as RET,  case dtf.isinternal when 0 then 'EIF' when 1 then 'ILF' END as DefaultType,  case dtf.user_isinternal when 0 then 'EIF' when 1 then 'ILF' END as OverwriteType,  dtf.ilf_ex as DefaultFPValue,  dtf.user_fp_value as OverwriteFPValue,  case dtf.cal_flags when 0 then 'STD' when 2 then 'Root' when 4 then 'Child' when 4 then 'Child' when 8 then 'Deleted' when 10 then 'Root and Deleted' when 128 then 'Deleted' when 136 then 'Root and Deleted' when 138 then 'Child and Deleted' when 256 then 'Root and Ignored'  when 258 then 'Child and Ignored' END as Status  from dss_datafunction dtf, cdt_objects cob  where dtf.maintable_id = cob.object_id  and dtf.cal_flags in (0,2)  order by 9 ASC; ";

        DataTable dataTable = RunSelect(strQuery, strConnectionString);
        return dataTable;
    }

    /// <summary>
    /// Averages the function point value over the returned rows and rates the average. Each row
    /// contributes its override FP value when one is present and its default FP value otherwise.
    /// The guard requires a non-empty central schema name, while the query itself runs against
    /// strLocalSchema.
    /// </summary>
    public string RunCheck82(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        { 
            if (strConnectionString != "")
            {
                if(strCentralSchema !="")
                {
                    DataTable dt = Check82UnifiedQuery(strLocalSchema, strConnectionString, strCurrentVersion);
                    int tcount = 0,ttcount=0;
                    // With no rows, the check fails instead of rating, which also keeps the
                    // average from dividing by zero.
                    if (dt.Rows.Count > 0)
                    {
                        tcount = dt.Rows.Count;
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // The override counts as absent when its text is empty, which is what
                            // DBNull.ToString returns.
                            if (dt.Rows[i]["overwritefpvalue"].ToString() == "")
                            {
                                ttcount = ttcount + Convert.ToInt32(dt.Rows[i]["defaultfpvalue"]);
                            }
                            else
                            {
                                ttcount = ttcount + Convert.ToInt32(dt.Rows[i]["overwritefpvalue"]);
                            }
                        }

                        string strResult = "# DF: " + ttcount + " <br> # Tables: " + tcount;
                        // Example: three rows totalling 20 give 20/3 = 6.6667, which rates Amber.
                        // A total of 18 over three rows gives exactly 6, which stays Green.
                        float avgcount = (float)Math.Round((double)ttcount / tcount, 4);
                        int lowerbound = 0, upperbound = 6, amberLower = 6;
                        int amberupper = 8, redLower = 8;
                        string strColor = "";
                        // An average above 8 is Red and an average above 6 up to 8 is Amber. An
                        // average of 6 and below is Green.
                        if (avgcount > redLower)
                            strColor = "Red";
                        else
                        {
                            if (avgcount > amberLower && avgcount <= amberupper)
                                strColor = "Amber";
                            else
                                strColor = "Green";

                        }
                        return "Success; Check 82; " + strColor + "; " + strResult + ";";
                    }
                    else
                    {
                        return "Failed; Check 82; No Data Found;";
                    }
                }
                else
                {
                    return "Failed; Check 82; Recheck Application Properties;";
                }
            }
            else
            {
                return "Failed; Check 82; Invalid connection string;";
            }
        }
        catch (Exception e)
        {
            return "Failed; Check 82; Runtime Exception-" + e.Message + ";";
        }
    }

    #endregion
    #region "Check 8.3" / AFP - SDH Change

    /// <summary>
    /// Sums the mtvalue column that Check83_SDH returns for the previous and current version, and
    /// rates the percentage change of the current total against the previous one. The rating uses
    /// the magnitude of the change, while the message shows the signed change rounded to two
    /// places.
    /// </summary>
    public string RunCheck83(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            double TotalFPChange = 0;
            if (strConnectionString != "")
            {
                if (strCentralSchema != "")
                {
                    DataTable dtprev = Check83_SDH(strCentralSchema, strConnectionString, strPreviousVersion);
                    DataTable dtcur = Check83_SDH(strCentralSchema, strConnectionString, strCurrentVersion);
                    int totalFPPrev = 0, totalFPCurrent = 0;
                    // When the sum's text doesn't parse as an integer, for example an empty result
                    // or a value with a fraction, TryParse leaves the total at 0.
                    int.TryParse((dtcur.Compute("sum(mtvalue)", "")).ToString(), out totalFPCurrent);
                    int.TryParse((dtprev.Compute("sum(mtvalue)", "")).ToString(), out totalFPPrev);

                    string strResult = "";
                    // When either total is 0, TotalFPChange stays 0, so the check rates Green and
                    // shows the "No FP`s" message.
                    if (totalFPPrev > 0 && totalFPCurrent > 0)
                    {
                        // Example: previous 100 and current 115 give 15, which rates Amber.
                        // Current 80 gives -20, stripped to 20, which is still Amber because only
                        // values above 20 rate Red.
                        double PChange = 100.00 * totalFPCurrent / totalFPPrev - 100.00;
                        TotalFPChange = PChange;
                        string DifferenceScoreString = TotalFPChange.ToString();
                        Int32 DifferenceScore1Length = DifferenceScoreString.Length;
                        // Stripping the minus sign from the text and parsing it back gives the
                        // absolute change used for rating, while PChange keeps the sign for the
                        // message.
                        if (DifferenceScoreString[0].ToString() == "-")
                        {
                            DifferenceScoreString = DifferenceScoreString.Substring(1, DifferenceScoreString.Length - 1);

                        }
                        TotalFPChange = Convert.ToDouble(DifferenceScoreString);
                        strResult = "Current AFP: " + totalFPCurrent + "<br> Previous AFP: " + totalFPPrev + " <br> Total AFP changed: " + Math.Round(PChange, 2) + " %";
                    }
                    else
                    {
                        strResult = "No FP`s in current or previous";
                    }
                    int FPLowerBound = 0;
                    int FPAmberLowerBound = 10;
                    int FPAmberUpperBound = 10;
                    int FPRedLowerBound = 20;
                    int FPRedUpperbound = 20;
                    string strColor = "";

                    // A change above 20 is Red and a change above 10 up to 20 is Amber. A change
                    // of 10 or less rates Green.
                    if (TotalFPChange > FPRedUpperbound) { strColor = "Red"; }
                    else if (TotalFPChange > FPAmberUpperBound && TotalFPChange <= FPRedLowerBound)
                    { strColor = "Amber"; }
                    else { strColor = "Green"; }
                    return "Success; Check 83; " + strColor + "; " + strResult + ";";
                }
                else
                {
                    return "Failed; Check 83; Recheck Application Properties;";
                }
            }
            else
            {
                return "Failed; Check 83; Invalid connection string;";
            }
        }
        catch (Exception e)
        {
            return "Failed; Check 83; Runtime Exception-" + e.Message + ";";
        }
    }

    #endregion
    #region "Check 9.1"/ Contribution Factor for CAL based DLA
    /// <summary>
    /// Reads metric_num_value from the first row that Check91UnifiedQuery returns for metric id
    /// 60012 in each version. It rates the percentage change of the current value against the
    /// previous one. A magnitude below 5 is Green and anything else is Red; there is no Amber band.
    /// Failure strings here include a Red field, as in "Failed; Check 91; Red; reason;", and the
    /// exception form has no trailing semicolon.
    /// </summary>
    public string RunCheck91(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {
                int intRowsCount = 0;

                if (strCentralSchema != "")
                {
                    #region Query1
                    DataTable a = Check91UnifiedQuery(strCentralSchema, strConnectionString, strCurrentVersion, 60012);
                    DataTable b = Check91UnifiedQuery(strCentralSchema, strConnectionString, strPreviousVersion, 60012);
                    // Only the first row of each result is read, so any further rows have no
                    // effect.
                    if (a.Rows.Count > 0 && b.Rows.Count > 0)
                    {
                        double currentscoreDouble = 0, previousscoreDouble = 0;
                        currentscoreDouble = Convert.ToDouble(a.Rows[0]["metric_num_value"]);
                        previousscoreDouble = Convert.ToDouble(b.Rows[0]["metric_num_value"]);

                        // Example: current 10.4 and previous 10 give 4, which is Green. Current
                        // 9.5 gives -5, whose magnitude is not below 5, so it is Red. A previous
                        // value of 0 makes the quotient infinite or NaN, and neither compares as
                        // below 5, so the result is Red.
                        double PChange = 100.00 * currentscoreDouble / previousscoreDouble - 100.00;
                        Double DifferenceScore = PChange;
                        string DifferenceScoreString = DifferenceScore.ToString();
                        Int32 DifferenceScore1Length = DifferenceScoreString.Length;
                        if (DifferenceScoreString[0].ToString() == "-")
                        {
                            DifferenceScoreString = DifferenceScoreString.Substring(1, DifferenceScoreString.Length - 1);
                        }
                        // The message shows the signed change. The Math.Abs step below is what
                        // makes a drop and a rise of the same size rate alike.
                        string strResult = "Current score: " + Math.Round(currentscoreDouble, 2) + "<br> Previous score: " + Math.Round(previousscoreDouble, 2) + "<br> % Diff: " + Math.Round(DifferenceScore,2);
                        Int32 DifferenceScoreLowerBound = 0, DifferenceScoreUpperBound = 5;

                        DifferenceScore = Math.Abs(DifferenceScore);
                        string strColor = "";
                        if (DifferenceScore < DifferenceScoreUpperBound) { strColor = "Green"; }
                        else { strColor = "Red"; }

                        return "Success; Check 91; " + strColor + "; " + strResult + ";";
                    }
                    else
                    {
                        return "Failed; Check 91; Red; Data for current or previous version not available!;";
                    }
                    #endregion
                }
                else
                {
                    return "Failed; Check 91; Red; Recheck Application Properties;";
                }
            }
            else
            {
                return "Failed; Check 91; Red; Recheck Application Properties;";
            }
        }
        catch (Exception e)
        {
            return "Failed; Check 91; Red; Runtime - " + e.Message;
        }
    }
    #endregion
    #region "Check 9.2"/ Contribution Factor for CAP based DLA
    /// <summary>
    /// Runs the same comparison as RunCheck91 on metric id 60014 and reports it as Check 92. Both
    /// versions are read with the same metric id, and only the first row of each result is used.
    /// </summary>
    public string RunCheck92(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {
                int intRowsCount = 0;

                if (strCentralSchema != "")
                {
                    #region Query1
                    DataTable a = Check91UnifiedQuery(strCentralSchema, strConnectionString, strCurrentVersion, 60014);
                    DataTable b = Check91UnifiedQuery(strCentralSchema, strConnectionString, strPreviousVersion, 60014);
                    if (a.Rows.Count > 0 && b.Rows.Count > 0)
                    {
                        double currentscoreDouble = 0, previousscoreDouble = 0;
                        currentscoreDouble = Convert.ToDouble(a.Rows[0]["metric_num_value"]);
                        previousscoreDouble = Convert.ToDouble(b.Rows[0]["metric_num_value"]);

                        // Example: previous 20 and current 21 give 5, which is Red because the
                        // test is strictly below 5.
                        double PChange = 100.00 * currentscoreDouble / previousscoreDouble - 100.00;
                        Double DifferenceScore = PChange;
                        string DifferenceScoreString = DifferenceScore.ToString();
                        Int32 DifferenceScore1Length = DifferenceScoreString.Length;
                        if (DifferenceScoreString[0].ToString() == "-")
                        {
                            DifferenceScoreString = DifferenceScoreString.Substring(1, DifferenceScoreString.Length - 1);
                        }
                        string strResult = "Current score: " + Math.Round(currentscoreDouble, 2) + "<br> Previous score: " + Math.Round(previousscoreDouble, 2) + "<br> % Diff: " + Math.Round(DifferenceScore,2);
                        Int32 DifferenceScoreLowerBound = 0, DifferenceScoreUpperBound = 5;

                        DifferenceScore = Math.Abs(DifferenceScore);
                        string strColor = "";
                        if (DifferenceScore < DifferenceScoreUpperBound) { strColor = "Green"; }
                        else { strColor = "Red"; }

                        return "Success; Check 92; " + strColor + "; " + strResult + ";";
                    }
                    else
                    {
                        return "Failed; Check 92; Red; Data for current or previous version not available!;";
                    }
                    #endregion
                }
                else
                {
                    return "Failed; Check 92; Red; Recheck Application Properties;";
                }
            }
            else
            {
                return "Failed; Check 92; Red; Recheck Application Properties;";
            }
        }
        catch (Exception e)
        {
            return "Failed; Check 92; Red; Runtime - " + e.Message;
        }
    }
    #endregion
    #region "Check 9.3"/ Contribution Factor for CAP based DLA
    /// <summary>
    /// Runs the same comparison as RunCheck91 on metric id 60013 and reports it as Check 93. When
    /// either version returns no rows, the Failed string still carries a Red field.
    /// </summary>
    public string RunCheck93(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {
                int intRowsCount = 0;

                if (strCentralSchema != "")
                {
                    #region Query1
                    DataTable a = Check91UnifiedQuery(strCentralSchema, strConnectionString, strCurrentVersion, 60013);
                    DataTable b = Check91UnifiedQuery(strCentralSchema, strConnectionString, strPreviousVersion, 60013);
                    if (a.Rows.Count > 0 && b.Rows.Count > 0)
                    {
                        double currentscoreDouble = 0, previousscoreDouble = 0;
                        currentscoreDouble = Convert.ToDouble(a.Rows[0]["metric_num_value"]);
                        previousscoreDouble = Convert.ToDouble(b.Rows[0]["metric_num_value"]);

                        // Example: previous 8 and current 7.8 give -2.5, whose magnitude 2.5 is
                        // below 5, so it is Green.
                        double PChange = 100.00 * currentscoreDouble / previousscoreDouble - 100.00;
                        Double DifferenceScore = PChange;
                        string DifferenceScoreString = DifferenceScore.ToString();
                        Int32 DifferenceScore1Length = DifferenceScoreString.Length;
                        if (DifferenceScoreString[0].ToString() == "-")
                        {
                            DifferenceScoreString = DifferenceScoreString.Substring(1, DifferenceScoreString.Length - 1);
                        }
                        string strResult = "Current score: " + Math.Round(currentscoreDouble, 2) + "<br> Previous score: " + Math.Round(previousscoreDouble, 2) + "<br> % Diff: " + Math.Round(DifferenceScore,2);
                        Int32 DifferenceScoreLowerBound = 0, DifferenceScoreUpperBound = 5;

                        DifferenceScore = Math.Abs(DifferenceScore);
                        string strColor = "";
                        if (DifferenceScore < DifferenceScoreUpperBound) { strColor = "Green"; }
                        else { strColor = "Red"; }

                        return "Success; Check 93; " + strColor + "; " + strResult + ";";
                    }
                    else
                    {
                        return "Failed; Check 93; Red; Data for current or previous version not available!;";
                    }
                    #endregion
                }
                else
                {
                    return "Failed; Check 93; Red; Recheck Application Properties;";
                }
            }
            else
            {
                return "Failed; Check 93; Red; Recheck Application Properties;";
            }
        }
        catch (Exception e)
        {
            return "Failed; Check 93; Red; Runtime - " + e.Message;
        }
    }
    #endregion
    #region "Check 9.4"/ Contribution Factor for CAP based DLA
    /// <summary>
    /// Runs the same comparison as RunCheck91 on metric id 60016 and reports it as Check 94. An
    /// empty connection string and an empty central schema name produce the same "Recheck
    /// Application Properties" message.
    /// </summary>
    public string RunCheck94(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {
                int intRowsCount = 0;

                if (strCentralSchema != "")
                {
                    #region Query1
                    DataTable a = Check91UnifiedQuery(strCentralSchema, strConnectionString, strCurrentVersion, 60016);
                    DataTable b = Check91UnifiedQuery(strCentralSchema, strConnectionString, strPreviousVersion, 60016);
                    if (a.Rows.Count > 0 && b.Rows.Count > 0)
                    {
                        double currentscoreDouble = 0, previousscoreDouble = 0;
                        currentscoreDouble = Convert.ToDouble(a.Rows[0]["metric_num_value"]);
                        previousscoreDouble = Convert.ToDouble(b.Rows[0]["metric_num_value"]);

                        // Example: previous 50 and current 60 give 20, which is Red; there is no
                        // intermediate Amber rating.
                        double PChange = 100.00 * currentscoreDouble / previousscoreDouble - 100.00;
                        Double DifferenceScore = PChange;
                        string DifferenceScoreString = DifferenceScore.ToString();
                        Int32 DifferenceScore1Length = DifferenceScoreString.Length;
                        if (DifferenceScoreString[0].ToString() == "-")
                        {
                            DifferenceScoreString = DifferenceScoreString.Substring(1, DifferenceScoreString.Length - 1);
                        }
                        string strResult = "Current score: " + Math.Round(currentscoreDouble, 2) + "<br> Previous score: " + Math.Round(previousscoreDouble, 2) + "<br> % Diff: " + Math.Round(DifferenceScore,2);
                        Int32 DifferenceScoreLowerBound = 0, DifferenceScoreUpperBound = 5;

                        DifferenceScore = Math.Abs(DifferenceScore);
                        string strColor = "";
                        if (DifferenceScore < DifferenceScoreUpperBound) { strColor = "Green"; }
                        else { strColor = "Red"; }

                        return "Success; Check 94; " + strColor + "; " + strResult + ";";
                    }
                    else
                    {
                        return "Failed; Check 94; Red; Data for current or previous version not available!;";
                    }
                    #endregion
                }
                else
                {
                    return "Failed; Check 94; Red; Recheck Application Properties;";
                }
            }
            else
            {
                return "Failed; Check 94; Red; Recheck Application Properties;";
            }
        }
        catch (Exception e)
        {
            return "Failed; Check 94; Red; Runtime - " + e.Message;
        }
    }
    #endregion
    #region "Check 9.5"/ Contribution Factor not equal to 10%
    /// <summary>
    /// Runs the same comparison as RunCheck91 on metric id 60017 and reports it as Check 95. It
    /// uses the same test: a magnitude below 5 is Green and anything else is Red.
    /// </summary>
    public string RunCheck95(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {
                int intRowsCount = 0;

                if (strCentralSchema != "")
                {
                    #region Query1
                    DataTable a = Check91UnifiedQuery(strCentralSchema, strConnectionString, strCurrentVersion, 60017);
                    DataTable b = Check91UnifiedQuery(strCentralSchema, strConnectionString, strPreviousVersion, 60017);
                    if (a.Rows.Count > 0 && b.Rows.Count > 0)
                    {
                        double currentscoreDouble = 0, previousscoreDouble = 0;
                        currentscoreDouble = Convert.ToDouble(a.Rows[0]["metric_num_value"]);
                        previousscoreDouble = Convert.ToDouble(b.Rows[0]["metric_num_value"]);

                        // Example: previous 10 and current 10 give 0, which is Green. Previous 10
                        // and current 11 give 10, which is Red.
                        double PChange = 100.00 * currentscoreDouble / previousscoreDouble - 100.00;
                        Double DifferenceScore = PChange;
                        string DifferenceScoreString = DifferenceScore.ToString();
                        Int32 DifferenceScore1Length = DifferenceScoreString.Length;
                        if (DifferenceScoreString[0].ToString() == "-")
                        {
                            DifferenceScoreString = DifferenceScoreString.Substring(1, DifferenceScoreString.Length - 1);
                        }
                        string strResult = "Current score: " + Math.Round(currentscoreDouble, 2) + "<br> Previous score: " + Math.Round(previousscoreDouble, 2) + "<br> % Diff: " + Math.Round(DifferenceScore,2);
                        Int32 DifferenceScoreLowerBound = 0, DifferenceScoreUpperBound = 5;

                        DifferenceScore = Math.Abs(DifferenceScore);
                        string strColor = "";
                        if (DifferenceScore < DifferenceScoreUpperBound) { strColor = "Green"; }
                        else { strColor = "Red"; }

                        return "Success; Check 95; " + strColor + "; " + strResult + ";";
                    }
                    else
                    {
                        return "Failed; Check 95; Red; Data for current or previous version not available!;";
                    }
                    #endregion
                }
                else
                {
                    return "Failed; Check 95; Red; Recheck Application Properties;";
                }
            }
            else
            {
                return "Failed; Check 95; Red; Recheck Application Properties;";
            }
        }
        catch (Exception e)
        {
            return "Failed; Check 95; Red; Runtime - " + e.Message;
        }
    }
    #endregion
}
