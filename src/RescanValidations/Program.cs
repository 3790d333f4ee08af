/*
 * Runs a set of rescan validation checks against an application stored in PostgreSQL and reduces
 * them to one GO or NO GO exit code. Main builds a connection string from five command-line
 * arguments and reads the snapshot list from the "_central" schema. If at least two snapshots
 * exist, it passes the newest and the one before it to RunAllChecks. RunAllChecks calls each
 * GeneralFunctions check in turn and collects each result string and its advice into a DataTable.
 * Main prints and logs every row, and a single row advised "NO GO" makes the run return 1;
 * otherwise it returns 0.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Data;

namespace RescanValidations
{
    class Program

    {
        /// <summary>
        /// The logger is named after the declaring type, found through reflection, so every message
        /// from this class shares one logger name.
        /// </summary>
        static readonly log4net.ILog Logger = log4net.LogManager.GetLogger

(MethodBase.GetCurrentMethod().DeclaringType);

        GeneralFunctions objGeneralFunctions = new GeneralFunctions();
        /// <summary>
        /// Exit codes: 0 when the verdict is GO or when exactly one snapshot exists; 1 on NO GO,
        /// when no snapshot exists, or on any exception.
        /// </summary>
        static int Main(string[] args)
        {
            try
            {
                //configuration for log4net
                log4net.Config.XmlConfigurator.Configure();

                //initializing class GeneralFunctions.cs that hold all the checks function
                GeneralFunctions objGeneralFunctions = new GeneralFunctions();
                System.Collections.ArrayList lstPickedCheckGroupsArrayList = new

System.Collections.ArrayList();

                //creating connectionstring to talk with postgres
                string strPostgres = args[0];
                // The arguments are positional: server, port, user name, password, schema prefix.
                // With fewer than five, indexing args throws IndexOutOfRangeException, which the
                // catch at the end turns into a logged message and exit code 1.
                string strPort = args[1];
                string strUserName = args[2];
                string strPassword = args[3];
                string strInputPostgres = args[4];

                // The connection always opens this database; the application's schemas are chosen
                // per query through search_path, as in the snapshot query below.
                string strDBName = "postgres";

                // This single string is later handed to every check, so all of their queries
                // connect with these same fixed options.
                string strConnectionString = string.Format("Server={0};Port={1};User Id={2};Password={3};Database={4};Integrated Security=true;timeout=1024;Pooling=false ", strPostgres, strPort, strUserName, strPassword, strDBName);

                //Printing header
                Logger.Info(System.DateTime.Now.ToString("dd MM yyyy hh:mm tt"));
                Logger.Info("-----------------------------------------------------------------");
                Logger.Info("Running Rescan Validation checks on:");

                // Only server, port and schema prefix are logged; the user name and password are
                // not written out.
                Logger.Info("Postgres Server: " + strPostgres);
                Logger.Info("Postgres Port: " + strPort);
                Logger.Info("Postgres Schema Prefix: " + strInputPostgres);

                Console.WriteLine("Running Rescan Validations checks. This might take several minutes");

                //Get snapshots
                string strSQL;
                // The schema name is the prefix plus "_central", lowercased, with any double quote
                // doubled so it stays one quoted identifier; a prefix "Shop" gives set search_path
                // = "shop_central". Sorting by snapshot_id descending puts the newest snapshot in
                // row 0.
                strSQL = "set search_path = \"" + (strInputPostgres + "_central").ToLowerInvariant().Replace("\"", "\"\"") + "\"; select * from dss_snapshots order by snapshot_id desc";
                // RunSelect returns the rows as a DataTable, and only its row count and the
                // snapshot_name column are used below.
                DataTable dtRescanSnapshots = objGeneralFunctions.RunSelect(strSQL, strConnectionString);

                // There are three outcomes by row count: none returns 1, exactly one returns 0
                // without running any check, and two or more run the full set of checks.
                if (dtRescanSnapshots.Rows.Count > 0)
                {
                    // With a single snapshot there is no previous version to pass to the checks,
                    // so the run is reported as an error in the log but still exits 0.
                    if (dtRescanSnapshots.Rows.Count == 1)
                    {
                        Console.WriteLine("Only one snapshot found, this extention is valid only for rescan");
                        Logger.Error("Only one snapshot found, this extention is valid only for rescan");
                        Console.WriteLine("Completed Successfully.");
                        Logger.Info("Completed Successfully.");
                        return 0;
                    }
                    else
                        if (dtRescanSnapshots.Rows.Count > 1)
                        {
                            // Because of the descending sort, row 0 is the latest snapshot and row
                            // 1 the one just before it; any older rows are ignored.
                            string strCurrentVersion = dtRescanSnapshots.Rows[0]

["snapshot_name"].ToString();
                            string strPreviousVersion = dtRescanSnapshots.Rows[1]

["snapshot_name"].ToString();
                            // The schema names are built from the raw prefix, without the
                            // lowercasing and quoting used for search_path above; a prefix "Shop"
                            // gives "Shop_central", "Shop_local" and "Shop_mngt". The prefix
                            // itself is passed as the application name.
                            DataTable dtRescanValidationMatrix = RunAllChecks(strInputPostgres,

strConnectionString, strInputPostgres + "_central", strInputPostgres + "_local", strInputPostgres + "_mngt", strCurrentVersion, strPreviousVersion);
                            // This message is printed once all checks have returned and before the
                            // verdict is computed, so it appears for NO GO runs too.
                            Console.WriteLine("Completed Successfully.");
                            Logger.Info("Completed Successfully.");
                            // The flag stays 0 unless some row's Advice is "NO GO". It is never
                            // reset, so one such row anywhere in the table decides the verdict.
                            int iAdviseForNO_GO = 0;
                            string strOverAllAdvice = "";



                            // Rows come out in the order RunAllChecks added them. Each line reads
                            // "number | description | results | advice"; the URL column is not
                            // shown.
                            for (int i = 0; i < dtRescanValidationMatrix.Rows.Count; i++)
                            {
                                Console.WriteLine(dtRescanValidationMatrix.Rows[i]["Check Number"].ToString

() + " | " + dtRescanValidationMatrix.Rows[i]["Check Description"].ToString() + " | " + dtRescanValidationMatrix.Rows[i]["Check Results"].ToString() + " | " + dtRescanValidationMatrix.Rows[i]["Advice"].ToString());
                                Logger.Info(dtRescanValidationMatrix.Rows[i]["Check Number"].ToString

() + " | " + dtRescanValidationMatrix.Rows[i]["Check Description"].ToString() + " | " + dtRescanValidationMatrix.Rows[i]["Check Results"].ToString() + " | " + dtRescanValidationMatrix.Rows[i]["Advice"].ToString());
                                // This is an exact, case-sensitive match: an advice of "No Go" or
                                // "NO GO " with a trailing space would not set the flag.
                                if (dtRescanValidationMatrix.Rows[i]["Advice"].ToString() == "NO GO")
                                {
                                    iAdviseForNO_GO = 1;
                                }
                            }

                            Logger.Info("-----------------------------------------------------------------");

                            // For example, twenty-five GO rows and one NO GO row leave the flag at
                            // 1 and give "NO GO".
                            if (iAdviseForNO_GO == 0)
                            {
                                strOverAllAdvice = "GO";
                            }
                            else
                            {
                                strOverAllAdvice = "NO GO";
                            }

                            Console.WriteLine("Final Verdict: " + strOverAllAdvice);
                            Logger.Info("Final Verdict: " + strOverAllAdvice);
                            Logger.Info("-----------------------------------------------------------------");


                            // The console also gets a bare 0 or 1 matching the exit code, so
                            // callers can read the outcome from either the output or the process
                            // return value.
                            if (strOverAllAdvice == "GO")
                            {
                                Console.WriteLine(0);
                                return 0;
                            }
                            else
                            {
                                Console.WriteLine(1);
                                return 1;
                            }
                        }
                        else
                        {
                            Console.WriteLine("No snapshot found, this extention is valid only for rescan");
                            Logger.Error("No snapshot found, this extention is valid only for rescan");
                            return 1;
                        }
                }
                else
                {
                    Console.WriteLine("No snapshot found, this extention is valid only for rescan");
                    Logger.Error("No snapshot found, this extention is valid only for rescan");
                    return 1;
                }
            }

            catch (Exception exp)
            {
                Logger.Error(exp.Message);
                return 1;
            }
        }

        /// <summary>
        /// Runs every check with the same seven arguments and returns one row per check. The
        /// RunCheck number does not match the displayed label: the "Check 1" row shows RunCheck4's
        /// result and "Check 5" shows RunCheck1's. To change what a label reports, change the row
        /// mapping below, not the call order.
        /// </summary>
        private static DataTable RunAllChecks(string strApplicationName, string

strConnectionString, string strCentralSchema, string strLocalSchema, string strMngtSchema, string CurrentVersion, string strPreviousVersion)
        {
            // A new GeneralFunctions instance is created here instead of reusing the one from
            // Main.
            GeneralFunctions objGeneralFunctions = new GeneralFunctions();
            // The checks run one after another in this order, and all of them finish before any
            // row is built. If one throws, the remaining checks do not run and the exception
            // reaches Main's catch, so no table is returned.
            string strCheckResults1 = objGeneralFunctions.RunCheck1(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults3 = objGeneralFunctions.RunCheck3(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults5 = objGeneralFunctions.RunCheck5(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults6 = objGeneralFunctions.RunCheck6(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults7 = objGeneralFunctions.RunCheck7(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults81 = objGeneralFunctions.RunCheck81(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults91 = objGeneralFunctions.RunCheck91(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults92 = objGeneralFunctions.RunCheck92(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults93 = objGeneralFunctions.RunCheck93(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults94 = objGeneralFunctions.RunCheck94(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults95 = objGeneralFunctions.RunCheck95(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults96 = objGeneralFunctions.RunCheck96(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults11 = objGeneralFunctions.RunCheck11(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults4 = objGeneralFunctions.RunCheck4(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults2 = objGeneralFunctions.RunCheck2(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults10 = objGeneralFunctions.RunCheck10(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults1Smell = objGeneralFunctions.RunCheck1Smell(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults2Smell = objGeneralFunctions.RunCheck2Smell(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults131 = objGeneralFunctions.RunCheck131(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults132 = objGeneralFunctions.RunCheck132(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults141 = objGeneralFunctions.RunCheck141(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);

            string strCheckResults151 = objGeneralFunctions.RunCheck151(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults152 = objGeneralFunctions.RunCheck152(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults153 = objGeneralFunctions.RunCheck153(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults161 = objGeneralFunctions.RunCheck161(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);
            string strCheckResults171 = objGeneralFunctions.RunCheck171(strApplicationName,

strConnectionString, strCentralSchema, strLocalSchema, strMngtSchema, CurrentVersion, strPreviousVersion);

            // Main reads the "Check Number", "Check Description", "Check Results" and "Advice"
            // columns by name, so renaming any of them breaks the printing loop there. "URL" is
            // filled in but never read by Main.
            DataTable dtAllCheckResults = new DataTable();
            dtAllCheckResults.Columns.Add("Check Number", typeof(string));
            dtAllCheckResults.Columns.Add("Check Description", typeof(string));
            dtAllCheckResults.Columns.Add("Check Results", typeof(string));
            dtAllCheckResults.Columns.Add("URL", typeof(string));
            dtAllCheckResults.Columns.Add("Advice", typeof(string));
            // This commits only the empty schema; the rows added below stay in the Added state
            // until the final AcceptChanges.
            dtAllCheckResults.AcceptChanges();

            // The same Url value goes into every row.
            string Url = "";

            // Each row's Advice is derived from that check's own result string by
            // GetDeliveryAdvicePerCheck. Only an advice exactly equal to "NO GO" affects Main's
            // final verdict.
            dtAllCheckResults.Rows.Add("Check 1", "Validation of Technology wise LOC",

strCheckResults4, Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults4));
            dtAllCheckResults.Rows.Add("Check 2", "Validation of database server name change",

strCheckResults5, Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults5));
            dtAllCheckResults.Rows.Add("Check 3", "Validation of Added or Removed Technology",

strCheckResults2, Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults2));
            dtAllCheckResults.Rows.Add("Check 4", "Validation of Technology wise LOC for No Change",

strCheckResults10, Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults10));
            dtAllCheckResults.Rows.Add("Check 5", "Validation of new Dynamic Links",

strCheckResults1, Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults1));
            dtAllCheckResults.Rows.Add("Check 6", "Validation of analysis vs dashboard",

strCheckResults3, Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults3));
            dtAllCheckResults.Rows.Add("Check 7", "Validation of added & deleted objects",

strCheckResults6, Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults6));
            dtAllCheckResults.Rows.Add("Check 8", "Validation of diagnostic stability",

strCheckResults7, Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults7));
            // The 9.1 row takes RunCheck81's result, and rows 10.1 to 10.6 take RunCheck91 to
            // RunCheck96 in order.
            dtAllCheckResults.Rows.Add("Check 9.1", "Dropped and recreated functions",

strCheckResults81, Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults81));
            dtAllCheckResults.Rows.Add("Check 10.1", "Changeability evolution", strCheckResults91,

Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults91));
            dtAllCheckResults.Rows.Add("Check 10.2", "Performance evolution", strCheckResults92,

Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults92));
            dtAllCheckResults.Rows.Add("Check 10.3", "Robustness evolution", strCheckResults93,

Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults93));
            dtAllCheckResults.Rows.Add("Check 10.4", "Security evolution", strCheckResults94, Url,

objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults94));
            dtAllCheckResults.Rows.Add("Check 10.5", "TQI evolution", strCheckResults95, Url,

objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults95));
            dtAllCheckResults.Rows.Add("Check 10.6", "Transferability evolution", strCheckResults96,

Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults96));

            // From here on, labels and methods line up by digits: 11 uses RunCheck11, 12.1 and
            // 12.2 use the two Smell checks, 13.1 uses RunCheck131, and so on up to 17.1 and
            // RunCheck171.
            dtAllCheckResults.Rows.Add("Check 11", "Reduction of empty Transaction Wide Risk Index (TWRI)", strCheckResults11, Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults11));
            dtAllCheckResults.Rows.Add("Check 12.1", "Smell Test - Artifact Coverage",

strCheckResults1Smell, Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults1Smell));
            dtAllCheckResults.Rows.Add("Check 12.2", "Smell Test - Empty Transactions",

strCheckResults2Smell, Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults2Smell));
            dtAllCheckResults.Rows.Add("Check 13.1", "Excluded object in common objects",

strCheckResults131, Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults131));

            dtAllCheckResults.Rows.Add("Check 13.2", "Excluded objects evolution",

strCheckResults132, Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults132));
            dtAllCheckResults.Rows.Add("Check 14.1", "Number of Pending alerts in DMT",

strCheckResults141, Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults141));
            dtAllCheckResults.Rows.Add("Check 15.1", "EPF Validation", strCheckResults151, Url,

objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults151));
            dtAllCheckResults.Rows.Add("Check 15.2", "Shared counter check", strCheckResults152,

Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults152));
            dtAllCheckResults.Rows.Add("Check 15.3", "Same transaction check", strCheckResults153,

Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults153));
            dtAllCheckResults.Rows.Add("Check 16.1", "Added or lost metric check",

strCheckResults161, Url, objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults161));
            dtAllCheckResults.Rows.Add("Check 17.1", "AEFP/AETP ratio", strCheckResults171, Url,

objGeneralFunctions.GetDeliveryAdvicePerCheck(strCheckResults171));
            // This marks all added rows as unchanged. The rows keep their insertion order, which
            // is the order Main prints them in.
            dtAllCheckResults.AcceptChanges();
            return dtAllCheckResults;
        }
    }
}
