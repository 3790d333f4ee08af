/*
 * Builds PostgreSQL queries against analysis schemas and turns their results into traffic-light
 * verdicts for checks 1 to 4. Each query method starts its SQL with a search_path switch to the
 * schema it is given, picks snapshots by name through a subquery on dss_snapshots, and returns the
 * DataTable that RunSelect yields. RunCheck1 works on DLMValidation, RunCheck2 and RunCheck4 on
 * CheckTechLOCUnified, and RunCheck3 compares Check3AnaVSDashQuery1Analyzed_New1 with
 * Check3AnaVSDashQuery1ModuleContent. Each RunCheck method tests its connection string and schema
 * names for emptiness before querying, catches exceptions, and returns one semicolon-separated
 * string of the form "Success or Failed; Check N; colour; details;".
 */
using System;
using System.Data;
using System.Data.Common;
using Npgsql;
using System.IO;
using System.Linq;
using log4net;
using System.Reflection;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

public partial class GeneralFunctions
{
    /// <summary>
    /// Doubles every single quote so that a snapshot name can sit inside a quoted SQL literal, and
    /// turns null into the empty string. Example: v'1 becomes v''1.
    /// </summary>
    private static string EscapeSqlLiteral(string value)
    {
        return (value ?? "").Replace("'", "''");
    }

    //method to return Data table from Check 8.3 
    public DataTable Check83Query2CurrentAFP(string strCentralSchema, string strConnectionString, string strCurrVersion)
    {
    

        // Selects the metric 10203 and 10204 results of the named snapshot, each with the object
        // linked to it by link type 11000 or 11002. It keeps only results whose object is reached
        // by a link type 3 from a module, where that module's object is in turn reached by a link
        // type 1, all within the same snapshot. DISTINCT removes the duplicates these joins
        // create, and rows are sorted by object name. An unknown snapshot name makes the subquery
        // NULL, so the table comes back empty.
        string strQuery = "set search_path = " + strCentralSchema + "; SELECT DISTINCT DMR.object_id MtId, DOB.object_id ObjId,   DOB.object_name ObjName,    DOB.object_full_name ObjFullName,    DOB.object_description ObjDescription,    DMR.METRIC_NUM_VALUE MtValue,    DMR.METRIC_CHAR_VALUE MtValueDetail       FROM DSS_METRIC_RESULTS DMR,     DSS_LINK_INFO DLO,      DSS_LINK_INFO DLO_MA,       DSS_MODULE_LINKS DML,       DSS_OBJECTS DOB,      DSS_LINKS DLI       WHERE      DMR.metric_id in (10203,10204) AND      DMR.snapshot_id=(select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeSqlLiteral(strCurrVersion) + "') AND     DMR.object_id=DLO.next_object_id AND     DOB.object_id=DLI.next_object_id AND      DLI.link_type_id IN (11000, 11002) AND     DLI.previous_object_id=DMR.object_id AND     DLO.link_type_id=3 AND     DLO.previous_object_id=DML.module_id AND      DLO.snapshot_id=DMR.snapshot_id AND     DML.snapshot_id=DMR.snapshot_id AND      DML.object_id=DLO_MA.next_object_id AND     DLO_MA.link_type_id=1 AND     DLO_MA.snapshot_id=DMR.snapshot_id    ORDER BY ObjName ASC";

        // The search_path change comes ahead of the SELECT in the same text, so the unqualified
        // table names resolve in strCentralSchema.
        DataTable dt1 = RunSelect(strQuery, strConnectionString);

        return dt1;
    }

   

    //method to return Data table from Check 8.2 Query1 
    public DataTable Check82Query1DataFunctions(string strCentralSchema, string strConnectionString, string strCurrVersion)
    {
        // Uses the same joins and ordering as Check83Query2CurrentAFP but is limited to metric
        // 10203, so for one snapshot its rows are a subset of that method's rows.
        string strQuery = "set search_path = " + strCentralSchema + "; SELECT DISTINCT DMR.object_id MtId, DOB.object_id ObjId,    DOB.object_name ObjName,     DOB.object_full_name ObjFullName,    DOB.object_description ObjDescription,   DMR.METRIC_NUM_VALUE MtValue,    DMR.METRIC_CHAR_VALUE MtValueDetail     FROM DSS_METRIC_RESULTS DMR,      DSS_LINK_INFO DLO,     DSS_LINK_INFO DLO_MA,     DSS_MODULE_LINKS DML,    DSS_OBJECTS DOB,     DSS_LINKS DLI     WHERE    DMR.metric_id in (10203) AND      DMR.snapshot_id=(select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeSqlLiteral(strCurrVersion) + "') AND    DMR.object_id=DLO.next_object_id AND     DOB.object_id=DLI.next_object_id AND      DLI.link_type_id IN (11000, 11002) AND     DLI.previous_object_id=DMR.object_id AND     DLO.link_type_id=3 AND     DLO.previous_object_id=DML.module_id AND      DLO.snapshot_id=DMR.snapshot_id AND     DML.snapshot_id=DMR.snapshot_id AND      DML.object_id=DLO_MA.next_object_id AND     DLO_MA.link_type_id=1 AND     DLO_MA.snapshot_id=DMR.snapshot_id    ORDER BY ObjName ASC";

        DataTable dt1 = RunSelect(strQuery, strConnectionString);

        return dt1;
    }

    //method to return Data table from Check 8.2 Query2 
    public DataTable Check82Query2DataFunctionsTables(string strCentralSchema, string strConnectionString, string strCurrVersion)
    {
        // Returns all columns of the metric 10203 results for the named snapshot, plus three
        // values cut out of metric_char_value by position arithmetic. DET starts five characters
        // after 'DET:' and is cut before a comma. RET takes up to three characters after 'RET:'
        // and cuts them before a comma. TYPE is the eight characters after the first '('. Example:
        // for "(EI) DET: 12, RET: 3, x", DET is "12", RET is "3" and TYPE is "EI) DET:". RET is
        // empty when no comma falls within those three characters.
        string strQuery = "set search_path = " + strCentralSchema + "; select *,left(substring(metric_char_value from position('DET:' in metric_char_value)+5 for (position(', ' in metric_char_value)-position('DET:' in metric_char_value))),position(',' in left(substring(metric_char_value from position('DET:' in metric_char_value)+5 for (position(', ' in metric_char_value)-position('DET:' in metric_char_value))),position(',' in metric_char_value)-2))-1) as \"DET\", substring(substring(metric_char_value from position('RET:' in metric_char_value)+5 for 3) from 0 for position (',' in substring(metric_char_value from position('RET:' in metric_char_value)+5 for 3))) as \"RET\", substring(metric_char_value from position ('(' in metric_char_value)+1 for 8) as \"TYPE\" from dss_metric_results where metric_id = 10203 and snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeSqlLiteral(strCurrVersion) + "')";

        DataTable dt1 = RunSelect(strQuery, strConnectionString);

        return dt1;
    }

    //method to return Data table from Check 2.5.4 - Query1 
    public DataTable Check84Query1AEFPCurrent(string strCentralSchema, string strConnectionString, string strCurrVersion)
    {
        // Lists the metric results of the named snapshot whose metric sits under parent 10300 in
        // DSS_METRIC_HISTO_TREE. Each result is paired with the object linked to it by link type
        // 11000 or 11002 and with the module object reached through link types 3 and 1. ORDER BY 2
        // DESC sorts on the second output column, ObjId, from highest to lowest.
        string strQuery = "set search_path = " + strCentralSchema + "; SELECT   DISTINCT DMR.object_id MtId,  DOB.OBJECT_ID ObjId,   DOB.OBJECT_FULL_NAME ObjFullname,    DMR.METRIC_NUM_VALUE MtValue,     DMR.METRIC_CHAR_VALUE MtValueDetail,     DML.OBJECT_ID ModuleId               FROM DSS_METRIC_HISTO_TREE DMHT               JOIN DSS_METRIC_RESULTS DMR      ON (DMHT.SNAPSHOT_ID =  (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeSqlLiteral(strCurrVersion) + "')  AND         DMHT.METRIC_PARENT_ID = 10300 AND         DMR.SNAPSHOT_ID = DMHT.SNAPSHOT_ID AND         DMR.METRIC_ID = DMHT.METRIC_ID)             JOIN DSS_OBJECT_INFO obj     ON (obj.SNAPSHOT_ID = DMHT.SNAPSHOT_ID AND        DMR.OBJECT_ID = obj.OBJECT_ID)              JOIN DSS_LINKS DLI     ON (DLI.PREVIOUS_OBJECT_ID = DMR.OBJECT_ID AND         DLI.LINK_TYPE_ID IN (11000, 11002))               JOIN DSS_OBJECTS DOB      ON (DOB.OBJECT_ID = DLI.NEXT_OBJECT_ID)              JOIN DSS_LINK_INFO DLO     ON (DLO.LINK_TYPE_ID = 3 AND         DLO.NEXT_OBJECT_ID = obj.OBJECT_ID AND         DLO.SNAPSHOT_ID = obj.SNAPSHOT_ID)             JOIN DSS_MODULE_LINKS DML     ON (DML.SNAPSHOT_ID = obj.SNAPSHOT_ID AND         DML.MODULE_ID = DLO.PREVIOUS_OBJECT_ID)               JOIN DSS_LINK_INFO DLO_MA     ON (DLO_MA.LINK_TYPE_ID = 1 AND          DLO_MA.SNAPSHOT_ID = obj.SNAPSHOT_ID AND           DML.OBJECT_ID = DLO_MA.NEXT_OBJECT_ID)              ORDER BY 2 DESC";

        DataTable dt1 = RunSelect(strQuery, strConnectionString);

        return dt1;
    }

    //method to return Data table from Check 2.5.4 - Query2 
    public DataTable Check84Query2AEFPPrevious(string strCentralSchema, string strConnectionString, string strPrevVersion)
    {
        // The text is identical to Check84Query1AEFPCurrent apart from the snapshot name, so both
        // tables share columns and order, and a change to one query has to be mirrored in the
        // other.
        string strQuery = "set search_path = " + strCentralSchema + "; SELECT   DISTINCT DMR.object_id MtId,  DOB.OBJECT_ID ObjId,   DOB.OBJECT_FULL_NAME ObjFullname,    DMR.METRIC_NUM_VALUE MtValue,     DMR.METRIC_CHAR_VALUE MtValueDetail,     DML.OBJECT_ID ModuleId               FROM DSS_METRIC_HISTO_TREE DMHT               JOIN DSS_METRIC_RESULTS DMR      ON (DMHT.SNAPSHOT_ID =  (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeSqlLiteral(strPrevVersion) + "')  AND         DMHT.METRIC_PARENT_ID = 10300 AND         DMR.SNAPSHOT_ID = DMHT.SNAPSHOT_ID AND         DMR.METRIC_ID = DMHT.METRIC_ID)             JOIN DSS_OBJECT_INFO obj     ON (obj.SNAPSHOT_ID = DMHT.SNAPSHOT_ID AND        DMR.OBJECT_ID = obj.OBJECT_ID)              JOIN DSS_LINKS DLI     ON (DLI.PREVIOUS_OBJECT_ID = DMR.OBJECT_ID AND         DLI.LINK_TYPE_ID IN (11000, 11002))               JOIN DSS_OBJECTS DOB      ON (DOB.OBJECT_ID = DLI.NEXT_OBJECT_ID)              JOIN DSS_LINK_INFO DLO     ON (DLO.LINK_TYPE_ID = 3 AND         DLO.NEXT_OBJECT_ID = obj.OBJECT_ID AND         DLO.SNAPSHOT_ID = obj.SNAPSHOT_ID)             JOIN DSS_MODULE_LINKS DML     ON (DML.SNAPSHOT_ID = obj.SNAPSHOT_ID AND         DML.MODULE_ID = DLO.PREVIOUS_OBJECT_ID)               JOIN DSS_LINK_INFO DLO_MA     ON (DLO_MA.LINK_TYPE_ID = 1 AND          DLO_MA.SNAPSHOT_ID = obj.SNAPSHOT_ID AND           DML.OBJECT_ID = DLO_MA.NEXT_OBJECT_ID)              ORDER BY 2 DESC";

        DataTable dt1 = RunSelect(strQuery, strConnectionString);

        return dt1;
    }

    //method to return Data table from Check 2.5.4 - Query3 
    public DataTable Check84Query3LOCCurrent(string strCentralSchema, string strConnectionString, string strCurrVersion)
    {
        // Sums metric 10151 at metric_value_index 1 for the named snapshot, per object type taken
        // from typ, giving the object count and TotalLoC for each type. The condition on
        // dos.snapshot_id limits object info to that same snapshot. Example: two objects of one
        // type with values 100 and 250 give NumberOfObject 2 and TotalLoC 350.
        string strQuery = "set search_path = " + strCentralSchema + "; select idtyp, typdsc as Type, count(dmr.object_id) as NumberOfObject, sum(metric_num_value) TotalLoC  from dss_metric_results dmr  join dss_object_info dos  on dos.object_id = dmr.object_id  join typ  on idtyp = dos.object_type_id  where dmr.metric_id  = 10151  and dmr.snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeSqlLiteral(strCurrVersion) + "')  and dos.snapshot_id = dmr.snapshot_id  and dmr.metric_value_index= 1  group by idtyp, typdsc order by idtyp, typdsc ";

        DataTable dt1 = RunSelect(strQuery, strConnectionString);

        return dt1;
    }

    //method to return Data table from Check 2.5.4 - Query4 
    public DataTable Check84Query4LOCPrevious(string strCentralSchema, string strConnectionString, string strPrevVersion)
    {
        // This is the query of Check84Query3LOCCurrent run on the previous snapshot, so the two
        // texts must be kept in step.
        string strQuery = "set search_path = " + strCentralSchema + "; select idtyp, typdsc as Type, count(dmr.object_id) as NumberOfObject, sum(metric_num_value) TotalLoC  from dss_metric_results dmr  join dss_object_info dos  on dos.object_id = dmr.object_id  join typ  on idtyp = dos.object_type_id  where dmr.metric_id  = 10151  and dmr.snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeSqlLiteral(strPrevVersion) + "')  and dos.snapshot_id = dmr.snapshot_id  and dmr.metric_value_index= 1  group by idtyp, typdsc order by idtyp, typdsc ";

        DataTable dt1 = RunSelect(strQuery, strConnectionString);

        return dt1;
    }

    /// <summary>
    /// Reads the metric value at metric_value_index 0 for objects of type id -102. intBCID is
    /// spliced in as a number and Version picks the snapshot. The table is empty when the metric or
    /// the snapshot name is not found.
    /// </summary>
    public DataTable Check91UnifiedQuery(string strCentralSchema, string strConnectionString, string Version, int intBCID)
    {
        string strQuery = "set search_path = " + strCentralSchema + "; select metric_num_value from dss_metric_results dmr, dss_objects app_obj " +
         " where dmr.object_id = app_obj.object_id " +
         " and app_obj.object_type_id = -102 " +
         " and metric_id = " + intBCID + " and metric_value_index = 0 and snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeSqlLiteral(Version) + "')";

        DataTable dt1 = RunSelect(strQuery, strConnectionString);

        return dt1;
    }
    //method to return Data table from Check 2.5.10
    public DataTable FPTraceability(string strLocalSchema, string strConnectionString)
    {
        // Runs against the local schema. The first branch takes transactions (objects of type
        // 30002) with tf_ex above 0 and lists each end point linked to them by link type 11004,
        // naming the transaction by its form object. The second branch adds a row for each
        // dss_transaction row with tf_ex equal to 0, with object id 0 and 'No End Point' in the
        // end-point columns. Rows with a negative tf_ex fall in neither branch. UNION drops
        // duplicate rows, and the final ORDER BY sorts the combined result by txn_name.
        string strQuery = "set search_path = " + strLocalSchema + "; SELECT t51.object_id txn_id,t51.object_name txn_name,t51.object_fullname txn_fullname, t51.object_type_Str txn_type,  t31.object_id obj_id,t31.object_name obj_name,t31.object_fullname obj_fullname, t31.object_type_Str obj_type,  t41.tf_ex fp_value FROM dss_objects t11, dss_links t21,cdt_objects t31,dss_transaction t41,cdt_objects t51  WHERE t11.object_type_id = 30002 AND t11.object_id = t21.previous_object_id AND t21.next_object_id = t31.object_id  and t41.object_id = t11.object_id and t41.form_id = t51.object_id and t41.tf_Ex > 0 and t21.link_type_id = 11004  union select t51.object_id,t51.object_name,t51.object_fullname, t51.object_type_Str,  0,'No End Point','No End Point','No End Point',t41.tf_ex from dss_transaction t41,cdt_objects t51  where t41.form_id = t51.object_id and t41.tf_ex = 0 order by txn_name ASC ; ";
        DataTable dt1 = RunSelect(strQuery, strConnectionString);

        return dt1;
    }

    //method to return Data table from Check 11.1
    public DataTable DLMValidation(string strLocalSchema, string strConnectionString)
    {
        // Lists dynamic links from acc with a nonzero prop, together with caller, called object,
        // job name and the link type decoded from the hi/lo pair. A prop of 1 maps to 'Valid - Not
        // Reviewed', 32769 to 'Valid - Reviewed' and 65537 to 'Invalid - Reviewed'. Any other
        // nonzero prop leaves the status NULL. RunCheck1 matches these status strings verbatim, so
        // editing them changes its counts.
        string strQuery = "set search_path = " + strLocalSchema + "; select proj.fullname \"Job Name\",  caller.object_name \"Caller Name\",  caller.object_fullname \"Caller Fullname\",  caller.object_type_str \"Caller Type\", lnk_type.link_type_str \"Link Type\",  called.object_name \"Called Name\",  called.object_fullname \"Called Fullname\",  called.object_type_Str \"Called Type\",  case when prop = 1 then 'Valid - Not Reviewed' when prop = 32769 then 'Valid - Reviewed' when prop = 65537 then 'Invalid - Reviewed' end \"Dynamic Link Status\"  from acc, cdt_objects caller, cdt_objects called, objfulnam proj, CTT_LINK_DECODE_TYPE lnk_type  where acc.prop != 0   and acc.idclr = caller.object_id   and acc.idcle = called.object_id   and acc.idpro = proj.idobj    and acc.acctyphi = lnk_type.link_type_hi    and acc.acctyplo = lnk_type.link_type_lo   order by proj.fullname asc ";

        DataTable dt1 = RunSelect(strQuery, strConnectionString);
        
        return dt1;
    }

    public DataTable Check83_SDH(string strCentralSchema, string strConnectionString, string Version)
    {
        // Resolves the named snapshot through the same subquery five times, once for each result
        // or link table, so every join stays within that snapshot. DLO_MA.previous_object_id is
        // compared with a scalar subquery on objects of type -102. If there is no such object
        // nothing matches, and if there is more than one distinct such object PostgreSQL rejects
        // the query. MtValue is cast to INT, and rows are sorted by object name descending.
        string strQuery = "set search_path = " + strCentralSchema + ";" +
        "SELECT DISTINCT DOB.object_id Object_id," +
        "DOB.object_name Object_Name," +
        "DOB.object_full_name Object_full_name," +
        "DOT.object_type_name Object_type_name, " +
        "DMR.METRIC_CHAR_VALUE MtValueDetail," +
        "CAST(DMR.METRIC_NUM_VALUE AS INT)MtValue " +
        "FROM DSS_METRIC_RESULTS DMR,DSS_LINK_INFO DLO, DSS_LINK_INFO DLO_MA,DSS_MODULE_LINKS DML,DSS_OBJECTS DOB,DSS_LINK_INFO DLI, DSS_OBJECT_TYPES DOT " +
        "WHERE DOB.object_id=DLI.next_object_id AND DLI.link_type_id IN (11000, 11002) AND DLI.snapshot_id= (select snapshot_id from dss_snapshots " +
        "where snapshot_name = '" + EscapeSqlLiteral(Version) + "') AND DLI.previous_object_id=DMR.object_id AND DMR.metric_id in ('10203','10204') AND " +
        "DMR.snapshot_id= (select snapshot_id from dss_snapshots "+
        " where snapshot_name = '"+ EscapeSqlLiteral(Version) + "') AND DLI.next_object_id=DLO.next_object_id AND DLO.link_type_id=3 AND DLO.previous_object_id=DML.module_id AND DLO.snapshot_id= (select snapshot_id from dss_snapshots "+
        "where snapshot_name = '"+ EscapeSqlLiteral(Version) + "') AND DML.snapshot_id= (select snapshot_id from dss_snapshots "+
        "where snapshot_name = '" + EscapeSqlLiteral(Version) + "') AND DML.object_id=DLO_MA.next_object_id AND DLO_MA.link_type_id=1 AND DLO_MA.snapshot_id= (select snapshot_id from dss_snapshots "+
        "where snapshot_name = '" + EscapeSqlLiteral(Version) + "') AND DLO_MA.previous_object_id=(select distinct object_id from DSS_OBJECTS where OBJECT_TYPE_ID = -102) AND DOB.object_type_id = DOT.object_type_id " +
        "ORDER BY DOB.object_name DESC";

        DataTable dtSHD = RunSelect(strQuery, strConnectionString);

        return dtSHD;
    }


    /// <summary>
    /// Measures how many dynamic links from DLMValidation are still unreviewed. It returns
    /// "Success; Check 1; colour; text;" or a Failed string.
    /// </summary>
    public string RunCheck1(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngt, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            // An empty connection string ends the check with the application-name failure, and an
            // empty central or local schema ends it with the schema failure, before any query
            // runs.
            if (strConnectionString != "")
            {
                if (strCentralSchema != "" && strLocalSchema != "")
                {
                    DataTable dt1 = DLMValidation(strLocalSchema, strConnectionString);
                    int ct = dt1.Rows.Count;
                    // The column name needs brackets in this DataTable.Select filter because it
                    // contains spaces.
                    string qs1 = "[Dynamic Link Status] = 'Valid - Reviewed'";
                    DataRow[] r1 = dt1.Select(qs1);
                    // Clone copies only the columns, and ImportRow adds copies of the selected
                    // rows. As a result, dt2 and dt3 hold just the matching rows, laid out like
                    // dt1.
                    DataTable dt2 = dt1.Clone();
                    foreach (DataRow r in r1)
                        dt2.ImportRow(r);
                    int ct2 = dt2.Rows.Count;

                    string qs2 = "[Dynamic Link Status] = 'Valid - Not Reviewed'";
                    DataRow[] r2 = dt1.Select(qs2);
                    DataTable dt3 = dt1.Clone();
                    foreach (DataRow r in r2)
                        dt3.ImportRow(r);
                    int ct3 = dt3.Rows.Count;
                    double percent = 0.00;
                    // ct counts every row, including rows with a NULL status. The guard avoids
                    // dividing by ct when it is zero, because ct3 can only be nonzero if ct is.
                    // Example: 40 links with 3 unreviewed give 100 * 3 / 40 = 7.5.
                    if (ct3 != 0)
                    {
                        percent = 100.00 * ct3 / ct;
                    }

                    int decbfg = 0;
                    int decbfy = 0;
                    int decafy = 0;
                    int decafr = 10;
                    int decafy2 = 10;
                    string fg1 = "";
                    string fMailtxt1 = "";
                    // Both Green bounds are 0, so Green needs a percent of exactly 0. A percent
                    // above 0 up to 10 is Amber, and anything above 10 is Red. Example: 7.5 gives
                    // Amber and 12.5 gives Red.
                    if (percent >= decbfg && percent <= decbfy)
                    {
                        fg1 = "Green";
                        fMailtxt1 = "No Additional DLM";
                    }
                    else if (percent > decafy && percent <= decafr)
                    {
                        fg1 = "Amber";
                        // percent is concatenated with the current culture's default double
                        // formatting, so 7.5 appears as "7.5%" or "7,5%".
                        fMailtxt1 = "Total DLMs: " + ct + "<br> New DLMs: " + dt3.Rows.Count + "<br> % Difference: " + percent + "%";
                    }
                    else
                    {
                        fg1 = "Red";
                        fMailtxt1 = "Total DLMs: " + ct + "<br> New DLMs: " + dt3.Rows.Count + "<br> % Difference: " + percent + "%";
                    }

                    return "Success; Check 1; " + fg1 + "; " + fMailtxt1 + ";";
                }
                else
                    return "Failed; Check 1; No Central/local schema;";
            }
            else
                return "Failed; Check 1; Cannot find the application name specified;";
        }
        catch (Exception ex)
        {
            // Any exception, from the query or from the row handling, becomes a Failed string that
            // carries the exception message, and nothing is rethrown.
            return "Failed; Check 1; Runtime Exception-" + ex.Message + ";";
        }
    }

    /// <summary>
    /// Flags technologies that are present in only one of the two versions. Each row must carry
    /// Technology, Current Version, Previous Version and diffpercentage columns. A missing column
    /// throws and ends in the generic runtime failure.
    /// </summary>
    public string RunCheck2(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {
                if (strCentralSchema != "")
                {
                    DataTable dt1 = CheckTechLOCUnified(strCentralSchema, strConnectionString, strCurrentVersion, strPreviousVersion);

                    // An empty result table is reported as a failure, not as Green.
                    if (dt1.Rows.Count > 0)
                    {
                        string fMailtxt = "Technologies added or removed : ";
                        int backend = 0;
                        int i = 0;
                        for (i = 0; i < dt1.Rows.Count; i++)
                        {
                            double diff = 0.00;
                            // ToString on a DBNull cell yields "", so NULL values are read as 0
                            // instead of failing in Convert.
                            if (dt1.Rows[i]["diffpercentage"].ToString() != "")
                                diff = Convert.ToDouble(dt1.Rows[i]["diffpercentage"]);

                            string tgt = dt1.Rows[i]["Technology"].ToString();

                            int fddCV = 0;
                            if (dt1.Rows[i]["Current Version"].ToString() != "")
                                fddCV = Convert.ToInt32(dt1.Rows[i]["Current Version"]);

                            int fddPV = 0;
                            if (dt1.Rows[i]["Previous Version"].ToString() != "")
                                fddPV = Convert.ToInt32(dt1.Rows[i]["Previous Version"]);

                            // A technology counts as added or removed when exactly one version has
                            // a zero value, and zero in both is skipped. Example: current 1200
                            // with previous 0 flags the technology, while 1200 with 900 does not.
                            if (fddCV == 0 || fddPV == 0)
                            {
                                if (fddCV == 0 && fddPV == 0)
                                    continue;
                                else
                                {
                                    backend = 1;
                                    fMailtxt = fMailtxt + tgt + " <br>";
                                }
                            }
                        }
                        string fg = "";
                        // Green appends " NONE" to the lead text. Red keeps the list of flagged
                        // technologies, each followed by " <br>".
                        if (backend == 0)
                        {
                            fg = "Green";
                            fMailtxt += " NONE";
                        }
                        else
                            fg = "Red";
                        return "Success; Check 2; " + fg + "; " + fMailtxt + ";";
                    }
                    else
                        return "Failed; Check 2; No CDT/App_Compare;";
                }
                else
                    return "Failed; Check 2; Issue querying central schema;";
            }
            else
                return "Failed; Check 2; Invalid connection string;";
        }
        catch (Exception)
        {
            // Exception details are dropped here, and only a fixed failure text is returned.
            return "Failed; Check 2; runtime exception;";
        }
    }


    public DataTable Check3AnaVSDashQuery1Analyzed_New(string strCentralSchema, string strLocalSchema, string strMngt, string strConnectionString)
    {
        // Counts central-schema objects whose type name contains 'File', grouped by the lowercase
        // letters after the last dot of the object name. The regular expression returns only the
        // captured letters, so "main.cs" yields "cs". Names with no such suffix, or with uppercase
        // letters there, give NULL and are counted together in one group.
        string b1q = "set search_path = " + strCentralSchema + "; SELECT distinct SUBSTRING(" + "    dob.OBJECT_NAME FROM '\\.([a-z]+)$') as extension, count(*)" +
        "    FROM " +
        "    DSS_OBJECTS dob  " +
        "  , dss_object_types dot " +
        "    where " +
        "    dot.object_type_id = dob.object_type_id " +
        "   and dot.object_type_name like '%File%'" +
        "    group by  extension;";

        DataTable dt4 = RunSelect(b1q, strConnectionString);

        return dt4;
    }

    public DataTable Check3AnaVSDashQuery1Analyzed_New1(string strCentralSchema, string strLocalSchema, string strMngt, string strConnectionString, string strCurrVersion)
    {
        // Counts the source texts of the application that owns the named snapshot, grouped by
        // lowercase extension without the dot, as in the method above. SIMILAR TO excludes paths
        // whose lowercased form contains .src, .csproj, .vbproj, .designer.cs or .class anywhere;
        // % matches any run of characters and | separates the alternatives. Results are sorted by
        // extension. RunCheck3 reads the "extension" and "count" columns.
        string b1q = "set search_path = " + strCentralSchema + "; Select distinct SUBSTRING( dst.source_path FROM '\\.([a-z]+)$') as extension, count(*) from dss_source_texts dst " +
            "  ,  dss_snapshots dsn where dst.application_id = dsn.application_id and dsn.snapshot_name = '" + EscapeSqlLiteral(strCurrVersion) + "' and lower(dst.source_path) not SIMILAR TO '%.src%|%.csproj%|%.vbproj%|%.designer.cs%|%.class%'" +
            "group by extension" +
            " order by 1";

        DataTable dt4 = RunSelect(b1q, strConnectionString);

        return dt4;
    }

    public DataTable Check3AnaVSDashQuery1Analyzed(string strLocalSchema, string strMngt, string strConnectionString)
    {
        // Counts files per extension in the local schema in two branches joined by UNION ALL, so
        // an extension found by both branches appears twice instead of being summed. The first
        // branch covers objects in module subsets named like 'CMS_MOD__' || module id ||
        // '_Preparation2', where each underscore in LIKE matches any single character, and it
        // groups by extension and type. The second branch counts Cobol programs, copybooks and JCL
        // jobs under fixed labels. Tables are qualified with the schema arguments, so no
        // search_path is set.
        string q1 = "SELECT case when cob.object_type_str = 'Cobol Program' then '.cobol' when cob.object_type_str = 'Cobol Copybook' then '.copy'" +
        "  when cob.object_type_str not like '%Cobol%' then SUBSTRING(cob.OBJECT_FULLNAME FROM '\\.([a-z]+)$') end as extension, count(*) " +
    "    FROM " + strLocalSchema + ".PMC_SUBSET_OBJECTS pso " +
    "    JOIN " +
    "    (SELECT ps.SUBSET_ID as MODULE_ID, pm.OBJECT_NAME as MODULE_NAME FROM (SELECT pm.OBJECT_ID, pm.OBJECT_NAME FROM " + strMngt + ".CMS_PORTF_MODULE pm) pm " +
    "    JOIN " + strLocalSchema + ".PMC_SUBSETS ps ON ps.SUBSET_NAME LIKE 'CMS_MOD__' || pm.OBJECT_ID || '_Preparation2' " +
    "    ) ps ON pso.SUBSET_ID = ps.MODULE_ID" +
    "    JOIN " + strLocalSchema + ".CDT_OBJECTS cob ON cob.object_id = pso.object_id" +
    "    AND ( cob.OBJECT_TYPE_STR LIKE '%File' or cob.OBJECT_TYPE_STR LIKE 'File which contains source code' )  " +
    "    GROUP BY extension, cob.OBJECT_TYPE_STR " +

    " union all select case when cob.object_type_str = 'Cobol Program' then '.cobol files'  " +
    "  when cob.object_type_str = 'Cobol CopyBook' then '.copy files'" +
    " when cob.object_type_str = 'JCL Job' then '.jcl files'  " +
    "  when cob.object_type_str not like '%Cobol%' then SUBSTRING(cob.OBJECT_FULLNAME FROM '\\.([a-z]+)$') end as extension, count(*)  " +
    "  from " + strLocalSchema + ".cdt_objects cob where cob.object_type_str in ('Cobol Program', 'Cobol CopyBook', 'JCL Job')   " +
    "   and cob.object_fullname not like '%Unknown%'" +
    " GROUP BY extension";

        DataTable dt1 = RunSelect(q1, strConnectionString);

        return dt1;
    }

    /// <summary>
    /// Counts file paths in the local schema per lowercase extension, for objects whose application
    /// row has properties other than 1. It uses the same SIMILAR TO exclusions as
    /// Check3AnaVSDashQuery1Analyzed_New1, which RunCheck3 compares it with. Its columns are "ext"
    /// and "count".
    /// </summary>
    public DataTable Check3AnaVSDashQuery1ModuleContent(string strLocalSchema, string strConnectionString)
    {
        // Files are made distinct before counting, so a file holding several objects counts once.
        string b1q = "set search_path = " + strLocalSchema + "; select substring(p.file_path from '\\.([a-z]+)$') ext, count(*) " +
            "from" +
            "(select distinct file_path from csv_file_objects cfo, CTT_OBJECT_APPLICATIONS coa where cfo.object_id = coa.object_id and properties != 1) p where " +
            "lower(p.file_path) not SIMILAR TO '%.src%|%.csproj%|%.vbproj%|%.designer.cs%|%.class%' group by ext order by 1";

        DataTable dt4 = RunSelect(b1q, strConnectionString);

        return dt4;
    }

    /// <summary>
    /// Compares, extension by extension, the source count from Check3AnaVSDashQuery1Analyzed_New1
    /// with the file count from Check3AnaVSDashQuery1ModuleContent. It grades the application by
    /// how many extensions differ by 2% or more.
    /// </summary>
    public string RunCheck3(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {
                ArrayList arr = new ArrayList();
                if (strCentralSchema != "" && strLocalSchema != "" && strMngtSchema != "")
                {
                    DataTable dt1 = Check3AnaVSDashQuery1Analyzed_New1(strCentralSchema, strLocalSchema, strMngtSchema, strConnectionString, strCurrentVersion);
                    DataTable dt2 = Check3AnaVSDashQuery1ModuleContent(strLocalSchema, strConnectionString);

                    // If either side is empty, the method returns a Success string with no colour
                    // field, so this outcome has three fields instead of four.
                    if (dt1.Rows.Count > 0 && dt2.Rows.Count > 0)
                    {
                        int countBP = 0;
                        int countFMORE5 = 0;
                        DataTable dt4 = new DataTable();
                        dt4.Columns.Add("Ext", typeof(string));
                        dt4.Columns.Add("CountAnalyzed", typeof(int));
                        dt4.Columns.Add("CountModuleContent", typeof(int));
                        int ccV1 = 1;
                        for (int i = 0; i < dt1.Rows.Count; i++)
                        {
                            string fExt = dt1.Rows[i]["extension"].ToString();
                            // DBNull extensions become "" through ToString and are skipped, so
                            // files without a recognised lowercase extension never affect the
                            // grade.
                            if (fExt.Trim() != "")
                            {
                                ccV1 = Convert.ToInt32(dt1.Rows[i]["count"]);
                                // ccV2 defaults to 1, so an extension missing from the module
                                // content still divides without error. With 5 analyzed files such
                                // an extension yields 100 * 5 / 1 - 100 = 400 and is flagged.
                                int ccV2 = 1;

                                foreach (DataRow row in dt2.Rows)
                                {
                                    string fExt2 = row["ext"].ToString();
                                    if (fExt == fExt2)
                                    {
                                        ccV2 = Convert.ToInt32(row["count"]);
                                        break;
                                    }
                                }

                                // diff is the percentage by which the analyzed count exceeds the
                                // module count. Example: 102 against 100 gives 2 and 98 against
                                // 100 gives -2, and both are flagged, while 101 against 100 gives
                                // 1 and passes. Convert.ToInt32 rounds half to even, so 2.5
                                // becomes 2.
                                double diff = 100.00 * ccV1 / ccV2 - 100;
                                int bDiff = Convert.ToInt32(diff);
                                string diffS = bDiff.ToString();
                                int diffSLeng = diffS.Length;
                                // Dropping a leading minus sign makes the value absolute, so
                                // shortfalls and surpluses are treated alike.
                                if (diffS[0].ToString() == "-")
                                {
                                    diffS = diffS.Substring(1, diffS.Length - 1);
                                }
                                int digDiff = Convert.ToInt32(diffS);
                                if (digDiff < 2)
                                {
                                    countBP = countBP + 1;
                                }
                                else if (digDiff >= 2)
                                {
                                    countFMORE5 = countFMORE5 + 1;
                                    arr.Add(fExt);
                                }
                            }
                        }
                        int decbfg = 0;
                        int decbfy = 5;
                        int decafy = 5;
                        int decafr = 10;
                        int decafy2 = 10;
                        string fg = "";
                        // Each flagged extension is appended followed by ",  ", and the list is
                        // closed with " )". Example: "...: 2 ( cs,  java,   )".
                        string fMailtxt = "% File extns with more than 2% difference: " + countFMORE5 + " ( ";
                        for (int j = 0; j < arr.Count; j++)
                        {
                            fMailtxt = fMailtxt + arr[j].ToString() + ",  ";
                        }
                        fMailtxt = fMailtxt + " )";
                        // The grade depends on the number of flagged extensions: 0 to 5 is Green,
                        // 6 to 10 Amber and above 10 Red. Because that count is never negative,
                        // one branch always applies.
                        if (countFMORE5 >= decbfg && countFMORE5 <= decbfy)
                        {
                            fg = "Green";
                        }
                        else if (countFMORE5 > decafy && countFMORE5 <= decafr)
                        {
                            fg = "Amber";
                        }
                        else if (countFMORE5 > decafy2)
                        {
                            fg = "Red";
                        }


                        return "Success; Check 3; " + fg + "; " + fMailtxt + ";";
                    }
                    else
                        return "Success; Check 3; No Records in Analyzed for Module content extns;";
                }
                else
                    return "Failed; Check 3; No central/local/mngt schemas;";
            }
            else
                return "Failed; Check 3; Invalid connection string;";
        }
        catch (Exception ex)
        {
            // The exception message is kept in the failure text.
            return "Failed; Check 3; Runtime Exception-" + ex.Message + ";";
        }
    }

    /// <summary>
    /// Grades how much each technology changed between the two versions, using diffpercentage from
    /// CheckTechLOCUnified. Every row is listed in the text with its difference, whether or not it
    /// breaks the limits.
    /// </summary>
    public string RunCheck4(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {
                if (strCentralSchema != "")
                {
                    DataTable dt1 = CheckTechLOCUnified(strCentralSchema, strConnectionString, strCurrentVersion, strPreviousVersion);

                    // Unlike the other checks, every failure here still carries "Red" as its third
                    // field, and the schema, connection and exception failures share one message.
                    if (dt1.Rows.Count > 0)
                    {
                        string fMailtxt = "Technologies with difference % : ";
                        int backend = 0;
                        for (int i = 0; i < dt1.Rows.Count; i++)
                        {
                            double diff = 0.00;
                            if (dt1.Rows[i]["diffpercentage"].ToString() != "")
                                diff = Convert.ToDouble(dt1.Rows[i]["diffpercentage"]);

                            string tgt = dt1.Rows[i]["Technology"].ToString();

                            // A rise above 30 or a fall below -20 turns the whole check Red, while
                            // the bounds themselves pass. Example: 30 and -20 stay Green, but 30.5
                            // or -21 make it Red.
                            if (diff > 30 || diff < -20)
                            {
                                backend = 1;
                            }
                            // diff is printed with default double formatting, so an empty
                            // diffpercentage shows as "(0)".
                            fMailtxt = fMailtxt + tgt + "(" + diff + ") <br>";
                        }
                        string fg = "";
                        if (backend == 0)
                        {
                            fg = "Green";
                        }
                        else
                            fg = "Red";
                        return "Success; Check 4; " + fg + "; " + fMailtxt + ";";
                    }
                    else
                        return "Failed; Check 4; Red; No Technology related data in central schema;";
                }
                else
                    return "Failed; Check 4; Red; Recheck Application Properties;";
            }
            else
                return "Failed; Check 4; Red; Recheck Application Properties;";
        }
        catch (Exception)
        {
            // The exception itself is discarded, and only the fixed Red failure text is returned.
            return "Failed; Check 4; Red; Recheck Application Properties;";
        }
    }
}
