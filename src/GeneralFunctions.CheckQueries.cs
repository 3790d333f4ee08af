/*
 * Builds and runs PostgreSQL select queries that gather change counts, lines-of-code totals,
 * transaction rankings, function-point totals and snapshot-to-snapshot comparisons from a central
 * schema, a local schema and, in one method, a management schema, returning each result as a
 * DataTable. Each query method first passes its schema names through QuoteIdentifier. It then puts
 * a set search_path statement in front, so unqualified table names resolve in one schema while
 * tables of the other schema carry the quoted prefix, and hands the text to RunSelect. Snapshot
 * names enter the SQL in two ways: most methods run them through EscapeSqlLiteral and splice them
 * between single quotes, while CheckTechLOCUnified, Check161MetricsCount and Check171AEPRatio send
 * named Npgsql parameters. No method depends on another having run first, and XElementToDataTable
 * is a separate helper that turns repeated XML elements into a table of strings.
 */
using Newtonsoft.Json;
using Npgsql;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;

public partial class GeneralFunctions
{
    /// <param name="strCentralSchema"> Central Db Schema exmaple- delivery_central_129832_jul18 </param>
    /// <param name="strLocalSchema">Local Db Schema exmaple- delivery_local_129832_jul18 </param>
    /// <param name="strConnectionString"> Database Conection connectionString</param>
    //Method to get Artifact coverage data table for Cobol Pgm   
    public DataTable GetChangeCoverageRatio_For_COBOL_21(string strCentralSchema, string strLocalSchema, string strConnectionString)
    {
        // Both names are quoted before any concatenation. The central one becomes the search_path,
        // so the unqualified ADGV_COST_STATUSES, DSS_LINKS and dss_snapshots resolve there, while
        // the local tables below carry the quoted local prefix.
        strCentralSchema = QuoteIdentifier(strCentralSchema);
        strLocalSchema = QuoteIdentifier(strLocalSchema);
        // Returns one row with two counts over the newest snapshot (max snapshot_id). Both count
        // Cobol Program objects with change type 1, 2 or 3 that are reached by link type 3 from a
        // module of object 3. CBL_PGM_INTX also requires that the object maps through
        // dss_translation_table to a child of a local transaction detail, so it can never exceed
        // CBL_PGM_TOTAL. count() runs over joined rows rather than distinct ids, so an object
        // reached by two such links counts twice in both columns.
        string strQuery1 = "set search_path = " + strCentralSchema + ";  " +
              "select * from (select count(cs1.object_id) as articount " +
                    "from ADGV_COST_STATUSES cs1,  " +
                    " DSS_LINKS l,  " +
                    " DSS_MODULE_LINKS m, " +
                    "DSS_OBJECTS o, " +
                    "dss_object_types ot   where  " +
                    " m.OBJECT_ID = 3   " +
                    "  " +
                    " AND m.SNAPSHOT_ID = (select max(snapshot_id) from dss_snapshots) " +
                    " AND cs1.object_id = o.object_id    " +
                    " AND l.PREVIOUS_OBJECT_ID = m.MODULE_ID " +
                    " AND l.LINK_TYPE_ID = 3   " +
                    " AND cs1.OBJECT_ID = l.NEXT_OBJECT_ID  " +
                    " AND cs1.SNAPSHOT_ID = (select max(snapshot_id) from dss_snapshots)   " +
                    " and o.object_type_id = ot.object_type_id " +
                    " AND cs1.CHANGE_TYPE IN(1, 2, 3) " +
                    " AND ot.object_type_name = 'Cobol Program' AND cs1.object_id in " +
                    " (  " +
                        "select cid.object_id " +
                         "  from " + strLocalSchema + ".dss_transaction dt, " + strLocalSchema + ".CDT_OBJECTS objt ," + strLocalSchema + ".dss_transactiondetails dtd,    " + strLocalSchema + ".cdt_objects objc  , " +
                            strCentralSchema + ".dss_translation_table cid " +
                            "where dt.form_id = objt.object_id  " +
                        "and dtd.object_id = dt.object_id   and dtd.child_id = objc.object_id " +
                        "and objc.object_id = cid.site_object_id  " +
                        "and cs1.object_id = cid.object_id " +
                    " ) " +
                    " ) as CBL_PGM_INTX ,   " +
                    " " +
                    " (select count(cs1.object_id) " +
                    "   from  ADGV_COST_STATUSES cs1,  " +
                    "  DSS_LINKS l,  " +
                    " DSS_MODULE_LINKS m, " +
                    "DSS_OBJECTS o, " +
                    "dss_object_types ot   where  " +
                    " m.OBJECT_ID = 3  " +
                    " AND m.SNAPSHOT_ID = (select max(snapshot_id) from dss_snapshots) " +
                    " AND cs1.object_id = o.object_id  " +
                    " AND l.PREVIOUS_OBJECT_ID = m.MODULE_ID  " +
                    "   " +
                    " AND l.LINK_TYPE_ID = 3   " +
                    " AND cs1.OBJECT_ID = l.NEXT_OBJECT_ID " +
                    " AND cs1.SNAPSHOT_ID = (select max(snapshot_id) from dss_snapshots) " +
                    " and o.object_type_id = ot.object_type_id   " +
                    " AND cs1.CHANGE_TYPE IN(1, 2, 3) AND ot.object_type_name = 'Cobol Program')   as CBL_PGM_TOTAL    ";

        // The table RunSelect returns is handed back unchanged, with one row whose columns are
        // CBL_PGM_INTX and CBL_PGM_TOTAL.
        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    //Method to get Artifact coverage data table for Java Method  
    public DataTable GetChangeCoverageRatio_For_JAVA_21(string strCentralSchema, string strLocalSchema, string strConnectionString)
    {
        // Here every table is schema-qualified, but the search_path set from the central name is
        // still needed, because the max(snapshot_id) subqueries name dss_snapshots without a
        // prefix.
        strCentralSchema = QuoteIdentifier(strCentralSchema);
        strLocalSchema = QuoteIdentifier(strLocalSchema);
        // One distinct row per changed Java Method in the newest snapshot and per container. The
        // container is found through the local ctt_object_parents and mapped back to a central
        // dss_objects row through a second translation-table join. The change-type CASE has no
        // alias, so PostgreSQL names that column itself. sharedCount counts the transaction detail
        // rows whose child maps to the object, and whethertx tests the same join: for example, two
        // detail rows give sharedCount 2 and 'IN TX', while none give 0 and 'NOT IN TX'.
        string strQuery1 = "set search_path = " + strCentralSchema + ";  "
        +" select distinct cs1.object_id, o2.object_id container_object_id ,o.object_full_name,  "
        +"cdt.object_fullname container_fullname,  "
        +" o.object_type_id, "
        +" ot.object_type_name,   "
        +"o2.object_type_id container_o,"
        +"cdt.object_type_str container_object_type, "
        +" case when cs1.change_type = 1 then 'Added' when cs1.change_type = 2 then 'Deleted'   " 
        +" when cs1.change_type = 3 then 'Modified' end, "
        +"(select count(objc.object_id) from  "
        +" " + strLocalSchema + ".dss_transaction dt, " + strLocalSchema + ".CDT_OBJECTS objt   "
        +" ," + strLocalSchema + ".dss_transactiondetails dtd, " + strLocalSchema + ".cdt_objects objc , " + strCentralSchema + ".dss_translation_table cid "
        +"where  dt.form_id = objt.object_id   and dtd.object_id = dt.object_id  "
        +" and dtd.child_id = objc.object_id "
        +" and objc.object_id = cid.site_object_id "
        +" and cs1.object_id = cid.object_id  "
        +" ) as sharedCount,  "
        +" case when cs1.object_id in (  "
        +" select cid.object_id  "
        +" from " + strLocalSchema + ".dss_transaction dt, " + strLocalSchema + ".CDT_OBJECTS objt  "
        +"  ," + strLocalSchema + ".dss_transactiondetails dtd, " + strLocalSchema + ".cdt_objects objc , " + strCentralSchema + ".dss_translation_table cid   "
        +" where dt.form_id = objt.object_id  "
        +"and dtd.object_id = dt.object_id "
        +"and dtd.child_id = objc.object_id "
        +"and objc.object_id = cid.site_object_id "
        +" and cs1.object_id = cid.object_id) then 'IN TX' "
        +"when cs1.object_id not in ( "
        +"select cid.object_id "
        +" from   " + strLocalSchema + ".dss_transaction dt, " + strLocalSchema + ".CDT_OBJECTS objt "
        +" ," + strLocalSchema + ".dss_transactiondetails dtd, " + strLocalSchema + ".cdt_objects objc   "
        +" , " + strCentralSchema + ".dss_translation_table cid "
        +" where dt.form_id = objt.object_id  "
        +"and dtd.object_id = dt.object_id "
        +" and dtd.child_id = objc.object_id "
        +" and objc.object_id = cid.site_object_id   "
        +" and cs1.object_id = cid.object_id "
        +" ) then 'NOT IN TX' end as whethertx "
        +" from "
        +" " + strCentralSchema + ".ADGV_COST_STATUSES cs1,   "
        +" " + strCentralSchema + ".DSS_LINKS l, "
        +" " + strCentralSchema + ".DSS_MODULE_LINKS m,  "
        +" " + strCentralSchema + ".DSS_OBJECTS o,"
        +" " + strCentralSchema + ".dss_object_types ot,"
        +" " + strLocalSchema + ".cdt_objects cdt,   "
        +" " + strLocalSchema + ".ctt_object_parents ctt,"
        +" " + strCentralSchema + ".DSS_TRANSLATION_TABLE tt,"
        +" " + strCentralSchema + ".dss_objects o2,  "
        +" " + strCentralSchema + ".DSS_TRANSLATION_TABLE tt2"
        +" where "
        +" m.OBJECT_ID = 3 "
        +" AND m.SNAPSHOT_ID = (select max(snapshot_id) from dss_snapshots)  "
        +" AND cs1.object_id = o.object_id  "
        +" AND l.PREVIOUS_OBJECT_ID = m.MODULE_ID  "
        +" AND l.LINK_TYPE_ID = 3   "
        +" AND cs1.OBJECT_ID = l.NEXT_OBJECT_ID   "
        +" AND cs1.SNAPSHOT_ID = (select max(snapshot_id) from dss_snapshots)  "
        +" and o.object_type_id = ot.object_type_id "
        +" AND cs1.CHANGE_TYPE IN(1,2,3)"
        +" and ot.object_type_name = 'Java Method'"
        +" and ctt.object_id = tt.site_object_id"
        +" and tt.object_id = o.object_id "
        +" and cdt.object_id = ctt.parent_id"
        +" and o2.object_id = tt2.object_id and tt2.site_object_id = cdt.object_id; ";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    //Method to get Shared Objects Count
    public DataTable GetSharedObjects(string strCentralSchema, string strConnectionString)
    {
        // Counts every row of efp_tran_exclusion in the central schema. The result is one row with
        // a single count column, 0 when the table is empty.
        strCentralSchema = QuoteIdentifier(strCentralSchema);
        string strQuery1 = "set search_path = " + strCentralSchema + "; "
        + "select count(*) from efp_tran_exclusion";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    //Method to get LOC By Module Technology Name such as CCCPP, Cobol, Non CCCPP Etc..
    public DataTable GetLOCByModule_TechnologyName(string strCentralSchema, string strConnectionString)
    {
        // The aliases are double-quoted so the result columns keep mixed case such as
        // Delivery_Unit; unquoted, PostgreSQL would fold them to lower case.
        strCentralSchema = QuoteIdentifier(strCentralSchema);
        // The left outer join keeps modules that have no value for measure 10151, with a null
        // nloc_value. Each module is read at its own latest snapshot in CSV_PORTF_TREE, so rows
        // may come from different snapshots. The result is sorted by the first five columns.
        string strQuery1 = "set search_path = " + strCentralSchema + ";    "
            + "Select Distinct PT.SYST_NAME \"Delivery_Unit\", "
            + "PT.APP_NAME \"Application_Name\", "
            + "PT.MODULE_NAME \"module_name\", "
            + "PT.SNAPSHOT_NAME \"Snapshot_Name\", "
            + "PT.SNAPSHOT_DATE \"Snapshot_Date\", "
            + "QV01.MEAS_VALUE \"nloc_value\" "
            + " From CSV_PORTF_TREE PT "
            + " Left Outer Join CSV_QUANTITY_VAL QV01 On QV01.CONTEXT_ID = PT.MODULE_ID And QV01.SNAPSHOT_ID = PT.SNAPSHOT_ID And QV01.MEASURE_ID = 10151 "
            + "Where  PT.SNAPSHOT_ID = "
            + "(Select Max(S1.SNAPSHOT_ID) From CSV_PORTF_TREE S1 Where S1.MODULE_ID = PT.MODULE_ID) Order By 1,2,3,4,5;";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    //Method to get LOC By Technology (module name, as above) in the current and previous snapshots, with the change in percent
    public DataTable CheckTechLOCUnified(string strCentralSchema, string strConnectionString, string strCurrentVersion, string strPreviousVersion)
    {
        // The loc CTE uses an inner join, so a module with no measure 10151 value adds nothing to
        // its technology sum. Example: current 1200 and previous 1000 give (1200 - 1000) * 100.0 /
        // 1000 = 20.00. The 100.0 forces numeric division, and nullif makes a previous total of 0
        // yield null instead of an error. If a snapshot name matches no snapshot, that side is
        // empty, and if it matches two, PostgreSQL rejects the scalar subquery.
        strCentralSchema = QuoteIdentifier(strCentralSchema);
        // One row per technology found in either snapshot. A technology missing from one of them
        // has a null count there, and then diffpercentage is null too.
        string strQuery1 = "set search_path = " + strCentralSchema + "; "
            + "with loc as (Select PT.SNAPSHOT_ID, PT.MODULE_NAME, sum(QV01.MEAS_VALUE) nloc From CSV_PORTF_TREE PT "
            + " Join CSV_QUANTITY_VAL QV01 On QV01.CONTEXT_ID = PT.MODULE_ID And QV01.SNAPSHOT_ID = PT.SNAPSHOT_ID And QV01.MEASURE_ID = 10151 "
            + " group by PT.SNAPSHOT_ID, PT.MODULE_NAME), "
            + "cur as (select MODULE_NAME, nloc from loc where SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = @curr)), "
            + "prev as (select MODULE_NAME, nloc from loc where SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = @prev)) "
            + "select coalesce(cur.MODULE_NAME, prev.MODULE_NAME) as \"Technology\", cur.nloc as \"Current Version\", prev.nloc as \"Previous Version\", "
            + "round((cur.nloc - prev.nloc) * 100.0 / nullif(prev.nloc, 0), 2) as diffpercentage "
            + "from cur full outer join prev on cur.MODULE_NAME = prev.MODULE_NAME order by 1";

        // The parameters are named without the @ sign. Npgsql binds @curr and @prev in the text to
        // them, so the version names never pass through literal escaping.
        DataTable dt = RunSelect(strQuery1, strConnectionString, new NpgsqlParameter("curr", strCurrentVersion), new NpgsqlParameter("prev", strPreviousVersion));
        return dt;
    }

    /// <summary>
    /// Turns an element whose children are repeated row elements into a DataTable of string
    /// columns. For example, a root holding two row elements, each with children a and b, gives
    /// columns a and b and two rows.
    /// </summary>
    public DataTable XElementToDataTable(XElement x)
    {
        DataTable dt = new DataTable();

        // The first descendant in document order is taken as the template row. An element with no
        // descendants makes First() throw InvalidOperationException.
        var firstRow = x.Descendants().First();
        // Descendants() goes to every depth, so nested grandchildren of the template row also
        // become columns. Two children with the same name make Columns.Add throw, because column
        // names must be unique.
        foreach (var n in firstRow.Descendants())
        {
            dt.Columns.Add(new DataColumn(n.Name.ToString(), typeof(string)));
        }

        // Rows are all elements, at any depth, named like the template row, so the template itself
        // is the first row.
        var rowNodes = x.Descendants(firstRow.Name.ToString());
        foreach (var o in rowNodes)
        {
            var row = dt.NewRow();
            // Each descendant is written into the column of the same name. A later row with a
            // child name the template lacked makes the DataRow indexer throw, and columns a row
            // lacks stay DBNull.
            foreach (var n in o.Descendants())
            {
                // n.Value joins all text below n, so an element with nested children stores their
                // text run together.
                row[n.Name.ToString()] = n.Value;
            }
            dt.Rows.Add(row);
        };

        return dt;
    }

    /// <summary>
    /// Lists local dss_transaction rows with tf_ex = 0, the condition Check2SmellEmptyTxn uses for
    /// an empty transaction, limited here to cal_flags 0 or 2.
    /// </summary>
    public DataTable Check11Query01(string strLocalSchema, string strConnectionString)
    {
        strLocalSchema = QuoteIdentifier(strLocalSchema);
        string strQuery1 = " set search_path = " + strLocalSchema + "; " +
        "select * from dss_transaction where tf_ex = 0 and cal_flags in (0,2)";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    /// <summary>
    /// Show all dss_transaction objects with tf_ex other than 0
    /// </summary>
    public DataTable Check11Query0(string strLocalSchema, string strConnectionString)
    {
        strLocalSchema = QuoteIdentifier(strLocalSchema);
        // This is the complement of tf_ex = 0, but a row whose tf_ex is null satisfies neither
        // comparison, so it appears in neither this query nor Check11Query01.
        string strQuery1 = " set search_path = " + strLocalSchema + "; " +
        "select * from dss_transaction where tf_ex <> 0;";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    /// <summary>
    /// The query is a UNION of three blocks that differ only in BUSINESS_CRITERION_ID (60013,
    /// 60014, 60016). Each block lists objects of type 30002 that are the previous object of a link
    /// type 11004 in the named snapshot. Their RANKING is the sum of VIOLATION_INDEX over distinct
    /// (object, index) pairs of the objects linked to them by link types 11002 to 11005.
    /// </summary>
    public DataTable Check11Query1(string strCentralSchema, string strConnectionString, string strCurrentVersion)
    {
        strCentralSchema = QuoteIdentifier(strCentralSchema);
        // The escaped name is spliced between single quotes nine times. Each copy feeds a scalar
        // subquery, so a name matching several snapshots makes PostgreSQL reject the query, and a
        // name matching none gives null snapshot ids and no rows.
        strCurrentVersion = EscapeSqlLiteral(strCurrentVersion);
        // Example of RANKING: a transaction linked to A with index 2 and to B with index 3 gets 5.
        // The DISTINCT on link pairs keeps A from counting twice when two link types join it.
        // UNION drops rows that are equal in all three columns across criteria, and the result of
        // a UNION has no guaranteed order despite the inner ORDER BY clauses.
        string strQuery1 = " set search_path = " + strCentralSchema + "; " +
        "(SELECT o.OBJECT_FULL_NAME , o.OBJECT_ID AS TRANSACTION_ID, t.RANKING  FROM  (SELECT o.OBJECT_ID, o.OBJECT_FULL_NAME FROM DSS_OBJECTS o WHERE o.OBJECT_TYPE_ID = 30002 ) AS o JOIN " +
        "(SELECT DISTINCT l.PREVIOUS_OBJECT_ID FROM DSS_LINK_INFO l  WHERE l.LINK_TYPE_ID = 11004  AND l.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '" + strCurrentVersion + "') ) AS l ON l.PREVIOUS_OBJECT_ID = o.OBJECT_ID JOIN " +
        "( SELECT transaction_detail.PREVIOUS_OBJECT_ID, SUM(r.VIOLATION_INDEX) AS RANKING  FROM (SELECT DISTINCT r.OBJECT_ID, r.VIOLATION_INDEX FROM DSS_SNAPSHOT_RANKING r " +
        "WHERE r.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '" + strCurrentVersion + "') AND r.BUSINESS_CRITERION_ID = 60013 ) AS r JOIN " +
        "(SELECT DISTINCT transaction_detail.NEXT_OBJECT_ID, transaction_detail.PREVIOUS_OBJECT_ID FROM DSS_LINK_INFO AS transaction_detail WHERE transaction_detail.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '" + strCurrentVersion + "')  AND transaction_detail.LINK_TYPE_ID BETWEEN 11002 AND 11005 " +
        ") AS transaction_detail ON r.OBJECT_ID = transaction_detail.NEXT_OBJECT_ID GROUP BY transaction_detail.PREVIOUS_OBJECT_ID ) t ON t.PREVIOUS_OBJECT_ID = o.OBJECT_ID ORDER BY 3 DESC) " +
        "UNION (SELECT o.OBJECT_FULL_NAME , o.OBJECT_ID AS TRANSACTION_ID, t.RANKING  FROM  (SELECT o.OBJECT_ID, o.OBJECT_FULL_NAME FROM DSS_OBJECTS o WHERE o.OBJECT_TYPE_ID = 30002 ) AS o JOIN " +
        "(SELECT DISTINCT l.PREVIOUS_OBJECT_ID FROM DSS_LINK_INFO l  WHERE l.LINK_TYPE_ID = 11004  AND l.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '" + strCurrentVersion + "') ) AS l ON l.PREVIOUS_OBJECT_ID = o.OBJECT_ID JOIN " +
        "( SELECT transaction_detail.PREVIOUS_OBJECT_ID, SUM(r.VIOLATION_INDEX) AS RANKING  FROM (SELECT DISTINCT r.OBJECT_ID, r.VIOLATION_INDEX FROM DSS_SNAPSHOT_RANKING r " +
        "WHERE r.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '" + strCurrentVersion + "') AND r.BUSINESS_CRITERION_ID = 60014 ) AS r JOIN " +
        "(SELECT DISTINCT transaction_detail.NEXT_OBJECT_ID, transaction_detail.PREVIOUS_OBJECT_ID FROM DSS_LINK_INFO AS transaction_detail WHERE transaction_detail.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '" + strCurrentVersion + "')  AND transaction_detail.LINK_TYPE_ID BETWEEN 11002 AND 11005 " +
        ") AS transaction_detail ON r.OBJECT_ID = transaction_detail.NEXT_OBJECT_ID GROUP BY transaction_detail.PREVIOUS_OBJECT_ID ) t ON t.PREVIOUS_OBJECT_ID = o.OBJECT_ID ORDER BY 3 DESC)" +
        "UNION (SELECT o.OBJECT_FULL_NAME , o.OBJECT_ID AS TRANSACTION_ID, t.RANKING  FROM  (SELECT o.OBJECT_ID, o.OBJECT_FULL_NAME FROM DSS_OBJECTS o WHERE o.OBJECT_TYPE_ID = 30002 ) AS o JOIN " +
        "(SELECT DISTINCT l.PREVIOUS_OBJECT_ID FROM DSS_LINK_INFO l  WHERE l.LINK_TYPE_ID = 11004  AND l.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '" + strCurrentVersion + "') ) AS l ON l.PREVIOUS_OBJECT_ID = o.OBJECT_ID JOIN " +
        "( SELECT transaction_detail.PREVIOUS_OBJECT_ID, SUM(r.VIOLATION_INDEX) AS RANKING  FROM (SELECT DISTINCT r.OBJECT_ID, r.VIOLATION_INDEX FROM DSS_SNAPSHOT_RANKING r " +
        "WHERE r.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '" + strCurrentVersion + "') AND r.BUSINESS_CRITERION_ID = 60016 ) AS r JOIN " +
        "(SELECT DISTINCT transaction_detail.NEXT_OBJECT_ID, transaction_detail.PREVIOUS_OBJECT_ID FROM DSS_LINK_INFO AS transaction_detail WHERE transaction_detail.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '" + strCurrentVersion + "')  AND transaction_detail.LINK_TYPE_ID BETWEEN 11002 AND 11005 " +
        ") AS transaction_detail ON r.OBJECT_ID = transaction_detail.NEXT_OBJECT_ID GROUP BY transaction_detail.PREVIOUS_OBJECT_ID ) t ON t.PREVIOUS_OBJECT_ID = o.OBJECT_ID ORDER BY 3 DESC) ";
        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    /// <summary>
    /// This is the 60013 block of Check11Query1 alone, run against the named previous snapshot.
    /// Without a UNION, the ORDER BY 3 DESC here does sort the result by RANKING, highest first.
    /// </summary>
    public DataTable Check11Query2(string strCentralSchema, string strConnectionString, string strPreviousVersion)
    {
        strCentralSchema = QuoteIdentifier(strCentralSchema);
        strPreviousVersion = EscapeSqlLiteral(strPreviousVersion);
        string strQuery1 = " set search_path = " + strCentralSchema + "; " +
        "SELECT o.OBJECT_FULL_NAME , o.OBJECT_ID AS TRANSACTION_ID, t.RANKING  FROM  (SELECT o.OBJECT_ID, o.OBJECT_FULL_NAME FROM DSS_OBJECTS o WHERE o.OBJECT_TYPE_ID = 30002 ) AS o JOIN " +
        "(SELECT DISTINCT l.PREVIOUS_OBJECT_ID FROM DSS_LINK_INFO l  WHERE l.LINK_TYPE_ID = 11004  AND l.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '" + strPreviousVersion + "') ) AS l ON l.PREVIOUS_OBJECT_ID = o.OBJECT_ID JOIN " +
        "( SELECT transaction_detail.PREVIOUS_OBJECT_ID, SUM(r.VIOLATION_INDEX) AS RANKING  FROM (SELECT DISTINCT r.OBJECT_ID, r.VIOLATION_INDEX FROM DSS_SNAPSHOT_RANKING r " +
        "WHERE r.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '" + strPreviousVersion + "') AND r.BUSINESS_CRITERION_ID = 60013 ) AS r JOIN " +
        "(SELECT DISTINCT transaction_detail.NEXT_OBJECT_ID, transaction_detail.PREVIOUS_OBJECT_ID FROM DSS_LINK_INFO AS transaction_detail WHERE transaction_detail.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '" + strPreviousVersion + "')  AND transaction_detail.LINK_TYPE_ID BETWEEN 11002 AND 11005 " +
        ") AS transaction_detail ON r.OBJECT_ID = transaction_detail.NEXT_OBJECT_ID GROUP BY transaction_detail.PREVIOUS_OBJECT_ID ) t  ON t.PREVIOUS_OBJECT_ID = o.OBJECT_ID ORDER BY 3 DESC";
        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    public DataTable Check10Query1(string strLocalSchema, string strConnectionString, string strCurrVersion)
    {
        strLocalSchema = QuoteIdentifier(strLocalSchema);
        strCurrVersion = EscapeSqlLiteral(strCurrVersion);
        // The extension is the text from the last dot to the end, dot included. For "src/a.cbl",
        // with length 9, the dot is at position 4 of the reversed text, so the substring starts at
        // 9 - 4 + 1 = 6 and gives ".cbl". A name with no dot gives position 0, a start past the
        // end and an empty extension. NULLIF turns empty v2_lines into null before the ::int cast,
        // and SUM skips nulls.
        string strQuery1 = "set search_path = " + strLocalSchema + ";"
        + "select (select substring(file_name, char_length(file_name) - position('.' in (reverse(file_name))) + 1)) as extn, count((select substring(file_name, char_length(file_name) - position('.' in (reverse(file_name))) + 1))),SUM(NULLIF(v2_lines, '')::int) from app_compare where app_version = '" + strCurrVersion + "'  " +
            "group by extn";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    /// <summary>
    /// Same query as Check10Query1 for the previous version name. Both return extn, count and sum
    /// columns, so their rows can be matched by extension.
    /// </summary>
    public DataTable Check10Query2(string strLocalSchema, string strConnectionString, string strPrevVersion)
    {
        strLocalSchema = QuoteIdentifier(strLocalSchema);
        strPrevVersion = EscapeSqlLiteral(strPrevVersion);
        string strQuery1 = "set search_path = " + strLocalSchema + ";"
        + "select (select substring(file_name, char_length(file_name) - position('.' in (reverse(file_name))) + 1)) as extn, count((select substring(file_name, char_length(file_name) - position('.' in (reverse(file_name))) + 1))),SUM(NULLIF(v2_lines, '')::int) from app_compare where app_version = '" + strPrevVersion + "'  " +
            "group by extn";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    public DataTable Check1Query1(string strCentralSchema, string strLocalSchema, string strConnectionString)
    {
        strCentralSchema = QuoteIdentifier(strCentralSchema);
        strLocalSchema = QuoteIdentifier(strLocalSchema);
        // Lists dynamic links from the local Acc table with Prop other than 0 and AccKnd 0.
        // isValid is false only for Prop 1. Reviewed compares the project's KB_INFORMATIONS value
        // with the link's idacc, and a missing value makes the comparison null, so the CASE falls
        // to 'New'. Path and Info1 take the first matching row without an ORDER BY, so with
        // several candidates any one may come back. DSS_OBJECT_TYPES resolves through the central
        // search_path.
        string strQuery1 = "set search_path = " + strCentralSchema + ";" +
            "select distinct case when c.Prop = 1 then false else true end as isValid,  kp.FullName as Project, link_type_str as \"Link Type\", n1.FullName as \"Caller\" " +
            ",dot1.object_type_name as \"Caller Type\",  n2.FullName as \"Callee\", dot2.object_type_name as \"Callee Type\"," +
            "case when (select info_num_value  from " + strLocalSchema + ".KB_INFORMATIONS ki where  ki.info_kind = 1 and info_index1 = c.IdPro fetch first row only ) >  c.idacc then  'Reviewed' else 'New' end as \"Reviewed\"" +
            ",c.idacc ,  " +
            "( SELECT DISTINCT t2.path FROM " + strLocalSchema + ".ObjFilRef t1 " +
            ",  " + strLocalSchema + ".RefPath t2 " +
            "WHERE   t1.IdObj= c.idclr and t1.IdFilRef = t2.IdFilRef fetch first row only " +
            " ) as \"Path\",  " +
            "(select ab.Info1 from  " + strLocalSchema + ".ObjPos ab where ab.IdObj = c.IdClr fetch first row only) as \"Info1\"" +
            " from " + strLocalSchema + ".ObjFulNam n1 " +
            ", " + strLocalSchema + ".ObjFulNam n2, " + strLocalSchema + ".Keys k1, " +
            " " + strLocalSchema + ".Keys k2, " + strLocalSchema + ".Acc c left outer join " + strLocalSchema + ".DYNLINK_TREATED dt  " +
            "on (c.IdAcc = dt.IDACC ) ," + strLocalSchema + ".ObjFulNam kp, " + strLocalSchema + ".CTT_LINK_DECODE_TYPE cldt , DSS_OBJECT_TYPES dot1, " +
            "DSS_OBJECT_TYPES dot2 where " +
            "  c.IdClr = k1.IdKey and c.IdCle = k2.IdKey and c.IdClr = n1.IdObj and c.IdCle = n2.IdObj and c.AccKnd = 0 and " +
            " kp.IdObj  = c.IdPro and c.AccTypHi = LINK_TYPE_HI and c.AccTypLo = LINK_TYPE_LO and " +
            " dot1.object_type_id = k1.ObjTyp and dot2.object_type_id = k2.ObjTyp and c.Prop <> 0 order by project ";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    public DataTable Check1Query2(string strLocalSchema, string strConnectionString)
    {
        strLocalSchema = QuoteIdentifier(strLocalSchema);
        // Counts rows in one pass. total_dlms counts rows whose prop is not 0, and a null prop
        // also falls to the else branch and counts. new_unrviewed_dlms counts prop 1 only, the
        // rows Check1Query1 marks isValid false. Example: props 0, 1, 1, 2 give 3 and 2. An empty
        // acc table gives nulls.
        string strQuery1 = "set search_path = " + strLocalSchema + ";"
        + "select sum(case when prop = 0 then 0 else 1 end) total_dlms, sum(case when prop = 1 then 1 else 0 end) new_unrviewed_dlms from acc; ";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }


    public DataTable Check2Query1CDT(string strLocalSchema, string strConnectionString)
    {
        strLocalSchema = QuoteIdentifier(strLocalSchema);
        // Uses the same last-dot extraction as Check10Query1, applied to object_fullname. A dotted
        // qualified name such as "com.x.Foo" therefore yields ".Foo", and a name without a dot
        // groups under the empty string. Rows are sorted by extension.
        string strQuery1 = "set search_path = " + strLocalSchema + ";"
        + "select (select substring(object_fullname, char_length(object_fullname) - position('.' in (reverse(object_fullname))) + 1)) as extn, count"
        + "((select substring(object_fullname, char_length(object_fullname) - position('.' in (reverse(object_fullname))) + 1))) from cdt_objects " +
        "  group by extn order by extn";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;

    }


    public DataTable Check2Query2AppCompare(string strLocalSchema, string strConnectionString, string strCurrVersion)
    {
        strLocalSchema = QuoteIdentifier(strLocalSchema);
        strCurrVersion = EscapeSqlLiteral(strCurrVersion);
        // Same grouping as Check10Query1 for one version, without the line-count sum.
        string strQuery1 = "set search_path = " + strLocalSchema + ";"
        + "select (select substring(file_name, char_length(file_name) - position('.' in (reverse(file_name))) + 1)) as extn, count((select substring(file_name, char_length(file_name) - position('.' in (reverse(file_name))) + 1))) from app_compare where app_version = '" + strCurrVersion + "'  " +
        "group by extn";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    /// <summary>
    /// The version comes before the connection string here, unlike the Check4 methods. Callers must
    /// pass the arguments in this order, because both are strings and the compiler cannot catch a
    /// swap.
    /// </summary>
    public DataTable Check2Query3AppCompareLOC(string strLocalSchema, string strCurrVersion, string strConnectionString)
    {
        strLocalSchema = QuoteIdentifier(strLocalSchema);
        strCurrVersion = EscapeSqlLiteral(strCurrVersion);
        // The same query and totalv2 column as Check4Query1Current. Example: v2_lines '120', ''
        // and '30' sum to 150. No matching rows give a single row with a null total.
        string strQuery1 = "set search_path = " + strLocalSchema + "; "
            + "select SUM(NULLIF(v2_lines, '')::int) as totalv2 from app_compare where app_version = '" + strCurrVersion + "';";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    public DataTable Check3Query1Current(string strMngtSchema, string strLocalSchema, string strConnectionString)
    {
        strMngtSchema = QuoteIdentifier(strMngtSchema);
        strLocalSchema = QuoteIdentifier(strLocalSchema);
        // The management schema is the search_path, so CMS_PORTF_Module and CMS_PORTF_Application
        // resolve there, while every local table is prefixed. Only objects with PROPERTIES 0 and
        // an ObjInf value of type 1, subtype 0 count. Modules are keys with objtyp 20000 whose
        // name equals a management module name. Each row gives object count and infval sum per
        // object type, module key and application name.
        string strQuery1 = "set search_path = " + strMngtSchema + ";"
               + "Select count(OA.OBJECT_ID), OTS.ObjTypStr, K.KeyNam, sum(oi.infval), k.idkey, T2.Object_Name From " + strLocalSchema + ".SETROOT SR, " + strLocalSchema + ".ObjInf oi, " + strLocalSchema + ".CTT_OBJECT_APPLICATIONS OA, " + strLocalSchema + ".Keys K, " + strLocalSchema + ".ObjFulNam OFN, " +
              strLocalSchema + ".ObjTypStr OTS, CMS_PORTF_Module T1, CMS_PORTF_Application T2 " +
              " where oi.InfTyp = 1 And oi.InfSubTyp = 0 And oi.IdObj = OA.OBJECT_ID" +
              " And OFN.IdObj = oi.IdObj and OA.PROPERTIES=0 and OA.APPLICATION_ID = SR.IDROOT and SR.IDSET=K.IdKey and OA.OBJECT_TYPE=OTS.ObjTyp and K.KeyNam in(select keynam from " + strLocalSchema + ".Keys where objtyp=20000)" +
              " and T1.Application_ID = T2.Object_ID " +
              " and  K.KeyNam = T1.Object_Name group by OTS.ObjTypStr, K.KeyNam,k.idkey,T2.Object_Name ";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    public DataTable Check3Query2Previous(string strLocalSchema, string strConnectionString)
    {
        strLocalSchema = QuoteIdentifier(strLocalSchema);
        // Tables resolve only through the given schema's search_path. The rows are grouped by type
        // id and description, and the type name comes from DSS_OBJECT_TYPES with limit 1, so it is
        // null when that type id is not there.
        string strQuery1 = "set search_path = " + strLocalSchema + ";"
        + "select a.object_type_id,a.object_description, count(a.object_type_id),(select OBJECT_TYPE_NAME from DSS_OBJECT_TYPES where object_type_id = a.object_type_id limit 1) from dss_objects " +
                            " a group by a.object_type_id,a.object_description ";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    public DataTable Check4Query1Current(string strLocalSchema, string strConnectionString, string strCurrVersion)
    {
        strLocalSchema = QuoteIdentifier(strLocalSchema);
        strCurrVersion = EscapeSqlLiteral(strCurrVersion);
        // Sums v2_lines of the named version, with empty strings skipped by NULLIF. The result is
        // one row with column totalv2.
        string strQuery1 = "set search_path = " + strLocalSchema + "; "
            + "select SUM(NULLIF(v2_lines, '')::int) as totalv2 from app_compare where app_version = '" + strCurrVersion + "';";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    public DataTable Check4Query2Previous(string strLocalSchema, string strConnectionString, string strPrevVersion)
    {
        strLocalSchema = QuoteIdentifier(strLocalSchema);
        strPrevVersion = EscapeSqlLiteral(strPrevVersion);
        // Same sum as Check4Query1Current, also over v2_lines, with only the column alias totalv1
        // and the version name differing.
        string strQuery1 = "set search_path = " + strLocalSchema + "; "
            + "select SUM(NULLIF(v2_lines, '')::int) as totalv1 from app_compare where app_version = '" + strPrevVersion + "';";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    /// <summary>
    /// Check to see if more than 30% of the artifacts are covered by Transactions
    /// </summary>
    public DataTable Check1SmellArtifactCoverage(string strLocalSchema, string strConnectionString)
    {
        strLocalSchema = QuoteIdentifier(strLocalSchema);
        // total counts distinct cdt objects of the thirteen listed types whose application link
        // has properties other than 1. covered limits those to objects reached from transaction
        // detail children: the children, objects they call at one or two hops, parents of these,
        // and objects sharing a parent with them. The counts are integers, so the division
        // truncates: 45 of 150 gives 30 and RED, 31 gives AMBER, and 50 is still AMBER. A zero
        // total divides by 1, giving 0 and RED. The flag column is named "case".
        string strQuery1 = "set search_path = " + strLocalSchema + ";" +
                @"select total_count, covered_count, cast((covered_count * 100 / case when total_count = 0 then 1 else total_count end) as numeric) as percent_coverage,
               CASE when cast((covered_count * 100 / case when total_count = 0 then 1 else total_count end) as integer) <= 30 THEN 'RED'
               when(cast((covered_count * 100 / case when total_count = 0 then 1 else total_count end) as integer) <= 50
               and cast((covered_count * 100 / case when total_count = 0 then 1 else total_count end) as integer) > 30) THEN 'AMBER'
              when cast((covered_count * 100 / case when total_count = 0 then 1 else total_count end) as integer) > 50 THEN 'GREEN' end as case
      from 
               (
                 select count(distinct cdt.object_id) as total_count from cdt_objects cdt, ctt_object_applications ctt where cdt.object_id = ctt.object_id and ctt.properties <> 1 and 
                 cdt.object_type_str in  ('Progress Program', 'Cobol Program', 'C++ Class', 'VB.NET Class', 'ColdFusion Fuse Action', 'VB MDI Form', 'SHELL Program', 'ColdFusion Template', 'C/C++ File', 'C# Class', 'Java Class', 'VB Module', 'Session')) total,
      (
         select count(distinct cdt.object_id) as covered_count  from cdt_objects cdt, ctt_object_applications ctt where cdt.object_id = ctt.object_id and ctt.properties <> 1 and ctt.object_id in
         (select  object_id from cdt_objects where object_id in (

      select distinct child_id from dss_transactiondetails)
         union
         select parent_id from ctt_object_parents where object_id in (
         select distinct child_id from dss_transactiondetails)
       union
         select called_id from ctv_links where caller_id in 
          (select distinct child_id from dss_transactiondetails) 
          union 
          select called_id from ctv_links where caller_id in(
         select distinct called_id from ctv_links where caller_id in 
          (select distinct child_id from dss_transactiondetails))
         union
         select parent_id from ctt_object_parents where object_id in (
         select distinct called_id from ctv_links where caller_id in (select distinct child_id from dss_transactiondetails))
       union
       select parent_id from ctt_object_parents where object_id in (
       select distinct called_id from ctv_links where caller_id in(
        select distinct called_id from ctv_links where caller_id in 
        (select distinct child_id from dss_transactiondetails)))
       union
       select object_id from ctt_object_parents where parent_id in (
       select distinct parent_id from ctt_object_parents where object_id in (
       select distinct child_id from dss_transactiondetails))
       union
       select object_id from ctt_object_parents where parent_id in (
       select distinct parent_id from ctt_object_parents where object_id in (
       select distinct called_id from ctv_links where caller_id in (select distinct child_id from dss_transactiondetails)))
       union
       select object_id from ctt_object_parents where parent_id in (
       select distinct parent_id from ctt_object_parents where object_id in (
       select distinct called_id from ctv_links where caller_id in(
       select distinct called_id from ctv_links where caller_id in 
        (select distinct child_id from dss_transactiondetails)))))
       and cdt.object_type_str in  ('Progress Program','Cobol Program','C++ Class','VB.NET Class','ColdFusion Fuse Action','VB MDI Form','SHELL Program','ColdFusion Template','C/C++ File','C# Class','Java Class','VB Module','Session'))covered ";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    /// <summary>
    /// Check to see how many of the transactions are empty (no function point)
    /// </summary>
    public DataTable Check2SmellEmptyTxn(string strLocalSchema, string strConnectionString)
    {
        // Example: 12 empty out of 100 counted gives 12.000 and AMBER, and 31 out of 100 gives
        // RED. Only transactions with cal_mergeroot_id 0 and cal_flags outside the listed set
        // count, joined to cdt_objects on form_id. count(cob.object_name) skips null names, and an
        // empty set gives 0 with 'No transactions'.
        strLocalSchema = QuoteIdentifier(strLocalSchema);
        // Transactions are counted as in GetEmptyTxnRatio_2, an empty one having tf_ex = 0. The
        // bands are: up to 10% empty is GREEN, above 10 up to 30 is AMBER, above 30 is RED.
        string strQuery1 = "set search_path = " + strLocalSchema + ";" +
                @"select coalesce(round(empty_count * 100.0 / nullif(total_count, 0), 3), 0) as percentage_empty,
               CASE when total_count = 0 THEN 'No transactions'
               when empty_count * 100.0 / total_count > 30 THEN 'RED'
               when empty_count * 100.0 / total_count > 10 THEN 'AMBER'
               else 'GREEN' end as flag
      from (select count(cob.object_name) filter (where dtr.tf_ex = 0) as empty_count, count(cob.object_name) as total_count
            from dss_transaction dtr, cdt_objects cob
            where dtr.form_id = cob.object_id and dtr.cal_mergeroot_id = 0
            and dtr.cal_flags not in (  8, 10, 126, 128,136, 138, 256, 258 )) txn";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    /// <summary>
    /// Get all EFP modules' / Module's EFP sum and compute rescan variation using those informations
    /// </summary>
    /// <param name="strCentralSchema">delivery_central_147300_OCT18W03_2</param>
    /// <param name="strConnectionString">Connection String to database</param>
    /// <param name="strCurrVersion">Current EFP inforamtion</param>
    /// <param name="strPrevVersion">Last Successful EFP Information</param>
    public DataTable Check13EFPVariation(string strCentralSchema, string strConnectionString, string strCurrVersion, string strPrevVersion)
    {
        strCentralSchema = QuoteIdentifier(strCentralSchema);
        strCurrVersion = EscapeSqlLiteral(strCurrVersion);
        strPrevVersion = EscapeSqlLiteral(strPrevVersion);
        // Each total sums six measure ids for context 3 in one named snapshot. DELTA is (current -
        // previous) / previous, a ratio rather than a percent, so 1100 against 1000 gives 100 /
        // 1000. A previous total of 0 makes PostgreSQL raise a division-by-zero error. A name
        // matching no snapshot gives null totals and a null DELTA.
        string strQuery1 = "set search_path = " + strCentralSchema + ";" +
                    @"  select (select sum(meas_value) from csv_quantity_val where measure_id in (10302,10312,10322,10301,10311,10321) and context_id = 3 
  	and snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name = '" + strCurrVersion + @"') ) as ""CURRENT_EFP_TOTAL"",(select sum(meas_value)   
  	from csv_quantity_val where  measure_id in (10302,10312,10322,10301,10311,10321) and context_id = 3 and snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name = '" + strPrevVersion + @"')  ) as ""PREVIOUS_EFP_TOTAL"",((
	(
	select sum(meas_value) 
	from csv_quantity_val 
	where 
		measure_id in (10302,10312,10322,10301,10311,10321)          
	and context_id = 3  and snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name = '" + strCurrVersion + @"') )- (
	select sum(meas_value)   
		from csv_quantity_val 
	where 
	measure_id in (10302,10312,10322,10301,10311,10321)   and context_id = 3 and snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name = '" + strPrevVersion + @"') ))/(
	select sum(meas_value) 
	from csv_quantity_val 
	where 
	measure_id in (10302,10312,10322,10301,10311,10321)      and context_id = 3   
			and snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name = '" + strPrevVersion + ""
            + "'))) as \"DELTA\"";


        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    // AETP is read from this measure of csv_quantity_val; this is the one place that names it.
    private const int intAETPMeasureId = 10470;

    /// <summary>
    /// AEFP (totalled as in Check13EFPVariation) and AETP of the newest snapshot, in one row. No
    /// row comes back when either has no value.
    /// </summary>
    public DataTable Check171AEPRatio(string strCentralSchema, string strConnectionString)
    {
        strCentralSchema = QuoteIdentifier(strCentralSchema);
        // s always yields one row holding max(snapshot_id), or null when dss_snapshots is empty.
        // Both sums are then null and the outer filter leaves no row. The AEFP sum uses the six
        // measure ids of Check13EFPVariation.
        string strQuery1 = "set search_path = " + strCentralSchema + ";" +
            @"  select * from (select (select sum(meas_value) from csv_quantity_val where measure_id in (10302,10312,10322,10301,10311,10321) and context_id = 3
        and snapshot_id = s.snapshot_id) as current_aefp, (select sum(meas_value) from csv_quantity_val where measure_id = @aetp and context_id = 3
        and snapshot_id = s.snapshot_id) as current_aetp from (select max(snapshot_id) as snapshot_id from dss_snapshots) s) aep
      where current_aefp is not null and current_aetp is not null";

        // The measure id goes in as an integer parameter bound to @aetp, so the constant declared
        // above is the only place the SQL gets it.
        DataTable dt = RunSelect(strQuery1, strConnectionString, new NpgsqlParameter("aetp", intAETPMeasureId));
        return dt;
    }

    /// <summary>
    /// One row per metric that has results in only one of the two named snapshots: ADDED when only
    /// the current one has them, LOST when only the previous one has.
    /// </summary>
    public DataTable Check161MetricsCount(string strCentralSchema, string strConnectionString, string strPreviousVersion, string strCurrentVersion)
    {
        strCentralSchema = QuoteIdentifier(strCentralSchema);
        // Example: metrics {1, 2, 3} in the current snapshot and {2, 3, 4} in the previous one
        // give 1 ADDED and 4 LOST. If a snapshot name matches nothing, that side is empty, and
        // every metric of the other side is reported.
        string strQuery1 = "set search_path = " + strCentralSchema + ";" +
            @"  with cur as (select distinct metric_id from dss_metric_results where snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name = @curr)),
      prev as (select distinct metric_id from dss_metric_results where snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name = @prev))
      select coalesce(cur.metric_id, prev.metric_id) as metric_id, case when prev.metric_id is null then 'ADDED' else 'LOST' end as status
      from cur full outer join prev on cur.metric_id = prev.metric_id
      where cur.metric_id is null or prev.metric_id is null order by 1";

        // The signature takes the previous version before the current one, and the parameters
        // rebind them to @prev and @curr by name, so argument order matters at the call site.
        DataTable dt = RunSelect(strQuery1, strConnectionString, new NpgsqlParameter("curr", strCurrentVersion), new NpgsqlParameter("prev", strPreviousVersion));
        return dt;
    }

    /// <summary>
    /// For the newest snapshot: one row per transaction with an EFP status and per object of it,
    /// ordered by transaction_full_name, with the object's change and its shared counter sc.
    /// </summary>
    public DataTable Check151EFPVldtn(string strLocalSchema, string strCentralSchema, string strConnectionString)
    {
        strLocalSchema = QuoteIdentifier(strLocalSchema);
        // Metric ids 10302, 10312 and 10322 map to ADDED, MODIFIED and DELETED. Only objects of
        // type 30002 count as transactions. A transaction with several of these results in the
        // newest snapshot appears once per result and object. Cost statuses are joined on the
        // result's snapshot, the newest. sc is correlated on the linked object: two transaction
        // detail rows mapping to it give 2.
        strCentralSchema = QuoteIdentifier(strCentralSchema);
        // The status labels follow GetEFPTransactionsNewest and GetChangedArtifacts; an object with
        // no cost status is Unchanged. Links are taken from the newest snapshot and the one before
        // it, so that objects deleted in the newest one still show under their transaction. sc is
        // counted as in GetSharedObjects.
        string strQuery1 = "set search_path = " + strCentralSchema + ";" +
            @"  select t.object_full_name as transaction_full_name,
        case r.metric_id when 10302 then 'ADDED' when 10312 then 'MODIFIED' when 10322 then 'DELETED' end as transaction_status,
        case cs.change_type when 1 then 'Added' when 2 then 'Deleted' when 3 then 'Modified' else 'Unchanged' end as object_status,
        (select count(objc.object_id) from " + strLocalSchema + ".dss_transaction dt, " + strLocalSchema + ".CDT_OBJECTS objt, " + strLocalSchema + @".dss_transactiondetails dtd,
          " + strLocalSchema + ".cdt_objects objc, " + strCentralSchema + @".dss_translation_table cid
          where dt.form_id = objt.object_id and dtd.object_id = dt.object_id and dtd.child_id = objc.object_id
          and objc.object_id = cid.site_object_id and l.next_object_id = cid.object_id) as sc
      from dss_metric_results r
      join dss_objects t on t.object_id = r.object_id and t.object_type_id = 30002
      join (select distinct previous_object_id, next_object_id from dss_link_info where link_type_id between 11002 and 11005
        and snapshot_id in (select snapshot_id from dss_snapshots order by snapshot_id desc limit 2)) l on l.previous_object_id = t.object_id
      left join adgv_cost_statuses cs on cs.object_id = l.next_object_id and cs.snapshot_id = r.snapshot_id
      where r.metric_id in (10302, 10312, 10322) and r.snapshot_id = (select max(snapshot_id) from dss_snapshots)
      order by 1";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    public DataTable Check131_DistinctExcludedObjects(string strCentralSchema, string strConnectionString)
    {
        strCentralSchema = QuoteIdentifier(strCentralSchema);
        // Distinct object ids from dss_object_exceptions over all snapshots, one per row.
        string strQuery1 = "set search_path = " + strCentralSchema + ";" +
            @"  select distinct object_id from  dss_object_exceptions ";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    public DataTable Check132_DistinctExcludedObjects(string strCentralSchema, string strConnectionString, string strCurrVersion)
    {
        strCentralSchema = QuoteIdentifier(strCentralSchema);
        strCurrVersion = EscapeSqlLiteral(strCurrVersion);
        // Lists exceptions whose objects have info in the named snapshot. Because the snapshot
        // must be later than first_snapshot_id, an exception first recorded in that same snapshot
        // does not appear. The result is sorted by metric id, then full name. The select * adds
        // every column of all four tables after the two named ones.
        string strQuery1 = "set search_path = " + strCentralSchema + ";" +
            @"  select t1.metric_id,  t2.object_full_name,*	     
      from dss_object_exceptions t1, dss_objects t2, dss_object_info t3, dss_snapshots t4    
     where t1.object_id = t2.object_id    
     and t2.object_id = t3.object_id    
     and t3.snapshot_id > t1.first_snapshot_id    
     and t3.snapshot_id = t4.snapshot_id    
     and t3.snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name = '" + strCurrVersion + @"')      
      order by 1, 2;   ";

        DataTable dt = RunSelect(strQuery1, strConnectionString);
        return dt;
    }

    /// <summary>
    /// Makes a schema name safe to splice into SQL as a quoted identifier. Example: My"Schema
    /// becomes "my""schema". Embedded double quotes are doubled so the name cannot close the
    /// quoting. It is lowercased because quoted identifiers are case-sensitive in PostgreSQL, while
    /// names created unquoted are stored in lower case. Null is returned as null.
    /// </summary>
    private static string QuoteIdentifier(string value)
    {
        return value == null ? null : "\"" + value.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
    }
}
