/*
 * Builds PostgreSQL query text for a series of numbered checks, runs each one through RunSelect
 * with the caller's connection string, and returns the resulting DataTable. Every method has the
 * same shape: a "set search_path" statement for the schema passed in comes first, so the
 * unqualified table names that follow resolve in that schema. Version names are passed through
 * EscapeLiteral and placed inside quoted literals. Most queries turn a snapshot name into its
 * snapshot_id with a subquery on dss_snapshots. The methods keep no shared state, so they can be
 * called in any order; current/previous pairs return separate tables that the caller compares.
 */
using System;
using System.Linq;

using log4net;
using Npgsql;
using System.Data;

public partial class GeneralFunctions
{

    #region CHECK 4: App compare

    /// <summary>
    /// Sums the v2_lines column over app_compare rows of one version, counting only files whose
    /// extension is in strValidExtns and not in strIgnoredExtns. Both lists are inserted as raw
    /// SQL, so each must already be a full parenthesised list such as ('.cs','.sql'). The result is
    /// one row with one column, totalv2.
    /// </summary>
    public DataTable Check4Query1Current2(string strLocalSchema,string strConnectionString, string strCurrVersion, string strValidExtns, string strIgnoredExtns)
    {
        // The extension is found by reversing file_name and locating the first dot, which is the
        // last dot in the original name. For "src/Main.cs" the reversed text is "sc.niaM/crs",
        // POSITION returns 3, RIGHT keeps 2 characters ("cs") and CONCAT gives ".cs". A name with
        // no dot gets POSITION 0, and RIGHT with -1 drops only the first character, so "Makefile"
        // becomes ".akefile". NULLIF turns empty strings into NULL so SUM skips them; a
        // non-numeric value makes the ::int cast raise an error. If no rows match, SUM returns
        // NULL, so the single row holds DBNull.
        string qry = "set search_path = " + strLocalSchema +"; "
        + "select SUM(NULLIF(v2_lines, '')::int) as totalv2 from app_compare "
        + "where app_version = '" + EscapeLiteral(strCurrVersion) + "' and (SELECT CONCAT ('.', RIGHT(file_name, POSITION('.' in REVERSE(file_name)) -1 ))) in " + strValidExtns + " "
        + "and (SELECT CONCAT ('.', RIGHT(file_name, POSITION('.' in REVERSE(file_name)) -1 ))) not in " + strIgnoredExtns;
        
        DataTable dt = RunSelect(qry, strConnectionString);

        return dt;
    }

    /// <summary>
    /// Uses the same filter and the same v2_lines sum as the current-version query, but for the
    /// previous version, and names the output column totalv1. Callers read the two single-row
    /// tables by these two aliases.
    /// </summary>
    public DataTable Check4Query2Previous2(string strLocalSchema, string strConnectionString, string strPrevVersion, string strValidExtns, string strIgnoredExtns)
    {
        string qry = "set search_path = " + strLocalSchema + "; "
        + "select SUM(NULLIF(v2_lines, '')::int) as totalv1 from app_compare "
        + "where app_version = '" + EscapeLiteral(strPrevVersion) + "' and (SELECT CONCAT ('.', RIGHT(file_name, POSITION('.' in REVERSE(file_name)) -1 ))) in " + strValidExtns + " "
        + "and (SELECT CONCAT ('.', RIGHT(file_name, POSITION('.' in REVERSE(file_name)) -1 ))) not in " + strIgnoredExtns;

        DataTable dt = RunSelect(qry, strConnectionString);

        return dt;
    }

    #endregion
    #region CHECK 5: Database objects

    /// <summary>
    /// Returns every column of the matching rows in dss_objects, dss_object_info and
    /// dss_object_types. The rows are limited to objects recorded in the named snapshot whose type
    /// name, compared in upper case, ends in DATABASE or equals ORACLE SCHEMA.
    /// </summary>
    public DataTable Check5Query1Current(string strCentralSchema, string strConnectionString, string strCurrentVersion)
    {
        // The snapshot subquery is compared with "=". If two snapshots share the name, PostgreSQL
        // raises an error because the subquery returns more than one row. If no snapshot has the
        // name, the comparison is NULL and the table is empty. The embedded tab only separates SQL
        // tokens. The same rules hold for every "= (select snapshot_id ...)" below.
        string qry = "set search_path = " + strCentralSchema + "; "
        + "select * from dss_objects t1, dss_object_info t2, dss_object_types t3 where t1.object_id = t2.object_id and t1.object_type_id = t3.object_type_id and t2.snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strCurrentVersion) + "')\t"
        + "and (upper(t3.object_type_name) like '%DATABASE' or upper(t3.object_type_name) = 'ORACLE SCHEMA');";
        
        DataTable dt = RunSelect(qry, strConnectionString);
		
        return dt;
    }
    
    /// <summary>
    /// Identical to the current-version database object query apart from the snapshot name it
    /// filters on, so the two tables share the same columns and can be compared row by row.
    /// </summary>
    public DataTable Check5Query2Previous(string strCentralSchema, string strConnectionString, string strPreviousVersion)
    {
		string qry = "set search_path = " + strCentralSchema + "; "
        + "select * from dss_objects t1, dss_object_info t2, dss_object_types t3 where t1.object_id = t2.object_id and t1.object_type_id = t3.object_type_id and t2.snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strPreviousVersion) + "')\t"
        + "and (upper(t3.object_type_name) like '%DATABASE' or upper(t3.object_type_name) = 'ORACLE SCHEMA');";
        
        DataTable dt = RunSelect(qry, strConnectionString);

        return dt;
    }
    #endregion
    #region CHECK 6: Distinct versions

    /// <summary>
    /// Lists every snapshot_id in dss_snapshots, with no version filter. The row count therefore
    /// equals the number of distinct snapshot ids.
    /// </summary>
    public DataTable Check6Query1DistinctVersions(string strCentralSchema, string strConnectionString)
    {
        string qry = "set search_path = " + strCentralSchema + "; "
        + "select distinct snapshot_id from dss_snapshots";
        
        DataTable dt = RunSelect(qry, strConnectionString);

        return dt;
    }
    #endregion
    #region CHECK 8: FP Report - Added/removed/common
    /// <summary>
    /// Finds objects that have a cost status with CHANGE_TYPE 1 in the current snapshot and that
    /// are reached by a type 3 link from a module of that snapshot. The comma-separated FROM list
    /// acts as inner joins, so an object is returned only when every link in the chain exists.
    /// DISTINCT folds objects reached from several modules into one row.
    /// </summary>
    public DataTable Check8FPReportAdded(string strCentralSchema, string strConnectionString, string strCurrVersion)
    {
        // The snapshot subquery appears twice: once for the module links with "=", and once for
        // the cost statuses with "in". Both name the same version.
        string qry = "set search_path = " + strCentralSchema + "; "
        + "SELECT DISTINCT o.object_id, object_name, object_full_name, ot.object_type_name " +
        "  FROM " +
        "  ADGV_COST_STATUSES cs," +
        "  DSS_LINKS l," +
        "  DSS_MODULE_LINKS m," +
        "  DSS_OBJECTS o," +
        "  DSS_OBJECT_TYPES ot " +
        "  WHERE m.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strCurrVersion) + "') " +
        "   AND cs.object_id = o.object_id  " +
        "  AND o.object_type_id = ot.object_type_id " +
        "  AND l.PREVIOUS_OBJECT_ID = m.MODULE_ID AND l.LINK_TYPE_ID = 3 " +
        "   AND cs.OBJECT_ID = l.NEXT_OBJECT_ID  " +
        "  AND cs.SNAPSHOT_ID in (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strCurrVersion) + "') " + 
        "  AND cs.CHANGE_TYPE = 1";

        DataTable dt = RunSelect(qry, strConnectionString);

        return dt;
    }

    /// <summary>
    /// Follows the same join chain as the added-object query but keeps CHANGE_TYPE 2. Module links
    /// may belong to either the current or the previous snapshot, while the cost status must still
    /// be in the current snapshot. strPrevVersion only widens which module links can match.
    /// </summary>
    public DataTable Check8FPReportDeleted(string strCentralSchema, string strConnectionString, string strCurrVersion, string strPrevVersion)
    {
        string qry = "set search_path = " + strCentralSchema + "; "
        + "SELECT DISTINCT o.object_id, object_name, object_full_name, ot.object_type_name" +
        "  FROM" +
        "  ADGV_COST_STATUSES cs," +
        "  DSS_LINKS l," +
        "  DSS_MODULE_LINKS m," +
        "  DSS_OBJECTS o," +
        "  DSS_OBJECT_TYPES ot " +
        "  WHERE m.SNAPSHOT_ID in (select snapshot_id from dss_snapshots where snapshot_name in ('" + EscapeLiteral(strCurrVersion) + "','" + EscapeLiteral(strPrevVersion) + "') )" +
        " AND cs.object_id = o.object_id " +
        " AND o.object_type_id = ot.object_type_id   " +
        " AND l.PREVIOUS_OBJECT_ID = m.MODULE_ID AND l.LINK_TYPE_ID = 3   " +
        " AND cs.OBJECT_ID = l.NEXT_OBJECT_ID   " +
        "AND cs.SNAPSHOT_ID in (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strCurrVersion) + "') " +
        "  AND cs.CHANGE_TYPE = 2";
        
        DataTable dt = RunSelect(qry, strConnectionString);

        return dt;
    }

    /// <summary>
    /// Returns objects whose full name appears both among CHANGE_TYPE 1 rows (module links in the
    /// current snapshot) and among CHANGE_TYPE 2 rows (module links in the current or previous
    /// snapshot). Both sets use cost statuses from the current snapshot only. The outer select has
    /// no snapshot filter, so it returns every DSS_OBJECTS row whose full name is in that
    /// intersection. For example, if "A.B" appears in both sets and two objects carry that full
    /// name, both rows come back. Results are sorted by full name.
    /// </summary>
    public DataTable Check8FPReportCommon(string strCentralSchema, string strConnectionString, string strCurrVersion, string strPrevVersion)
    {
        string qry = "set search_path = " + strCentralSchema + "; "
                + "SELECT DISTINCT o.object_id, object_name, object_full_name, ot.object_type_name" +
                "  FROM " +
                "  DSS_OBJECTS o, DSS_OBJECT_TYPES ot" +
                " WHERE o.object_type_id = ot.object_type_id" +
                "     AND   " +
                "    object_full_name in ( SELECT DISTINCT object_full_name" +
                "  FROM" +
                "  ADGV_COST_STATUSES cs, DSS_LINKS l, DSS_MODULE_LINKS m, DSS_OBJECTS o, DSS_OBJECT_TYPES ot " +
                "  WHERE m.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strCurrVersion) + "') " +
                "  AND cs.object_id = o.object_id " +
                "  AND o.object_type_id = ot.object_type_id " +
                "  AND l.PREVIOUS_OBJECT_ID = m.MODULE_ID AND l.LINK_TYPE_ID = 3" +
                "  AND cs.OBJECT_ID = l.NEXT_OBJECT_ID" +
                "  AND cs.SNAPSHOT_ID in (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strCurrVersion) + "') " + 
                "   AND cs.CHANGE_TYPE =  1 " +
                " INTERSECT " +
                " SELECT DISTINCT object_full_name" +
                "  FROM" +
                "  ADGV_COST_STATUSES cs, DSS_LINKS l, DSS_MODULE_LINKS m, DSS_OBJECTS o, DSS_OBJECT_TYPES ot " +
                "  WHERE m.SNAPSHOT_ID in (select snapshot_id from dss_snapshots where snapshot_name in ('" + EscapeLiteral(strCurrVersion) + "','" + EscapeLiteral(strPrevVersion) + "') ) " +
                "  AND cs.object_id = o.object_id " +
                "  AND o.object_type_id = ot.object_type_id  " +
                " AND l.PREVIOUS_OBJECT_ID = m.MODULE_ID AND l.LINK_TYPE_ID = 3" +
                "  AND cs.OBJECT_ID = l.NEXT_OBJECT_ID" +
                "  AND cs.SNAPSHOT_ID in (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strCurrVersion) + "') " + 
                "  AND cs.CHANGE_TYPE =  2 ) ORDER BY Object_full_name";

        DataTable dt = RunSelect(qry, strConnectionString);

        return dt;
    }

    /// <summary>
    /// For one metric id and one snapshot, returns the metric results together with the object
    /// linked from each result by link type 11000 or 11002. A row is kept only if that object is
    /// linked by a type 3 link from a module of the same snapshot, and that module's object is in
    /// turn linked by a type 1 link. intMetricId is written into the SQL as a plain number. The
    /// snapshot subquery is repeated five times, and all five must resolve to the same single id.
    /// Results are sorted by object name, descending.
    /// </summary>
    public DataTable Check8FPReportCorrect(string strCentralSchema, string strConnectionString, string strVersion, int intMetricId)
    {
        // Two output columns are both aliased MtId: one is DMR.object_id and the other is
        // DMR.metric_id. MtId2 carries the object reached through the type 1 link.
        string qry = "set search_path = " + strCentralSchema + "; "
            + "SELECT DISTINCT DMR.object_id MtId, DOB.object_id ObjId,   DOB.object_name ObjName,    DOB.object_full_name ObjFullName,    DOB.object_description ObjDescription,    DMR.METRIC_NUM_VALUE MtValue,  " +
            " DMR.METRIC_CHAR_VALUE MtValueDetail, DMR.metric_id MtId , DLO_MA.NEXT_OBJECT_ID MtId2 " +
            " FROM DSS_METRIC_RESULTS DMR, DSS_LINK_INFO DLO, DSS_LINK_INFO DLO_MA, DSS_MODULE_LINKS DML, " +
            "  DSS_OBJECTS DOB, DSS_LINK_INFO DLI WHERE DOB.object_id=DLI.next_object_id AND DLI.link_type_id " +
            " IN (11000, 11002) AND DLI.snapshot_id= (select snapshot_id from dss_snapshots where snapshot_name   = '" + EscapeLiteral(strVersion) + "')  AND  DLI.previous_object_id=DMR.object_id AND DMR.metric_id = " 
             + intMetricId + "  AND DMR.snapshot_id= (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strVersion) + "')  AND" +
            "  DLI.next_object_id=DLO.next_object_id AND DLO.link_type_id=3 AND DLO.previous_object_id=DML.module_id AND DLO.snapshot_id= " +
            " (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strVersion) + "') " + 
            "  AND DML.snapshot_id= (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strVersion) + "')  AND DML.object_id=DLO_MA.next_object_id AND DLO_MA.link_type_id=1 AND" +
            "  DLO_MA.snapshot_id= (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strVersion) + "') ORDER BY DOB.object_name DESC  ";

        DataTable dt = RunSelect(qry, strConnectionString);

        return dt;
    }
    #endregion
    #region CHECK 7: Quality rule results of the current snapshot
    /// <summary>
    /// Builds per-metric pass and fail counts for the current snapshot from three slices of
    /// DSS_METRIC_RESULTS. DMR_DETAIL holds index 1 values on modules whose parent object is any
    /// application id in dss_snapshots. DMR_MARK holds index 0 values on those application objects.
    /// DMR_TOTAL holds all index 2 values in the snapshot. These slices are joined to the quality
    /// tree and to the metric type tree, where the technical criterion must be the metric's parent.
    /// </summary>
    public DataTable Check7Query1Current(string strCentralSchema, string strConnectionString, string strCurrVersion)
        {
            // DMR_DETAIL and DMR_TOTAL are matched on both metric and object, so each module's
            // detail value pairs with its own total. DMR_MARK is matched on metric only. CheckKO
            // is the sum of the detail values, Total is the sum of the totals, and CheckOK is
            // their difference. For example, two modules with details 3 and 5 and totals 40 and 60
            // give CheckKO 8, Total 100 and CheckOK 92. The mark is rounded to two decimals before
            // grouping, so distinct rounded marks form separate groups. B_CRITERION_NAME is
            // grouped but not returned, so a metric under several business criteria can produce
            // several groups; DISTINCT folds the ones whose output values are equal. ORDER BY uses
            // column positions: Critical descending, then Weight descending, then TechCritName.
            string qry = "set search_path = " + strCentralSchema + "; "
                + "WITH DMR_DETAIL AS ( " +
                    "SELECT * FROM DSS_METRIC_RESULTS DMR_DETAIL " +
                    "WHERE  DMR_DETAIL.OBJECT_ID IN " +
                    "(   " +
                        "SELECT DISTINCT DSS_ML.MODULE_ID " +
                        "FROM DSS_MODULE_LINKS DSS_ML " +
                        "WHERE DSS_ML.OBJECT_ID IN ( " +
                        "select application_Id FROM dss_snapshots " + 
                        ")  " +
                    ") " +
                "AND DMR_DETAIL.SNAPSHOT_ID IN " +
                 "(select snapshot_id " +
                "  from dss_snapshots " +
                 " where snapshot_name = '" + EscapeLiteral(strCurrVersion) + "') AND DMR_DETAIL.METRIC_VALUE_INDEX = 1 ), " +
                 "DMR_MARK AS ( SELECT * FROM DSS_METRIC_RESULTS DMR_MARK WHERE DMR_MARK.METRIC_VALUE_INDEX = 0  " +
                 " AND DMR_MARK.OBJECT_ID IN (select application_Id " +
                "		FROM dss_snapshots) AND " +
                "   DMR_MARK.SNAPSHOT_ID IN " +
                " (select snapshot_id " +
                " from dss_snapshots " +
                " where snapshot_name = '" + EscapeLiteral(strCurrVersion) + "')), " +
                " DMR_TOTAL as ( SELECT * FROM DSS_METRIC_RESULTS DMR_TOTAL " +
                " WHERE DMR_TOTAL.SNAPSHOT_ID   IN(select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strCurrVersion) + "') AND DMR_TOTAL.METRIC_VALUE_INDEX = 2 ) " +
                " SELECT DISTINCT QR.METRIC_ID MtId, QR.Critical Critical, QR.M_WEIGHT Weight, QR.T_CRITERION_NAME TechCritName, " +
                " QR.METRIC_NAME MtName, QR.Mark Mark, SUM(QR.Detail) CheckKO, (SUM(QR.Total) - SUM(QR.Detail)) CheckOK, SUM(QR.Total) Total" +
                " FROM ( " +
                "  SELECT CQT.METRIC_NAME, CQT.METRIC_ID, CQT.M_WEIGHT, " +
                " CQT.T_CRITERION_NAME, CQT.B_CRITERION_NAME, DMR_DETAIL.METRIC_NUM_VALUE Detail, ROUND(DMR_MARK.METRIC_NUM_VALUE, 2) Mark ,DMTT.METRIC_CRITICAL Critical, DMR_TOTAL.METRIC_NUM_VALUE Total " +
                " FROM CSV_QUALITY_TREE CQT " +
                " inner join DMR_DETAIL ON CQT.METRIC_ID = DMR_DETAIL.METRIC_ID  " +
                 " inner join DMR_MARK ON CQT.METRIC_ID = DMR_MARK.METRIC_ID " +
                " inner joiN DMR_TOTAL ON CQT.METRIC_ID = DMR_TOTAL.METRIC_ID AND DMR_DETAIL.OBJECT_ID = DMR_TOTAL.OBJECT_ID " +
                " inner join DSS_METRIC_TYPE_TREES DMTT ON CQT.METRIC_ID = DMTT.METRIC_ID AND " +
                " CQT.T_CRITERION_ID = DMTT.METRIC_PARENT_ID ) AS QR " +
                " GROUP BY METRIC_ID, METRIC_NAME, Mark, Critical, T_CRITERION_NAME, M_WEIGHT, B_CRITERION_NAME " +
                " ORDER BY 2 DESC,3 DESC, 4 ";

            DataTable dt = RunSelect(qry, strConnectionString);

            return dt;
        }
    #endregion
    #region CHECK 7 (report part): Compare current metrics of the snapshot to historic metrics 
    /// <summary>
    /// Returns the metric id, metric name and value index 1 result for metrics in METRIC_GROUP 0 in
    /// the named snapshot. Only results on objects of type -102 are included. Results are sorted by
    /// metric id and then by name.
    /// </summary>
    public DataTable Check7ReportInformationNew(string strCentralSchema, string strConnectionString, string strVersion)
    {
        string qry = "set search_path = " + strCentralSchema + "; "
          + "SELECT T.METRIC_ID, T.METRIC_NAME, R.METRIC_NUM_VALUE " +
            "FROM DSS_METRIC_TYPES T, DSS_METRIC_RESULTS R,  " +
            "DSS_OBJECTS O " +
            "WHERE T.METRIC_GROUP = 0 " +
            "AND T.METRIC_ID = R.METRIC_ID " +
            "AND R.SNAPSHOT_ID= (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strVersion) + "') " +
            "AND R.METRIC_VALUE_INDEX = 1 " +
            "AND R.OBJECT_ID = O.OBJECT_ID " +
            "AND O.OBJECT_TYPE_ID = -102 " +
            "ORDER BY T.METRIC_ID, T.METRIC_NAME";

        DataTable dt = RunSelect(qry, strConnectionString);

        return dt;
    }
    /// <summary>
    /// Returns one row per entry of CSV_PORTF_TREE in the named snapshot, with one column per
    /// criterion grade and per measure. Each grade or measure comes from its own left outer join,
    /// keyed by module, snapshot and a fixed id. When a value is missing, that column is NULL and
    /// the row is still kept.
    /// </summary>
    public DataTable Check7ReportInformation(string strCentralSchema, string strConnectionString, string strVersion)
    {
		// The double-quoted aliases keep their mixed case, so readers of the DataTable must use
		// the exact names shown, such as "Delivery_Unit" or "Total_CC". Order By 1,2,3,4,5 sorts
		// by delivery unit, application, module, snapshot name and snapshot date.
		string qry = "set search_path = " + strCentralSchema + "; "
          + "Select Distinct PT.SYST_NAME \"Delivery_Unit\", PT.APP_NAME \"Application_Name\", PT.MODULE_NAME \"Module_Name\", PT.SNAPSHOT_NAME \"Snapshot_Name\", PT.SNAPSHOT_DATE \"Snapshot_Date\", BC01.CRITERION_GRADE \"TQI\", BC02.CRITERION_GRADE \"Transferability\", BC03.CRITERION_GRADE \"Changeability\",  BC04.CRITERION_GRADE \"Robustness\",  BC05.CRITERION_GRADE \"Performance\",  BC06.CRITERION_GRADE \"Security\",  BC07.CRITERION_GRADE \"PPr\", BC08.CRITERION_GRADE \"Arc\", BC09.CRITERION_GRADE \"Doc\", BC10.CRITERION_GRADE \"SEI\", QV01.MEAS_VALUE \"NLOC\", QV02.MEAS_VALUE \"BFP\", QV03.MEAS_VALUE \"Total_CC\" From  CSV_PORTF_TREE PT Left Outer Join CSV_QUANTITY_VAL QV01 On QV01.CONTEXT_ID = PT.MODULE_ID And QV01.SNAPSHOT_ID = PT.SNAPSHOT_ID And QV01.MEASURE_ID = 10151   Left Outer Join CSV_QUANTITY_VAL QV02 On QV02.CONTEXT_ID = PT.MODULE_ID And QV02.SNAPSHOT_ID = PT.SNAPSHOT_ID And QV02.MEASURE_ID = 10201   Left Outer Join CSV_QUANTITY_VAL QV03 On QV03.CONTEXT_ID = PT.MODULE_ID And QV03.SNAPSHOT_ID = PT.SNAPSHOT_ID And QV03.MEASURE_ID = 10201   Left Outer Join CSV_BCRIT_VALUES BC01 On BC01.CONTEXT_ID = PT.MODULE_ID And BC01.SNAPSHOT_ID = PT.SNAPSHOT_ID And BC01.CRITERION_ID = 60017   Left Outer Join CSV_BCRIT_VALUES BC02 On BC02.CONTEXT_ID = PT.MODULE_ID And BC02.SNAPSHOT_ID = PT.SNAPSHOT_ID And BC02.CRITERION_ID = 60011   Left Outer Join CSV_BCRIT_VALUES BC03 On BC03.CONTEXT_ID = PT.MODULE_ID And BC03.SNAPSHOT_ID = PT.SNAPSHOT_ID And BC03.CRITERION_ID = 60012   Left Outer Join CSV_BCRIT_VALUES BC04 On BC04.CONTEXT_ID = PT.MODULE_ID And BC04.SNAPSHOT_ID = PT.SNAPSHOT_ID And BC04.CRITERION_ID = 60013   Left Outer Join CSV_BCRIT_VALUES BC05 On BC05.CONTEXT_ID = PT.MODULE_ID And BC05.SNAPSHOT_ID = PT.SNAPSHOT_ID And BC05.CRITERION_ID = 60014   Left Outer Join CSV_BCRIT_VALUES BC06 On BC06.CONTEXT_ID = PT.MODULE_ID And BC06.SNAPSHOT_ID = PT.SNAPSHOT_ID And BC06.CRITERION_ID = 60016   Left Outer Join CSV_BCRIT_VALUES BC07 On BC07.CONTEXT_ID = PT.MODULE_ID And BC07.SNAPSHOT_ID = PT.SNAPSHOT_ID And BC07.CRITERION_ID = 66031   Left Outer Join CSV_BCRIT_VALUES BC08 On BC08.CONTEXT_ID = PT.MODULE_ID And BC08.SNAPSHOT_ID = PT.SNAPSHOT_ID And BC08.CRITERION_ID = 66032   Left Outer Join CSV_BCRIT_VALUES BC09 On BC09.CONTEXT_ID = PT.MODULE_ID And BC09.SNAPSHOT_ID = PT.SNAPSHOT_ID And BC09.CRITERION_ID = 66033   Left Outer Join CSV_BCRIT_VALUES BC10 On BC10.CONTEXT_ID = PT.MODULE_ID And BC10.SNAPSHOT_ID = PT.SNAPSHOT_ID And BC10.CRITERION_ID = 60015   Where PT.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strVersion) + "') Order By 1,2,3,4,5;";

        DataTable dt = RunSelect(qry, strConnectionString);

        return dt;
    }
    /// <summary>
    /// Runs the same three-slice quality rule aggregation as the current-snapshot query, but for
    /// the previous version. The two DataTables therefore share the column names MtId, Critical,
    /// Weight, TechCritName, MtName, Mark, CheckKO, CheckOK and Total and can be matched metric by
    /// metric.
    /// </summary>
    public DataTable Check7Query2Previous(string strCentralSchema, string strConnectionString, string strPrevVersion)
    {
        string qry = "set search_path = " + strCentralSchema + "; "
            + "WITH DMR_DETAIL AS ( " +
                "SELECT * FROM DSS_METRIC_RESULTS DMR_DETAIL " +
                "WHERE  DMR_DETAIL.OBJECT_ID IN " +
                "(   " +
                    "SELECT DISTINCT DSS_ML.MODULE_ID " +
                    "FROM DSS_MODULE_LINKS DSS_ML " +
                    "WHERE DSS_ML.OBJECT_ID IN ( " +
                    "select application_Id FROM dss_snapshots " +
                    ")  " +
                ") " +
            "AND DMR_DETAIL.SNAPSHOT_ID IN " +
             "(select snapshot_id " +
            "  from dss_snapshots " +
             " where snapshot_name = '"+ EscapeLiteral(strPrevVersion) +"') AND DMR_DETAIL.METRIC_VALUE_INDEX = 1 ), " +
             "DMR_MARK AS ( SELECT * FROM DSS_METRIC_RESULTS DMR_MARK WHERE DMR_MARK.METRIC_VALUE_INDEX = 0  " + 
             " AND DMR_MARK.OBJECT_ID IN (select application_Id " +
            "		FROM dss_snapshots) AND " +
            "   DMR_MARK.SNAPSHOT_ID IN " +
            " (select snapshot_id " +
            " from dss_snapshots " +
            " where snapshot_name = '"+ EscapeLiteral(strPrevVersion) +"')), " +
            " DMR_TOTAL as ( SELECT * FROM DSS_METRIC_RESULTS DMR_TOTAL " +
            " WHERE DMR_TOTAL.SNAPSHOT_ID   IN(select snapshot_id from dss_snapshots where snapshot_name = '"+ EscapeLiteral(strPrevVersion) +"') AND DMR_TOTAL.METRIC_VALUE_INDEX = 2 ) " +
            " SELECT DISTINCT QR.METRIC_ID MtId, QR.Critical Critical, QR.M_WEIGHT Weight, QR.T_CRITERION_NAME TechCritName, " +
            " QR.METRIC_NAME MtName, QR.Mark Mark, SUM(QR.Detail) CheckKO, (SUM(QR.Total) - SUM(QR.Detail)) CheckOK, SUM(QR.Total) Total" +
            " FROM ( " +
            "  SELECT CQT.METRIC_NAME, CQT.METRIC_ID, CQT.M_WEIGHT, " +
            " CQT.T_CRITERION_NAME, CQT.B_CRITERION_NAME, DMR_DETAIL.METRIC_NUM_VALUE Detail, ROUND(DMR_MARK.METRIC_NUM_VALUE, 2) Mark ,DMTT.METRIC_CRITICAL Critical, DMR_TOTAL.METRIC_NUM_VALUE Total " +
            " FROM CSV_QUALITY_TREE CQT " +
            " inner join DMR_DETAIL ON CQT.METRIC_ID = DMR_DETAIL.METRIC_ID  " +
             " inner join DMR_MARK ON CQT.METRIC_ID = DMR_MARK.METRIC_ID " +
            " inner joiN DMR_TOTAL ON CQT.METRIC_ID = DMR_TOTAL.METRIC_ID AND DMR_DETAIL.OBJECT_ID = DMR_TOTAL.OBJECT_ID " +
            " inner join DSS_METRIC_TYPE_TREES DMTT ON CQT.METRIC_ID = DMTT.METRIC_ID AND " +
            " CQT.T_CRITERION_ID = DMTT.METRIC_PARENT_ID ) AS QR " +
            " GROUP BY METRIC_ID, METRIC_NAME, Mark, Critical, T_CRITERION_NAME, M_WEIGHT, B_CRITERION_NAME " +
            " ORDER BY 2 DESC,3 DESC, 4 ";

        DataTable dt = RunSelect(qry, strConnectionString);

        return dt;
    }
    #endregion
    #region CHECK 8.1: Compare FPA backlog Metrics
    /// <summary>
    /// Reads the previous snapshot only; strCurrVersion is accepted but not used in the SQL.
    /// Metrics are those whose parent in DSS_METRIC_HISTO_TREE is 10320 within the same snapshot,
    /// found through a correlated subquery on DMR.SNAPSHOT_ID. Objects must be of type 30001 or
    /// 30002. Although LNK and ENTOBJ are left outer joins, the WHERE test on LNK.LINK_TYPE_ID
    /// drops rows with no link, so only objects with a 11000 or 11002 link appear. ModuleId is an
    /// empty string, whereas the added-functions query fills the same alias from DML.OBJECT_ID.
    /// Results are sorted by OBJECT_NAME, descending.
    /// </summary>
    public DataTable Check81Query1DroppedFunctions(string strCentralSchema, string strConnectionString, string strPrevVersion, string strCurrVersion)
    {
        string qry = "set search_path = " + strCentralSchema + "; "
        + "SELECT DISTINCT DMR.object_id MtId, DOB.OBJECT_NAME,  LNK.NEXT_OBJECT_ID ObjId,   ENTOBJ.OBJECT_FULL_NAME ObjFullname,      DMR.METRIC_NUM_VALUE MtValue,      DMR.METRIC_CHAR_VALUE MtValueDetail,      '' ModuleId                 FROM DSS_METRIC_RESULTS DMR,       DSS_OBJECTS DOB      LEFT OUTER JOIN DSS_LINKS LNK ON (DOB.OBJECT_ID = LNK.PREVIOUS_OBJECT_ID)     LEFT OUTER JOIN DSS_OBJECTS ENTOBJ ON (LNK.NEXT_OBJECT_ID = ENTOBJ.OBJECT_ID)          WHERE   DMR.SNAPSHOT_ID =  (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strPrevVersion) + "')     AND DMR.METRIC_ID IN            (SELECT   DMHT.METRIC_ID             FROM     DSS_METRIC_HISTO_TREE DMHT             WHERE DMHT.METRIC_PARENT_ID = 10320 AND                    DMHT.SNAPSHOT_ID = DMR.SNAPSHOT_ID)      AND DMR.OBJECT_ID IN                (SELECT   DOB.OBJECT_ID                 FROM     DSS_OBJECTS DOB                 WHERE    DOB.OBJECT_TYPE_ID IN (30001, 30002))      AND DOB.OBJECT_ID = DMR.OBJECT_ID    AND LNK.LINK_TYPE_ID IN (11000, 11002)         ORDER BY 2 DESC";

        DataTable dt = RunSelect(qry, strConnectionString);

        return dt;
    }
    /// <summary>
    /// Reads the current snapshot only; strPrevVersion is accepted but not used. For results of
    /// metric 10321 or 10322 on objects of type 30001 or 30002, it returns the object reached by a
    /// 11000 or 11002 link, that object's type name, and the metric value as fp_value. FP_type
    /// labels the source object from its type id. There is no DISTINCT, so an object with several
    /// qualifying links yields one row per link.
    /// </summary>
    public DataTable Check81Query1DroppedFunctionsNew(string strCentralSchema, string strConnectionString, string strPrevVersion, string strCurrVersion)
    {
        string qry = "set search_path = " + strCentralSchema + "; "
        + "select t4.object_name,t4.object_full_name,t5.object_type_name, t1.metric_num_value fp_value, case "+
             " when t2.object_type_id = 30002 then 'Transaction Function' "+
             " when t2.object_type_id = 30001 then 'Data Function' " + 
             " end FP_type" + 
               "   from dss_metric_results t1, dss_objects t2, DSS_LINKS t3, dss_objects t4, dss_object_types t5" +
               "  where snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strCurrVersion) + "')" +
                " and t1.object_id = t2.object_id and t2.object_type_id in ( 30001 ,30002)" +
                " and metric_id in (10321, 10322)" +
                 "  and t2.object_id = t3.PREVIOUS_OBJECT_ID and t3.NEXT_OBJECT_ID = t4.object_id and t3.LINK_TYPE_ID in (11000, 11002)" +
               "  and t4.object_type_id = t5.object_type_id ;";

        DataTable dt = RunSelect(qry, strConnectionString);

        return dt;
    }
    /// <summary>
    /// Has the same shape and the same output columns as the dropped-functions variant above, but
    /// selects metric ids 10301 and 10302. Both tables can therefore be read with the same column
    /// handling.
    /// </summary>
    public DataTable Check81Query2AddedFunctionsNew(string strCentralSchema, string strConnectionString, string strPrevVersion, string strCurrVersion)
    {
        string qry = "set search_path = " + strCentralSchema + "; "
        + "select t4.object_name,t4.object_full_name,t5.object_type_name, t1.metric_num_value fp_value, " +
             " case " +
             " when t2.object_type_id = 30002 then 'Transaction Function' " +
             " when t2.object_type_id = 30001 then 'Data Function' " +
             " end FP_type" +
             "   from dss_metric_results t1, dss_objects t2, DSS_LINKS t3, dss_objects t4, dss_object_types t5" +
             "  where snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strCurrVersion) + "')" +
              " and t1.object_id = t2.object_id and t2.object_type_id in ( 30001 ,30002) " +
              " and metric_id in (10301, 10302) " +
               "  and t2.object_id = t3.PREVIOUS_OBJECT_ID and t3.NEXT_OBJECT_ID = t4.object_id and t3.LINK_TYPE_ID in (11000, 11002)" +
             "  and t4.object_type_id = t5.object_type_id ;";

        DataTable dt = RunSelect(qry, strConnectionString);
		
        return dt;
    }
    /// <summary>
    /// Reads the current snapshot only; strPrevVersion is accepted but not used. Metric results are
    /// kept when their metric is a child of 10300 in DSS_METRIC_HISTO_TREE for that snapshot and
    /// the object has DSS_OBJECT_INFO in it. Each result is then followed through a 11000 or 11002
    /// link to DOB, a type 3 link to a module, and a type 1 link to the module's object, which
    /// becomes ModuleId. All of these are inner joins, so a result missing any step in the chain is
    /// dropped. Results are sorted by OBJECT_NAME, descending.
    /// </summary>
    public DataTable Check81Query2AddedFunctions(string strCentralSchema, string strConnectionString, string strPrevVersion, string strCurrVersion)
    {
        string qry = "set search_path = " + strCentralSchema + "; "
        + "SELECT   DISTINCT DMR.object_id MtId, DOB.OBJECT_NAME,  DOB.OBJECT_ID ObjId,   DOB.OBJECT_FULL_NAME ObjFullname,    DMR.METRIC_NUM_VALUE MtValue,     DMR.METRIC_CHAR_VALUE MtValueDetail,     DML.OBJECT_ID ModuleId               FROM DSS_METRIC_HISTO_TREE DMHT               JOIN DSS_METRIC_RESULTS DMR      ON (DMHT.SNAPSHOT_ID =  (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strCurrVersion) + "')  AND         DMHT.METRIC_PARENT_ID = 10300 AND         DMR.SNAPSHOT_ID = DMHT.SNAPSHOT_ID AND         DMR.METRIC_ID = DMHT.METRIC_ID)             JOIN DSS_OBJECT_INFO obj     ON (obj.SNAPSHOT_ID = DMHT.SNAPSHOT_ID AND        DMR.OBJECT_ID = obj.OBJECT_ID)              JOIN DSS_LINKS DLI     ON (DLI.PREVIOUS_OBJECT_ID = DMR.OBJECT_ID AND         DLI.LINK_TYPE_ID IN (11000, 11002))               JOIN DSS_OBJECTS DOB      ON (DOB.OBJECT_ID = DLI.NEXT_OBJECT_ID)              JOIN DSS_LINK_INFO DLO     ON (DLO.LINK_TYPE_ID = 3 AND         DLO.NEXT_OBJECT_ID = obj.OBJECT_ID AND         DLO.SNAPSHOT_ID = obj.SNAPSHOT_ID)             JOIN DSS_MODULE_LINKS DML     ON (DML.SNAPSHOT_ID = obj.SNAPSHOT_ID AND         DML.MODULE_ID = DLO.PREVIOUS_OBJECT_ID)               JOIN DSS_LINK_INFO DLO_MA     ON (DLO_MA.LINK_TYPE_ID = 1 AND          DLO_MA.SNAPSHOT_ID = obj.SNAPSHOT_ID AND           DML.OBJECT_ID = DLO_MA.NEXT_OBJECT_ID)              ORDER BY 2 DESC";

        DataTable dt = RunSelect(qry, strConnectionString);
		
        return dt;
    }
    #endregion
    #region CHECK 8.3: Compare FPA Metrics by module
    /// <summary>
    /// Uses the same metric-to-object-to-module chain as the per-metric report query, fixed to
    /// metric ids 10203 and 10204 and to the previous snapshot. Each result row carries both ObjId
    /// and ObjName of the linked object, so rows for the same object under the two metric ids can
    /// be paired. Results are sorted by ObjName, ascending.
    /// </summary>
    public DataTable Check83Query1PreviousAFP(string strCentralSchema, string strConnectionString, string strPrevVersion)
        {
            string qry = "set search_path = " + strCentralSchema + "; "
                            + "SELECT DISTINCT DMR.object_id MtId, DOB.object_id ObjId,   DOB.object_name ObjName,    DOB.object_full_name ObjFullName,    DOB.object_description ObjDescription,    DMR.METRIC_NUM_VALUE MtValue,    DMR.METRIC_CHAR_VALUE MtValueDetail       FROM DSS_METRIC_RESULTS DMR,     DSS_LINK_INFO DLO,      DSS_LINK_INFO DLO_MA,       DSS_MODULE_LINKS DML,       DSS_OBJECTS DOB,      DSS_LINKS DLI       WHERE      DMR.metric_id in (10203,10204) AND      DMR.snapshot_id=(select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strPrevVersion) + "') AND     DMR.object_id=DLO.next_object_id AND     DOB.object_id=DLI.next_object_id AND      DLI.link_type_id IN (11000, 11002) AND     DLI.previous_object_id=DMR.object_id AND     DLO.link_type_id=3 AND     DLO.previous_object_id=DML.module_id AND      DLO.snapshot_id=DMR.snapshot_id AND     DML.snapshot_id=DMR.snapshot_id AND      DML.object_id=DLO_MA.next_object_id AND     DLO_MA.link_type_id=1 AND     DLO_MA.snapshot_id=DMR.snapshot_id    ORDER BY ObjName ASC";

            DataTable dt = RunSelect(qry, strConnectionString);

            return dt;
        }
    #endregion
    #region CHECK 8.4 and 8.8
    /// <summary>
    /// Generic form of the module-chain query. BCID is written into the SQL as a number inside "in
    /// (...)", so it selects a single metric id, and strVersion picks the snapshot. A metric result
    /// appears only if its object has a 11000 or 11002 link to DOB, a type 3 link from a module of
    /// the same snapshot, and a type 1 link from that module's object. Results are sorted by
    /// ObjName, ascending.
    /// </summary>
    public DataTable Check8Report(string strCentralSchema, string strConnectionString, string strVersion, int BCID)
    {
        string qry = "set search_path = " + strCentralSchema + "; "
                        + "SELECT DISTINCT DMR.object_id MtId, DOB.object_id ObjId,   DOB.object_name ObjName,    DOB.object_full_name ObjFullName,    DOB.object_description ObjDescription,    DMR.METRIC_NUM_VALUE MtValue,    DMR.METRIC_CHAR_VALUE MtValueDetail       FROM DSS_METRIC_RESULTS DMR,     DSS_LINK_INFO DLO,      DSS_LINK_INFO DLO_MA,       DSS_MODULE_LINKS DML,       DSS_OBJECTS DOB,      DSS_LINKS DLI       WHERE      DMR.metric_id in (" + BCID + ") AND      DMR.snapshot_id=(select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strVersion) + "') AND     DMR.object_id=DLO.next_object_id AND     DOB.object_id=DLI.next_object_id AND      DLI.link_type_id IN (11000, 11002) AND     DLI.previous_object_id=DMR.object_id AND     DLO.link_type_id=3 AND     DLO.previous_object_id=DML.module_id AND      DLO.snapshot_id=DMR.snapshot_id AND     DML.snapshot_id=DMR.snapshot_id AND      DML.object_id=DLO_MA.next_object_id AND     DLO_MA.link_type_id=1 AND     DLO_MA.snapshot_id=DMR.snapshot_id    ORDER BY ObjName ASC";

        DataTable dt = RunSelect(qry, strConnectionString);

        return dt;
    }
    #endregion
}
