/*
 * Runs quality checks on an application's analysis results, many of them comparing the current
 * version with the previous one. Each check reads query results as DataTables and reduces them to
 * one status string of fields joined by "; ": outcome, check name, colour and a message that may
 * contain <br> breaks. Every RunCheck method takes the same seven arguments and returns a Failure
 * or Failed string when the connection string or a schema it needs is empty. Each one also turns
 * any exception into a failure string rather than throwing. Check 14.1 first downloads the
 * delivery tool's alert report, stores it as JSON through fetchDMTAlerts, then reads the newest
 * stored row back into PackageInfo objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using Npgsql;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class GeneralFunctions
{
    /// <summary>
    /// Fetches the same metric (id 60011) for both versions through Check91UnifiedQuery and rates
    /// the absolute percentage change between them: below 5 is Green, anything else Red. This check
    /// has no Amber result.
    /// </summary>
    public string RunCheck96(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {
                int iReturn = 0;

                if (strCentralSchema != "")
                {
                    // Only the first row of each result is read. Both results must have rows,
                    // otherwise the check fails with the data-not-available message.
                    DataTable dt96 = Check91UnifiedQuery(strCentralSchema, strConnectionString, strCurrentVersion, 60011);
                    DataTable dtPrev96 = Check91UnifiedQuery(strCentralSchema, strConnectionString, strPreviousVersion, 60011);
                    if (dt96.Rows.Count > 0 && dtPrev96.Rows.Count > 0)
                    {
                        double CurrTotWtedScore = 0;
                        double PrevTotWtedScore = 0;

                        CurrTotWtedScore = Convert.ToDouble(dt96.Rows[0]["metric_num_value"]);
                        PrevTotWtedScore = Convert.ToDouble(dtPrev96.Rows[0]["metric_num_value"]);

                        // Change relative to the previous score, in percent: current 95 and
                        // previous 100 give 100*95/100 - 100 = -5. A previous score of 0 makes the
                        // double division yield infinity or NaN instead of throwing; neither
                        // compares below 5, so that case is Red.
                        double dDiffPrnct = ((100 * CurrTotWtedScore) / PrevTotWtedScore) - 100;
                        double dvalue = dDiffPrnct;
                        string svalue = dvalue.ToString();
                        int srclen = svalue.Length;
                        if (svalue[0].ToString() == "-")
                        {
                            svalue = svalue.Substring(1, svalue.Length - 1);
                        }
                        // The message shows the signed difference rounded to two places, because
                        // dvalue is made absolute only afterwards; the -5 example prints "% Diff:
                        // -5".
                        string strresults = "Current score: " + Math.Round(CurrTotWtedScore, 2) + "<br> Previous score: " + Math.Round(PrevTotWtedScore, 2) + "<br> % Diff: " + Math.Round(dvalue, 2);
                        int intValue = 0;
                        int AMBERCUT = 5;
                        int GREENCUT = 5;
                        dvalue = Math.Abs(dvalue);
                        string strstatus = "";
                        // Strict comparison, so an absolute change of exactly 5, as in the example
                        // above, is Red.
                        if (dvalue < AMBERCUT)
                        {
                            strstatus = "Green";
                        }
                        else
                        {
                            strstatus = "Red";
                        }
                        return "Success; Check 96; " + strstatus + "; " + strresults + ";";
                    }
                    else
                    {
                        return "Failed; Check 96; Red; Data for current or previous version not available!;";
                    }
                }
                else
                {
                    return "Failed; Check 96; Red; Recheck Application Properties;";
                }
            }
            else
            {
                return "Failed; Check 96; Red; Recheck Application Properties;";
            }
        }
        catch (Exception ex)
        {
            // The exception text is passed into the message here, while most checks below return a
            // fixed runtime-exception text.
            return "Failed; Check 96; Red; Runtime - " + ex.Message;
        }
    }
    /// <summary>
    /// Reads one row of current and previous EFP totals and a DELTA from Check13EFPVariation, then
    /// rates DELTA as a percentage: 10 or less is Green, 11 to 39 Amber, 40 or more Red. The two
    /// totals are copied into the message as text, unparsed.
    /// </summary>
    public string RunCheck13(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {

        try
        {
            if (strConnectionString != "")
            {
                string vlc = "";
                if (strCentralSchema != "")
                {
                    DataTable dt13 = Check13EFPVariation(strCentralSchema, strConnectionString, strCurrentVersion, strPreviousVersion);
                    if (dt13.Rows.Count > 0)
                    {
                        string strResult = "";
                        strResult = "CURRENT_EFP_TOTAL : ";
                        int iValue = 0;
                        string strcolor = "";
                        string CURRENT_EFP_TOTAL = dt13.Rows[0]["CURRENT_EFP_TOTAL"].ToString();
                        vlc = CURRENT_EFP_TOTAL;
                        strResult = strResult + CURRENT_EFP_TOTAL + "<br>";
                        string PREVIOUS_EFP_TOTAL = dt13.Rows[0]["PREVIOUS_EFP_TOTAL"].ToString();
                        strResult = strResult + "PREVIOUS_EFP_TOTAL : " + PREVIOUS_EFP_TOTAL + "<br>";

                        double result = 0;
                        uint delta = 0;
                        // An empty DELTA, such as a database null, leaves delta at 0 and therefore
                        // Green.
                        if (dt13.Rows[0]["DELTA"].ToString() != "")
                        {
                            // DELTA is treated as a fraction, so 0.25 becomes 25, which is Amber.
                            // Convert.ToUInt32 rounds to the nearest whole number with halves to
                            // even, and it throws OverflowException for a value below -0.5. The
                            // catch turns that into the runtime-exception failure.
                            result = Convert.ToDouble(dt13.Rows[0]["DELTA"]) * 100;
                            delta = (System.Convert.ToUInt32(result));
                        }

                        // Because delta is an unsigned whole number, the three ranges together
                        // cover every value, so strcolor is always set.
                        if (delta >= 40)
                        {
                            strcolor = "RED";
                        }
                        else if (delta > 10 && delta < 40)
                        {
                            strcolor = "AMBER";
                        }
                        else if (delta <= 10)
                        {
                            strcolor = "GREEN";
                        }
                        strResult = strResult + "DELTA : " + delta + "<br>";

                        return "Success; Check 13; " + strcolor + "; " + strResult + ";";
                    }
                    // Reached when the query returns no rows.
                    return "Failure; Check 13; Red; Error Running query;";
                }
                return "Failure; Check 13; Red; Recheck Application Properties;";
            }

            return "Failure; Check 13; Red; Recheck Application Properties;";
        }
        catch (Exception) { return "Failed; Check 13; runtime exception;"; }
    }

    /// <summary>
    /// Rates Red when an excluded object's name was both deleted and added in the current version.
    /// Here an object counts as common when the added list and the deleted list share an
    /// object_full_name. The table from Check8FPReportCommon supplies only its column layout.
    /// </summary>
    public string RunCheck131(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        /*
         * Validation: 
No fixes should be done when at least one excluded object is part of the QCDD Evolution Common objects
Check 131
If (SUCCESS)
Validation SUCCEEDS
Message:
“No excluded object exists in common object” (in case of no alert)
“One or more of the excluded objects exists in the common objects.”
         */

        try
        {
            if (strConnectionString != "")
            {
                if (strCentralSchema != "" && strLocalSchema != "")
                {
                    int countOfDeletedObj = 0;
                    int sumCntAtCurtVer = 0;
                    // Added objects of the current version, deleted objects between the two
                    // versions, and the common objects; all three queries run on the central
                    // schema.
                    DataTable addObjAtCurtVerList = Check8FPReportAdded(strCentralSchema, strConnectionString, strCurrentVersion);
                    DataTable delObjAtCurtVerList = Check8FPReportDeleted(strCentralSchema, strConnectionString, strCurrentVersion, strPreviousVersion);
                    DataTable commonObjects = Check8FPReportCommon(strCentralSchema, strConnectionString, strCurrentVersion, strPreviousVersion);

                    // Clone copies columns and constraints but no rows, so commonObjectsCopy
                    // starts empty and is filled below with rows from the added list. ImportRow
                    // matches columns by name.
                    DataTable commonObjectsCopy = commonObjects.Clone();

                    //finding common objects
                    for (int i1 = 0; i1 < addObjAtCurtVerList.Rows.Count; i1++)
                    {
                        // The break keeps one copy of each added row even when several deleted
                        // rows share its name.
                        foreach (DataRow row in delObjAtCurtVerList.Rows)
                        {
                            if (addObjAtCurtVerList.Rows[i1]["object_full_name"].ToString() == row["object_full_name"].ToString())
                            {
                                commonObjectsCopy.ImportRow(addObjAtCurtVerList.Rows[i1]);
                                break;
                            }
                        }

                    }
                    countOfDeletedObj = commonObjectsCopy.Rows.Count;

                    sumCntAtCurtVer = addObjAtCurtVerList.Rows.Count + delObjAtCurtVerList.Rows.Count;

                    ArrayList fileNamesAdded = new ArrayList();

                    ArrayList listobjectname = new ArrayList();
                    DataTable dtExcludedObjects131 = Check131_DistinctExcludedObjects(strCentralSchema, strConnectionString);
                    // With no excluded objects at all, the check is Green without looking at the
                    // common objects.
                    if (dtExcludedObjects131.Rows.Count > 0)
                    {
                        for (int i = 0; i < dtExcludedObjects131.Rows.Count; i++)
                        {
                            for (int j = 0; j < delObjAtCurtVerList.Rows.Count; j++)
                            {
                                // Excluded objects are matched to deleted objects by object_id,
                                // compared as text, and the deleted objects' full names are
                                // collected. A name is added once for each matching pair.
                                if (dtExcludedObjects131.Rows[i]["object_id"].ToString() == delObjAtCurtVerList.Rows[j]["object_id"].ToString())
                                {
                                    listobjectname.Add(delObjAtCurtVerList.Rows[j]["object_full_name"].ToString());
                                }
                            }
                        }
                        for (int m = 0; m < listobjectname.Count; m++)
                        {
                            for (int n = 0; n < commonObjectsCopy.Rows.Count; n++)
                            {
                                // Names are then matched against the common copy, whose rows come
                                // from the added list, so the ids recorded are the added ones.
                                // Example: deleted "X" with id 3 is excluded and added "X" has id
                                // 7, so "7" is recorded and the check is Red. Only whether the
                                // list is empty matters, so duplicate entries do not change the
                                // outcome.
                                if (listobjectname[m].ToString() == commonObjectsCopy.Rows[n]["object_full_name"].ToString())
                                {
                                    fileNamesAdded.Add(commonObjectsCopy.Rows[n]["object_id"].ToString());
                                }
                            }
                        }

                        string strResult = "";
                        string strc = "";
                        if (fileNamesAdded.Count == 0)
                        {
                            strc = "GREEN";
                            strResult = "No excluded object exists in common object";
                        }
                        else
                        {
                            // count exists; RED 
                            strc = "RED";
                            strResult = "One or more of the excluded objects exists in the common objects. ";
                        }

                        return "Success; Check 13.1; " + strc + "; " + strResult + ";";
                    }
                    return "Success; Check 13.1; GREEN; No excluded Objects;";
                }
                return "Failure; Check 13.1; RED; Recheck Application Properties;";
            }
            return "Failure; Check 13.1; RED; Recheck Application Properties;";
        }
        catch (Exception) { return "Failed; Check 13.1; runtime exception;"; }
    }

    /// <summary>
    /// Compares the number of distinct excluded objects in the two versions; a change of more than
    /// 5 percent in either direction is Red. Each version needs at least one excluded object,
    /// otherwise the check is Green with a no-data message.
    /// </summary>
    public string RunCheck132(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {
                if (strCentralSchema != "" && strLocalSchema != "")
                {
                    ArrayList fileNamesAdded = new ArrayList();

                    DataTable excludedObjectsCurrVer32 = Check132_DistinctExcludedObjects(strCentralSchema, strConnectionString, strCurrentVersion);
                    DataTable excludedObjectsPrevVer32 = Check132_DistinctExcludedObjects(strCentralSchema, strConnectionString, strPreviousVersion);
                    if (excludedObjectsCurrVer32.Rows.Count > 0 && excludedObjectsPrevVer32.Rows.Count > 0)
                    {
                        string strResult = "";
                        string strColour = "";
                        int excludedObjCntCurr32 = 0;
                        int excludedObjCntPrev32 = 0;

                        excludedObjCntCurr32 = excludedObjectsCurrVer32.Rows.Count;
                        excludedObjCntPrev32 = excludedObjectsPrevVer32.Rows.Count;
                        // Multiplying by 100.0 forces floating division: 106 current against 100
                        // previous gives 6, and 95 against 100 gives -5. The previous count cannot
                        // be zero here because of the guard above.
                        double percent = (100.0 * excludedObjCntCurr32 / excludedObjCntPrev32) - 100;
                        // Convert.ToInt32 rounds to the nearest whole number with halves to even,
                        // so 5.5 becomes 6 (Red) while 4.5 becomes 4 (Green).
                        int per = Convert.ToInt32(percent);
                        string value = per.ToString();
                        int srclen = value.Length;
                        // Removing a leading minus sign and parsing the text again yields the
                        // absolute value. So -5 becomes 5 and is Green, since 5 is not above 5.
                        if (value[0].ToString() == "-")
                        {
                            value = value.Substring(1, value.Length - 1);
                        }
                        int newper = Convert.ToInt32(value);
                        if (newper > 5)
                        {
                            strColour = "RED";
                            strResult = "Percentage of objects excluded has a difference of  more than 5% from the previous rescan";
                        }
                        else
                        {
                            strColour = "GREEN";
                            strResult = "Delta of evolution is less than 5%";
                        }

                        return "Success; Check 13.2; " + strColour + "; " + strResult + ";";
                    }
                    return "Success; Check 13.2; Green; No excluded objects in current or previous;";
                }
                return "Failure; Check 13.2; Red; Recheck Application Properties;";
            }
            // Only an empty connection string reaches this line.
            return "Failure; Check 13.2; Red; Cannot find the application name specified;";
        }
        catch (Exception) { return "Failed; Check 13.2; runtime exception;"; }
    }
    /// <summary>
    /// Refreshes the stored alert report for the application, then subtracts the ignored alerts
    /// from the alerts summed over all packages; any positive total is Red. When the check cannot
    /// run, its colour is WHITE.
    /// </summary>
    public string RunCheck141(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {
                if (strCentralSchema != "" && strLocalSchema != "")
                {
                    DataTable dtPrefSrce = new DataTable();
                    // Single quotes are doubled so the name can be placed inside the SQL string
                    // literals below.
                    string strAppNameSql = (strAppName ?? "").Replace("'", "''");
                    // Only the first row of cms_pref_sources is used. An empty table throws on
                    // Rows[0], and the catch returns the exception text.
                    dtPrefSrce = RunSelect("set search_path = " + strMngtSchema + "; select serverpath from cms_pref_sources", strConnectionString);
                    string strServPth = dtPrefSrce.Rows[0]["serverpath"].ToString();
                    // Resolves the application's current version name through its version_id. This
                    // name, not strCurrentVersion, selects the report folder.
                    dtPrefSrce = RunSelect("set search_path = " + strMngtSchema + "; select object_name as currVersion from cms_portf_version where object_id = (select version_id from cms_portf_application where object_name = '" + strAppNameSql + "')", strConnectionString);
                    string currVerFldr1 = dtPrefSrce.Rows[0]["currVersion"].ToString();

                    // Must run before the select below, because it inserts the report row that the
                    // select then reads. A download or XML parse failure propagates to this
                    // method's catch.
                    fetchDMTAlerts(strServPth, strAppName, currVerFldr1, strPreviousVersion, strConnectionString);
                    // Uses the same SchemaName setting as the insert in fetchDMTAlerts, so both
                    // statements reach the same table. The select takes the application's row with
                    // the highest id.
                    dtPrefSrce = RunSelect("set search_path = " + System.Configuration.ConfigurationManager.AppSettings["SchemaName"].ToString() + "; " + "select * from app_dmtreport where appname = '" + strAppNameSql + "' order by id desc limit 1", strConnectionString);

                    if (dtPrefSrce.Rows.Count > 0)
                    {
                        string strResult = "";
                        string strColour = "";
                        DataTable finalDMT = new DataTable();
                        finalDMT.Columns.Add("Package", typeof(string));
                        finalDMT.Columns.Add("Alerts", typeof(string));
                        finalDMT.Columns.Add("ign_alerts", typeof(string));
                        string dmtFilePath = dtPrefSrce.Rows[0]["json"].ToString();
                        // The json column holds the serialised list written by fetchDMTAlerts.
                        // Newtonsoft.Json rebuilds each PackageInfo through its parameterless
                        // constructor and fills its public fields by name.
                        List<PackageInfo> list = JsonConvert.DeserializeObject<List<PackageInfo>>(dmtFilePath);
                        // Fetch all the elements in the List
                        for (int i = 0; i < list.Count; i++)
                        {
                            PackageInfo stu = list[i];
                            // Names are trimmed on entry, so "A" and "A " fall into the same
                            // package group below.
                            finalDMT.Rows.Add(stu.getpkgName().Trim(), stu.getalerts(), stu.get_ign_alerts());
                        }
                        DataView view = new DataView(finalDMT);
                        // Gives one row per distinct package name, so that duplicate package
                        // entries in the report, names trimmed, are summed together.
                        DataTable justSingleColumnTable = view.ToTable(true, "Package");
                        int finalsum = 0;
                        for (int j = 0; j < justSingleColumnTable.Rows.Count; j++)
                        {
                            string strPackageName = justSingleColumnTable.Rows[j]["Package"].ToString();
                            // Selects every row of one package. Because the rows of each group are
                            // summed, the total equals all alerts minus all ignored alerts, and
                            // the grouping does not change it.
                            DataTable sample = finalDMT.AsEnumerable().Where(row => row.Field<string>("Package").Trim() == strPackageName).CopyToDataTable();
                            int sum1 = 0;
                            int sum2 = 0;

                            for (int k = 0; k < sample.Rows.Count; k++)
                            {
                                string alerts = sample.Rows[k]["Alerts"].ToString();
                                string alertsIgnored = sample.Rows[k]["ign_alerts"].ToString();
                                // Empty counts add nothing, while non-numeric text throws
                                // FormatException and ends in the catch. Example: package A with 3
                                // alerts and 1 ignored, plus "A " with 2 alerts and 0 ignored,
                                // gives 5 - 1 = 4, which is Red.
                                if (alerts != "")
                                    sum1 += Convert.ToInt32(alerts);
                                if (alertsIgnored != "")
                                    sum2 += Convert.ToInt32(alertsIgnored);
                            }
                            finalsum = finalsum + sum1 - sum2;
                        }
                        // A total of zero or below is Green. The total falls below zero when the
                        // ignored alerts outnumber the alerts.
                        if (finalsum > 0)
                        {
                            strColour = "RED";
                            strResult = "Total number of DMT alerts : " + finalsum;
                        }
                        else
                        {
                            strColour = "GREEN";
                            strResult = "Total number of DMT alerts : " + finalsum;
                        }
                        return "Success; Check 14.1; " + strColour + "; " + strResult + ";";
                    }
                    return "Failure; Check 14.1; WHITE; Application does not exist in app_dmtreport table;";
                }
                return "Failure; Check 14.1; WHITE; Recheck Application Properties;";
            }
            return "Failure; Check 14.1; WHITE; Cannot find the application name specified;";
        }
        catch (Exception Ex) { return "Failed; Check 14.1; " + Ex.Message; }
    }
    /// <summary>
    /// Counts rows whose transaction is MODIFIED while the object itself is Unchanged. Any such row
    /// rates Red. An empty result is Green with an empty message.
    /// </summary>
    public string RunCheck151(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {
                if (strCentralSchema != "" && strLocalSchema != "")
                {
                    // The local schema is passed first, then the central one. The same query also
                    // feeds checks 15.2 and 15.3.
                    DataTable blackRoomResult = Check151EFPVldtn(strLocalSchema, strCentralSchema, strConnectionString);
                    string strc = "";
                    int countOfUnChangedSrcModified = 0;
                    string strResult = "";

                    if (blackRoomResult != null && blackRoomResult.Rows.Count > 0)
                    {
                        for (int i = 0; i < blackRoomResult.Rows.Count; i++)
                        {
                            // Equals is ordinal and case-sensitive, so a status of "Modified" or
                            // "UNCHANGED" is not counted.
                            if (blackRoomResult.Rows[i]["transaction_status"].ToString().Equals("MODIFIED") &&
                                blackRoomResult.Rows[i]["object_status"].ToString().Equals("Unchanged"))
                                countOfUnChangedSrcModified++;
                        }
                        if (countOfUnChangedSrcModified == 0)
                        {
                            strc = "GREEN";
                            strResult = "No Modified objects";
                        }
                        else
                        {
                            strc = "RED";
                            strResult = "Modified objects count : " + countOfUnChangedSrcModified.ToString() + " <br/>";
                        }

                    }
                    else
                        strc = "GREEN";


                    return "Success; Check 15.1; " + strc + "; " + strResult + ";";
                }
                return "Failure; Check 15.1; WHITE; Recheck Application Properties;";
            }
            return "Failure; Check 15.1; WHITE; Cannot find the application name specified;";
        }
        catch (Exception) { return "Failed; Check 15.1; runtime exception;"; }
    }
    /// <summary>
    /// Counts rows of MODIFIED transactions whose sc value is above 100; a single such row makes
    /// the check Red. An empty or null query result gives a WHITE Failure here, where check 15.1
    /// reports Green.
    /// </summary>
    public string RunCheck152(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {
                if (strCentralSchema != "" && strLocalSchema != "")
                {
                    DataTable blackRoomResult = Check151EFPVldtn(strLocalSchema, strCentralSchema, strConnectionString);

                    string strc = "";
                    int blackRoomInconsistency = 0;
                    string strResult = "";
                    int strscount = 0;
                    if (blackRoomResult != null && blackRoomResult.Rows.Count > 0)
                    {
                        for (int i = 0; i < blackRoomResult.Rows.Count; i++)
                        {
                            // sc is converted on every row before the status test, so a null sc on
                            // any row throws InvalidCastException and the runtime-exception
                            // failure is returned. A value of 101 counts; 100 does not.
                            strscount = Convert.ToInt32(blackRoomResult.Rows[i]["sc"]);
                            if (blackRoomResult.Rows[i]["transaction_status"].ToString().Equals("MODIFIED") && strscount > 100)
                                blackRoomInconsistency++;
                        }
                        if (blackRoomInconsistency == 0)
                        {
                            strc = "GREEN";
                            strResult = "No Shared counter exceeds 100";
                        }
                        else
                        {
                            strc = "RED";
                            strResult = "Shared count : " + blackRoomInconsistency.ToString() + " <br/>";
                        }
                        return "Success; Check 15.2; " + strc + "; " + strResult + ";";
                    }
                    return "Failure; Check 15.2; WHITE; Recheck Application Properties;";
                }
                return "Failure; Check 15.2; WHITE; Cannot find the application name specified;";
            }
            return "Failure; Check 15.2; WHITE; Cannot find the application name specified;";
        }
        catch (Exception) { return "Failed; Check 15.2; runtime exception;"; }
    }
    /// <summary>
    /// Walks the rows in order and evaluates each group of consecutive rows that share a
    /// transaction_full_name, counting the transactions whose objects include both an added and a
    /// deleted one. The counting therefore depends on the query returning rows grouped by that
    /// column.
    /// </summary>
    public string RunCheck153(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {
                if (strCentralSchema != "" && strLocalSchema != "")
                {
                    DataTable blackRoomResult = Check151EFPVldtn(strLocalSchema, strCentralSchema, strConnectionString);

                    string strc = "";
                    int blackRoomInconsistency = 0;
                    string strResult = "";
                    String prevPkg = "";
                    Dictionary<string, string> packagesAdded = new Dictionary<string, string>();
                    Dictionary<string, string> packagesDeleted = new Dictionary<string, string>();
                    if (blackRoomResult != null && blackRoomResult.Rows.Count > 0)
                    {
                        for (int i = 0; i < blackRoomResult.Rows.Count; i++)
                        {
                            // A group is evaluated when the name changes from the previous row,
                            // before this row is taken in, and the last group after the loop.
                            // Both dictionaries are then cleared, so each group starts empty.
                            if (prevPkg != "" && (prevPkg != blackRoomResult.Rows[i]["transaction_full_name"].ToString()))
                            {
                                if (packagesAdded.ContainsValue("Added") && packagesDeleted.ContainsValue("Deleted"))
                                    blackRoomInconsistency++;
                                packagesAdded.Clear();
                                packagesDeleted.Clear();
                            }
                            // The ContainsValue guard keeps each dictionary to at most one entry
                            // per group, so Add never meets a duplicate key. The group test reads
                            // only the stored value, not the key.
                            if (blackRoomResult.Rows[i]["object_status"].ToString().Equals("Added") && !packagesAdded.ContainsValue("Added"))
                                packagesAdded.Add(blackRoomResult.Rows[i]["transaction_full_name"].ToString(), "Added");
                            if (blackRoomResult.Rows[i]["object_status"].ToString().Equals("Deleted") && !packagesDeleted.ContainsValue("Deleted"))
                                packagesDeleted.Add(blackRoomResult.Rows[i]["transaction_full_name"].ToString(), "Deleted");
                            prevPkg = blackRoomResult.Rows[i]["transaction_full_name"].ToString();
                        }
                        // Evaluates the final group, which the boundary test inside the loop never
                        // reaches. Example: rows T1 Added, T1 Deleted, T2 Added, T1 Deleted form
                        // the groups T1, T2 and T1 again. Only the first group has both statuses,
                        // so the count is 1.
                        if (packagesAdded.ContainsValue("Added") && packagesDeleted.ContainsValue("Deleted"))
                            blackRoomInconsistency++;

                        if (blackRoomInconsistency == 0)
                        {
                            strc = "GREEN";
                            strResult = "No same added and deleted transaction";
                        }
                        else
                        {
                            strc = "RED";
                            strResult = "Added and deleted transaction count : " + blackRoomInconsistency.ToString() + " <br/>";
                        }
                    }
                    else
                        strc = "GREEN";
                    return "Success; Check 15.3; " + strc + "; " + strResult + ";";
                }
                return "Failure; Check 15.3; WHITE; Recheck Application Properties;";
            }
            return "Failure; Check 15.3; WHITE; Cannot find the application name specified;";
        }
        catch (Exception) { return "Failed; Check 15.3; runtime exception;"; }
    }
    /// <summary>
    /// Any row returned by Check161MetricsCount makes the check Red, and no rows gives Green. The
    /// previous version is passed before the current one.
    /// </summary>
    public string RunCheck161(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {
                if (strCentralSchema != "")
                {
                    DataTable metricResult = Check161MetricsCount(strCentralSchema, strConnectionString, strPreviousVersion, strCurrentVersion);

                    string strc = "";

                    if (metricResult != null && metricResult.Rows.Count > 0)
                    {
                        strc = "Red";
                        int strCLMetAdded = 0;
                        int strCLMetLost = 0;
                        foreach (DataRow dr in metricResult.Rows)
                        {
                            if (dr["status"].ToString().Equals("ADDED"))
                                strCLMetAdded++;
                            if (dr["status"].ToString().Equals("LOST"))
                                strCLMetLost++;
                        }
                        // The total counts every row, so a row whose status is neither ADDED nor
                        // LOST is included here but appears in neither breakdown line.
                        string strResult = "Added or lost metric count : " + metricResult.Rows.Count.ToString() + " <br/>";
                        if (strCLMetAdded > 0)
                            strResult = strResult + "Added : " + strCLMetAdded.ToString() + " <br/>";
                        if (strCLMetLost > 0)
                            strResult = strResult + "Lost : " + strCLMetLost.ToString();
                        return "Success; Check 16.1; " + strc + "; " + strResult + ";";
                    }
                    strc = "Green";
                    return "Success; Check 16.1;" + strc + "; No added or lost metrics;";
                }
                return "Failure; Check 16.1; WHITE; Recheck Application Properties;";
            }

            return "Failure; Check 16.1; WHITE; Cannot find the application name specified;";
        }
        catch (Exception) { return "Failed; Check 16.1; runtime exception;"; }
    }
    public string RunCheck171(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {

                if (strCentralSchema != "")
                {
                    // The query takes no version arguments, and only its first row is read.
                    DataTable metricResult = Check171AEPRatio(strCentralSchema, strConnectionString);
                    string strc = "";
                    if (metricResult != null && metricResult.Rows.Count > 0)
                    {
                        string strResult = "";
                        double strCurrAEFP = 0;
                        double strCurrAETP = 0;
                        double totalCurrAEP = 0;
                        strCurrAEFP = Convert.ToDouble(metricResult.Rows[0]["current_aefp"]);
                        strCurrAETP = Convert.ToDouble(metricResult.Rows[0]["current_aetp"]);
                        totalCurrAEP = strCurrAEFP + strCurrAETP;
                        // Share of AEFP in the sum of AEFP and AETP, in percent, rounded to three
                        // places and compared with the AEFPThrshldRatioPrnct setting; a share at
                        // or below the setting is Red. Example: AEFP 20 and AETP 80 give 20.000,
                        // which is Red against a setting of 25. If both are zero the share is NaN,
                        // which fails the comparison and gives Green. A missing setting converts
                        // to 0.
                        if ((Math.Round(((strCurrAEFP / totalCurrAEP) * 100), 3)) <= Convert.ToDouble(System.Configuration.ConfigurationManager.AppSettings["AEFPThrshldRatioPrnct"]))
                            strc = "Red";
                        else
                            strc = "Green";
                        strResult = "Current AEFP/AETP ratio : " + (Math.Round(((strCurrAEFP / totalCurrAEP) * 100), 3)) + " % <br/>";
                        strResult = strResult + "AEFP : " + strCurrAEFP.ToString() + " <br/>";
                        strResult = strResult + "AETP : " + strCurrAETP.ToString() + " <br/>";
                        // This second figure is AEFP over AETP alone, not a percentage: 20 and 80
                        // give 0.25. An AETP of 0 prints an infinite value.
                        strResult = strResult + "AEFP/AETP ratio : " + (Math.Round((strCurrAEFP / strCurrAETP), 3));
                        return "Success; Check 17.1; " + strc + "; " + strResult + ";";
                    }
                    strc = "Green";
                    return "Success; Check 17.1;" + strc + ";AEP data not present;";
                }
                return "Failure; Check 17.1; Red; Recheck Application Properties;";
            }
            return "Failure; Check 17.1; Red; Cannot find the application name specified;";
        }
        catch (Exception) { return "Failed; Check 17.1; runtime exception;"; }
    }
    /// <summary>
    /// Reports the empty-transaction percentage from the first row of Check2SmellEmptyTxn and uses
    /// that row's flag text directly as the colour field. The flag "No transactions" is the only
    /// value replaced, by RED.
    /// </summary>
    public string RunCheck2Smell(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {

                if (strLocalSchema != "")
                {
                    DataTable strSmell2 = Check2SmellEmptyTxn(strLocalSchema, strConnectionString);
                    if (strSmell2.Rows.Count > 0)
                    {
                        string strResult;
                        strResult = "Empty Txn % : ";
                        int strValue = 0;
                        double emptyPrnct = Convert.ToDouble(strSmell2.Rows[0]["percentage_empty"]);
                        // The double is appended using the current culture's default number
                        // formatting.
                        strResult = strResult + emptyPrnct;
                        string strResult2 = strSmell2.Rows[0]["flag"].ToString();
                        string strColor2 = strSmell2.Rows[0]["flag"].ToString();

                        if (strResult2 == "No transactions")
                        {
                            strColor2 = "RED";
                            strResult2 = "RED";
                        }
                        // The check-name field here is Check2SmellEmptyTxn, while the failure
                        // strings below use "Check 2 Smell".
                        return "Success; Check2SmellEmptyTxn; " + strResult2 + "; " + strResult + ";";
                    }
                    return "Failure; Check2 Smell; Red; Error querying central for data;";
                }
                return "Failure; Check 2 Smell; Red; Recheck Application Properties;";
            }
            return "Failure; Check 2 Smell; Red; Recheck Application Properties;";
        }
        catch (Exception) { return "Failed; Check 2 Smell; runtime exception;"; }
    }
    /// <summary>
    /// Follows the same pattern as the empty-transaction smell: percent_coverage from the first row
    /// goes into the message, and the row's case column is passed through unchanged as the colour
    /// field.
    /// </summary>
    public string RunCheck1Smell(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {
        try
        {
            if (strConnectionString != "")
            {

                if (strLocalSchema != "")
                {
                    DataTable strSmell2 = Check1SmellArtifactCoverage(strLocalSchema, strConnectionString);
                    if (strSmell2.Rows.Count > 0)
                    {
                        string strResult;
                        strResult = "Artifact Coverage % : ";
                        int strValue = 0;
                        double percentcoverage = Convert.ToDouble(strSmell2.Rows[0]["percent_coverage"]);
                        strResult = strResult + percentcoverage;
                        string strResult2 = strSmell2.Rows[0]["case"].ToString();
                        string strColor2 = strSmell2.Rows[0]["case"].ToString();

                        return "Success; Check1SmellArtifactCoverage; " + strResult2 + "; " + strResult + ";";
                    }
                    return "Failure; Check 1 Smell; Red; Error querying central for data;";
                }
                return "Failure; Check 1 Smell; Red; Recheck Application Properties;";
            }
            return "Failure; Check 1 Smell; Red; Recheck Application Properties;";
        }
        catch (Exception) { return "Failed; Check 1 Smell; runtime exception;"; }
    }


    /// <summary>
    /// Lists every technology whose line count is the same in both versions. One such technology
    /// makes the check Red; if there are none, the check is Green with NONE appended.
    /// </summary>
    public string RunCheck10(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {

        try
        {
            if (strConnectionString != "")
            {
                if (strCentralSchema != "")
                {
                    DataTable dt10 = CheckTechLOCUnified(strCentralSchema, strConnectionString, strCurrentVersion, strPreviousVersion);
                    if (dt10.Rows.Count > 0)
                    {
                        string strResult = "Technologies with NO CHANGE in LOC : ";
                        int success = 0;

                        for (int j = 0; j < dt10.Rows.Count; j++)
                        {
                            double diffpercentage = 0;
                            if (dt10.Rows[j]["diffpercentage"].ToString() != "")
                                diffpercentage = Convert.ToDouble(dt10.Rows[j]["diffpercentage"]);
                            string techname = dt10.Rows[j]["Technology"].ToString();
                            int cvtotLines = 0;
                            // Empty cells count as 0, so a technology with no lines in either
                            // version is treated as equal and listed. Example: 1200 current and
                            // 1200 previous is listed, while 1200 and 1180 is not.
                            if (dt10.Rows[j]["Current Version"].ToString() != "")
                                cvtotLines = Convert.ToInt32(dt10.Rows[j]["Current Version"]);
                            int pvtotlines = 0;
                            if (dt10.Rows[j]["Previous Version"].ToString() != "")
                                pvtotlines = Convert.ToInt32(dt10.Rows[j]["Previous Version"]);

                            if (cvtotLines == pvtotlines)
                            {
                                // Acts as a flag rather than a count, and stays 1 once any match
                                // is found.
                                success = 1;
                                strResult = strResult + techname + " <br>";
                            }
                        }
                        string strcolor = "";
                        if (success == 0)
                        {
                            strcolor = "Green";
                            strResult = strResult + " NONE";
                        }
                        else
                        {
                            strcolor = "Red";
                        }

                        return "Success; Check 10; " + strcolor + "; " + strResult + ";";

                    }
                    return "Failure; Check 10; Red; Error querying central for data;";

                }
                return "Failure; Check 10; Red; Recheck Application Properties;";
            }

            return "Failure; Check 10; Red; Recheck Application Properties;";
        }
        catch (Exception) { return "Failed; Check 10; runtime exception;"; }
    }
    /// <summary>
    /// Compares how many distinct object_full_name values the transactions of each version have.
    /// The check is Red only when the previous version has strictly more.
    /// </summary>
    public string RunCheck11(string strAppName, string strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string strCurrentVersion, string strPreviousVersion)
    {

        try
        {
            if (strConnectionString != "")
            {
                if (strCentralSchema != "" && strLocalSchema != "")
                {
                    DataTable currTxns = Check11Query1(strCentralSchema, strConnectionString, strCurrentVersion);

                    DataView view = new DataView(currTxns);
                    // ToTable with distinct set to true drops repeated names, so several rows for
                    // one transaction count once.
                    DataTable distinctValues = view.ToTable(true, "object_full_name");

                    DataTable prevTxns;
                    prevTxns = Check11Query1(strCentralSchema, strConnectionString, strPreviousVersion);


                    DataView view1 = new DataView(prevTxns);
                    DataTable distinctValues1 = view1.ToTable(true, "object_full_name");

                    string strResult = "";
                    string strColor = "";

                    if (distinctValues.Rows.Count == 0 && distinctValues1.Rows.Count == 0)
                    {
                        strColor = "Green";
                        strResult = "No Transactions Data in Current and Previous";
                    }
                    else
                    {
                        // Equal counts take the Green branch. Example: 50 current against 52
                        // previous is Red.
                        if (distinctValues1.Rows.Count > distinctValues.Rows.Count)
                        {
                            strColor = "Red";
                            strResult = "Transactions in Current less than Previous" + "<br>" + "Current:" + distinctValues.Rows.Count + "<br>" + "Previous:" + distinctValues1.Rows.Count;
                        }
                        else
                        {
                            strColor = "Green";
                            strResult = "Transactions in Current more than Previous" + "<br>" + "Current:" + distinctValues.Rows.Count + "<br>" + "Previous:" + distinctValues1.Rows.Count;
                        }
                    }

                    return "Success; Check 11; " + strColor + "; " + strResult + ";";
                }

                return "Failure; Check 11; Red; No Central Schema;";
            }

            return "Failed; Check 11; Invalid connection string;";
        }
        catch (Exception Ex)
        {
            return "Failed; Check 11; Runtime Exception-" + Ex.Message + ";";
        }
    }


    /// <summary>
    /// Joins the date part of LastActionDate with the time part of LastActionTime from row i and
    /// returns the result as "dd MMM yyyy hh:mm tt", dropping the seconds. An empty value in either
    /// column, an empty table, an index out of range or a parse failure all return an empty string.
    /// </summary>
    public string GetLastActionDateTime(DataTable dtApp, int i)
    {
        try
        {
            if (dtApp.Rows.Count > 0)
            {
                string lastActionDate = dtApp.Rows[i]["LastActionDate"].ToString();
                string lastActionTime = dtApp.Rows[i]["LastActionTime"].ToString();
                if (lastActionDate != "" && lastActionTime != "")
                {
                    DateTime date1 = Convert.ToDateTime(lastActionDate);
                    DateTime date2 = Convert.ToDateTime(lastActionTime);
                    // Formatting both values and parsing the joined text merges them into one
                    // DateTime. Both steps use the current culture, so parsing and month names
                    // depend on it.
                    string strdate = date1.ToString("dd MMM yyyy") + " " + date2.ToString("hh:mm:ss tt");
                    DateTime dateTime = Convert.ToDateTime(strdate);

                    return dateTime.ToString("dd MMM yyyy hh:mm tt");
                }
                return "";

            }
            else
                return "";
        }
        catch (Exception)
        {
            return "";
        }
    }


    /// <summary>
    /// Fetches the address as a string with WebClient. Any error is rethrown to the caller; in
    /// check 14.1 it ends in that method's catch.
    /// </summary>
    public string DownloadContent(string pUrl, string mimeType)
    {
        string html = string.Empty;
        try
        {
            // The using block disposes the client after each call.
            using (WebClient client = new WebClient())
            {

                html = client.DownloadString(pUrl);
            }
        }
        catch (System.Exception ex)
        {
            throw ex;
        }
        return html;
    }
    private string CreateBasicAuthenticationCredentials(string userName, string password)
    {
        // Builds an HTTP Basic Authorization header value: "user:password" is encoded as ASCII
        // bytes, converted to Base64 and prefixed with "Basic ". ASCII encoding turns characters
        // outside ASCII into question marks before the Base64 step.
        string credentials = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(String.Format("{0}:{1}", userName, password)));
        string authenticationString = String.Format("Basic {0}", credentials);
        return authenticationString;
    }

    /// <summary>
    /// Reads the delivery tool's alert report of the given version under the delivery folder
    /// (one package element a package, with its name, alerts and ignored alerts) and stores it,
    /// as a serialised list of PackageInfo, in a new app_dmtreport row of the application.
    /// </summary>
    public void fetchDMTAlerts(string strServPth, string strAppName, string strCurrentVersion, string strPreviousVersion, string strConnectionString)
    {
        // The report file is dmt_alerts.xml inside the version's folder under the server path;
        // Path.Combine adds separators where needed.
        string strReport = DownloadContent(System.IO.Path.Combine(strServPth, strCurrentVersion, "dmt_alerts.xml"), "text/xml");
        // The rows are read by the column names name, alerts and ignored. If the table lacks one
        // of these columns, the row indexer below throws ArgumentException.
        DataTable dtPackages = XElementToDataTable(System.Xml.Linq.XElement.Parse(strReport));
        List<PackageInfo> list = new List<PackageInfo>();
        foreach (DataRow row in dtPackages.Rows)
            list.Add(new PackageInfo(row["name"].ToString(), row["alerts"].ToString(), row["ignored"].ToString()));
        // The values are passed as Npgsql parameters, while the schema name is concatenated from
        // the SchemaName setting. Each call adds a new row and replaces none, which is why the
        // reader in check 14.1 takes the highest id.
        RunInsert_APP_COMPARE("set search_path = " + ConfigurationManager.AppSettings["SchemaName"] + "; insert into app_dmtreport (appname, json) values (@appname, @json)", strConnectionString,
            new NpgsqlParameter("appname", strAppName), new NpgsqlParameter("json", JsonConvert.SerializeObject(list)));
    }

    /// <summary>
    /// Static, so a single dictionary is shared by every GeneralFunctions instance.
    /// </summary>
    public static Dictionary<string, string> package_hash = new Dictionary<string, string>();

}
/// <summary>
/// Per-package record in which every value is a string, empty by default. Newtonsoft.Json writes
/// and reads the public fields by name, so renaming a field leaves it empty when rows stored
/// earlier are read back.
/// </summary>
public class PackageInfo
{
    public string pkgName = "";
    public string extn = "";
    public string added = "";
    public string removed = "";
    public string changed = "";
    public string unchanged = "";
    public string alerts = "";

    public string ign_alerts = "";

    /// <summary>
    /// Holds change counts for one package and leaves both alert fields empty.
    /// </summary>
    public PackageInfo(string pkgName, string extn, string added, string removed, string changed, string unchanged)
    {
        this.pkgName = pkgName;
        this.extn = extn;
        this.added = added;
        this.removed = removed;
        this.changed = changed;
        this.unchanged = unchanged;

        this.alerts = "";
        this.ign_alerts = "";
    }
    /// <summary>
    /// Fills only the name, alerts and ignored alerts, as used for the alert report.
    /// </summary>
    public PackageInfo(string pkgName, string alerts, string ign_alerts)
    {
        this.pkgName = pkgName;
        this.extn = "";
        this.added = "";
        this.removed = "";
        this.changed = "";
        this.unchanged = "";
        this.alerts = alerts;
        this.ign_alerts = ign_alerts;
    }

    /// <summary>
    /// Used by JsonConvert when deserialising the stored report; the fields are then filled from
    /// the JSON.
    /// </summary>
    public PackageInfo()
    {
        this.pkgName = "";
        this.extn = "";
        this.added = "";
        this.removed = "";
        this.changed = "";
        this.unchanged = "";

        this.alerts = "";
        this.ign_alerts = "";
    }

    public string getpkgName()
    {
        return pkgName;
    }
    public string getextn()
    {
        return extn;
    }
    public string getadded()
    {
        return added;
    }
    public string getremoved()
    {
        return removed;
    }
    public string getchanged()
    {
        return changed;
    }
    public string getunchanged()
    {
        return unchanged;
    }
    public string getalerts()
    {
        return alerts;
    }
    public string get_ign_alerts()
    {
        return ign_alerts;
    }
}
