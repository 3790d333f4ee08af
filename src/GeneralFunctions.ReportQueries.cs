/*
 * Builds PostgreSQL query text for reporting, runs each query through RunSelect with the caller's
 * connection string and hands back the resulting DataTable. It reads three kinds of data: task-log
 * timings from a management schema, data-function lists and COBOL endpoint usage from a local
 * schema, and function-point metrics and changed objects from a central schema. Local and central
 * objects are matched through dss_translation_table, whose object_id is the central id and
 * site_object_id the local one. Most queries begin with a set search_path statement so that
 * unqualified table names resolve in the chosen schema, and tables in other schemas get the
 * passed-in schema name as a prefix. Queries tied to a version look up the snapshot by name using
 * EscapeLiteral, while the others take the highest snapshot_id. None of these methods reads or
 * writes fields of the class directly.
 */
using System;
using System.Linq;
using log4net;
using log4net.Config;
using System.Data;
using System.Security.Cryptography;
using Npgsql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;



    public partial class GeneralFunctions
    {

        /// <summary>
        /// Measures how long the latest runs of three kinds of task took, using the task log in the
        /// management schema: analysis, the step that sets a version as current, and snapshot
        /// creation. Each query joins TASKLOG_HISTORY to the task labels and log-type descriptions,
        /// picks rows with LIKE patterns, and subtracts a start time from an end time. The three
        /// tables are fetched one after another on the same connection string.
        /// </summary>
        public void RecordStatsForCurrentRun(string strCurrVersion, string strLocalSchema, string strCentralSchema, string strMngtSchema, string strConnectionstring, string strAppName)
        {
            // A and B are aggregates without GROUP BY, so each yields exactly one row and their
            // cross join gives one row. If no history matches, max is NULL and the result is NULL.
            // The latest start and the latest end are taken independently of each other. The
            // pattern '%end%' accepts any description containing "end". to_char formats the
            // interval, so 1 day 2 h 3 min 4 s becomes '01 02:03:04'.
            string analysisTime = "set search_path = " + strMngtSchema + "; select to_char(B.end_time - A.start_time, 'DD HH24:mi:ss') from " +
 " (select " +
 " max(th.LOG_DATE) as start_time " +
 " from TASKLOG_HISTORY th " +
 " left join TASKLOG_TASKS tt on tt.TASK_ID = th.TASK_ID " +
 " left join TASKLOG_TYPE_DESCRIPTIONS ttd on ttd.TYPE_ID = th.LOG_TYPE_ID " +
 " WHERE " +
 " tt.TASK_LABEL like '%Run analysis for%' " +
 " AND ttd.TYPE_DESCRIPTION like '%start%' ) A, " +
 " (select " +
 " max(th.LOG_DATE) as end_time " +
 " from TASKLOG_HISTORY th " +
 " left join TASKLOG_TASKS tt on tt.TASK_ID = th.TASK_ID " +
 " left join TASKLOG_TYPE_DESCRIPTIONS ttd on ttd.TYPE_ID = th.LOG_TYPE_ID " +
 " WHERE " +
 " tt.TASK_LABEL like '%Run analysis for%' " +
 " AND ttd.TYPE_DESCRIPTION like '%end%' ) B ";
            // dtAnalysisTime holds a single row with a single text column in the DD HH24:mi:ss
            // form built above.
            DataTable dtAnalysisTime = RunSelect(analysisTime, strConnectionstring);



            // Same shape as the analysis query, but the task label must match one of two labels
            // for setting a current version. The start description must end in 'start', since
            // there is no trailing wildcard. The end description must contain 'end with success or
            // warning', so only successful or warning endings count as the end.
            string scanTime = "set search_path = " + strMngtSchema + "; select to_char(B.end_time - A.start_time, 'DD HH24:mi:ss') from " +
 " (select " +
 "max(th.LOG_DATE) as start_time " +
 "from TASKLOG_HISTORY th " +
 "left join TASKLOG_TASKS tt on tt.TASK_ID = th.TASK_ID " +
 "left join TASKLOG_TYPE_DESCRIPTIONS ttd on ttd.TYPE_ID = th.LOG_TYPE_ID " +
 "WHERE " +
 "(tt.TASK_LABEL like '%Accept Delivery and use it as current version%' OR " +
 " tt.TASK_LABEL like '%Set an existing generated version as current version of an application%') " +
 "AND ttd.TYPE_DESCRIPTION like '%start' ) A, " +
 "(select " +
 " max(th.LOG_DATE) as end_time " +
 "from TASKLOG_HISTORY th " +
 "left join TASKLOG_TASKS tt on tt.TASK_ID = th.TASK_ID " +
 "left join TASKLOG_TYPE_DESCRIPTIONS ttd on ttd.TYPE_ID = th.LOG_TYPE_ID " +
 "WHERE " +
 "(tt.TASK_LABEL like '%Accept Delivery and use it as current version%' OR " +
 " tt.TASK_LABEL like '%Set an existing generated version as current version of an application%') " +
 "AND ttd.TYPE_DESCRIPTION like '%end with success or warning%' ) B ";
            // dtScanTime has the same single-row, single-column text layout as dtAnalysisTime.
            DataTable dtScanTime = RunSelect(scanTime, strConnectionstring);


            // Returns minutes as a number: extract(epoch) gives seconds, so 90 seconds yields 1.5.
            // The start time A comes from a CASE. If the latest 'Generate a Snapshot' start is
            // later than the latest 'Take a snapshot' start, that generate start is used.
            // Otherwise, if the latest successful analysis end is later than the latest successful
            // take-snapshot end, or earlier than the take-snapshot start, the take-snapshot start
            // is used. Failing both, the analysis end is used. Each max inside A is wrapped in
            // coalesce, so the comparisons receive a value even when a task has no log rows.
            string serverpull = "set search_path = " + strMngtSchema + ";   select extract (epoch from (B.end_time - A.start_time))/60 from " +
     "     (select " +
     "      CASE " +
     "      WHEN " +
     "      ( " +
     "       (select coalesce(max(th.LOG_DATE), TO_TIMESTAMP ('0000-00-00 00:00:00','YYYY-MM-DD HH24:MI:SS')) as start_time from " +
     "       TASKLOG_HISTORY th " +
     "       left join TASKLOG_TASKS tt on tt.TASK_ID = th.TASK_ID " +
     "       left join TASKLOG_TYPE_DESCRIPTIONS ttd on ttd.TYPE_ID = th.LOG_TYPE_ID " +
     "      WHERE tt.TASK_LABEL like '%Generate a Snapshot for a given Application%' AND ttd.TYPE_DESCRIPTION like '%start') " +
     "      > " +
     "      (select coalesce(max(th.LOG_DATE), TO_TIMESTAMP ('0000-00-00 00:00:00','YYYY-MM-DD HH24:MI:SS')) as start_time from " +
     "       TASKLOG_HISTORY th " +
     "       left join TASKLOG_TASKS tt on tt.TASK_ID = th.TASK_ID " +
     "       left join TASKLOG_TYPE_DESCRIPTIONS ttd on ttd.TYPE_ID = th.LOG_TYPE_ID " +
     "       WHERE tt.TASK_LABEL like '%Take a snapshot of the application%' AND ttd.TYPE_DESCRIPTION like '%start') " +
     "      ) " +
     "      THEN " +
     "      (select coalesce(max(th.LOG_DATE), TO_TIMESTAMP ('0000-00-00 00:00:00','YYYY-MM-DD HH24:MI:SS')) as start_time " +
     "       from TASKLOG_HISTORY th " +
     "       left join TASKLOG_TASKS tt on tt.TASK_ID = th.TASK_ID " +
     "       left join TASKLOG_TYPE_DESCRIPTIONS ttd on ttd.TYPE_ID = th.LOG_TYPE_ID " +
     "      WHERE tt.TASK_LABEL like '%Generate a Snapshot for a given Application%' AND ttd.TYPE_DESCRIPTION like '%start') " +
     "      WHEN " +
     "     ( " +
     "      (select coalesce(max(th.LOG_DATE), TO_TIMESTAMP ('0000-00-00 00:00:00','YYYY-MM-DD HH24:MI:SS')) as start_time from " +
     "       TASKLOG_HISTORY th " +
     "       left join TASKLOG_TASKS tt on tt.TASK_ID = th.TASK_ID " +
     "       left join TASKLOG_TYPE_DESCRIPTIONS ttd on ttd.TYPE_ID = th.LOG_TYPE_ID " +
     "       WHERE tt.TASK_LABEL like '%Run analysis for %' AND ttd.TYPE_DESCRIPTION like '%end with success or warning') " +
     "      > " +
     "      (select coalesce(max(th.LOG_DATE), TO_TIMESTAMP ('0000-00-00 00:00:00','YYYY-MM-DD HH24:MI:SS')) as start_time from " +
     "       TASKLOG_HISTORY th " +
     "       left join TASKLOG_TASKS tt on tt.TASK_ID = th.TASK_ID " +
     "       left join TASKLOG_TYPE_DESCRIPTIONS ttd on ttd.TYPE_ID = th.LOG_TYPE_ID " +
     "      WHERE tt.TASK_LABEL like '%Take a snapshot of the application%' AND ttd.TYPE_DESCRIPTION like '%end with success or warning') " +
     "      ) " +
     "      THEN " +
     "      (select coalesce(max(th.LOG_DATE), TO_TIMESTAMP ('0000-00-00 00:00:00','YYYY-MM-DD HH24:MI:SS')) as start_time " +
     "       from TASKLOG_HISTORY th " +
     "       left join TASKLOG_TASKS tt on tt.TASK_ID = th.TASK_ID " +
     "       left join TASKLOG_TYPE_DESCRIPTIONS ttd on ttd.TYPE_ID = th.LOG_TYPE_ID " +
     "       WHERE tt.TASK_LABEL like '%Take a snapshot of the application%' AND ttd.TYPE_DESCRIPTION like '%start') " +
     "      WHEN  " +
     "      ( " +
     "      (select coalesce(max(th.LOG_DATE), TO_TIMESTAMP ('0000-00-00 00:00:00','YYYY-MM-DD HH24:MI:SS')) as start_time from " +
     "       TASKLOG_HISTORY th " +
     "       left join TASKLOG_TASKS tt on tt.TASK_ID = th.TASK_ID " +
     "       left join TASKLOG_TYPE_DESCRIPTIONS ttd on ttd.TYPE_ID = th.LOG_TYPE_ID " +
     "       WHERE tt.TASK_LABEL like '%Run analysis for %' AND ttd.TYPE_DESCRIPTION like '%end with success or warning') " +
     "      < " +
     "      (select coalesce(max(th.LOG_DATE), TO_TIMESTAMP ('0000-00-00 00:00:00','YYYY-MM-DD HH24:MI:SS')) as start_time from " +
     "       TASKLOG_HISTORY th " +
     "       left join TASKLOG_TASKS tt on tt.TASK_ID = th.TASK_ID " +
     "       left join TASKLOG_TYPE_DESCRIPTIONS ttd on ttd.TYPE_ID = th.LOG_TYPE_ID " +
     "       WHERE tt.TASK_LABEL like '%Take a snapshot of the application%' AND ttd.TYPE_DESCRIPTION like '%start') " +
     "      ) " +
     "      THEN " +
     "      (select coalesce(max(th.LOG_DATE), TO_TIMESTAMP ('0000-00-00 00:00:00','YYYY-MM-DD HH24:MI:SS')) as start_time " +
     "       from TASKLOG_HISTORY th " +
     "       left join TASKLOG_TASKS tt on tt.TASK_ID = th.TASK_ID " +
     "       left join TASKLOG_TYPE_DESCRIPTIONS ttd on ttd.TYPE_ID = th.LOG_TYPE_ID " +
     "       WHERE tt.TASK_LABEL like '%Take a snapshot of the application%' AND ttd.TYPE_DESCRIPTION like '%start') " +
     "      ELSE " +
     "      (select coalesce(max(th.LOG_DATE), TO_TIMESTAMP ('0000-00-00 00:00:00','YYYY-MM-DD HH24:MI:SS')) as start_time " +
     "       from TASKLOG_HISTORY th " +
     "       left join TASKLOG_TASKS tt on tt.TASK_ID = th.TASK_ID " +
     "       left join TASKLOG_TYPE_DESCRIPTIONS ttd on ttd.TYPE_ID = th.LOG_TYPE_ID " +
     "       WHERE tt.TASK_LABEL like '%Run analysis for %' AND ttd.TYPE_DESCRIPTION like '%end with success or warning') " +
     "      END AS START_TIME ) A, " +
     "      (select CASE ( " +
     "      (select coalesce(max(th.LOG_DATE), TO_TIMESTAMP ('0000-00-00 00:00:00','YYYY-MM-DD HH24:MI:SS')) as start_time from " +
     "       TASKLOG_HISTORY th " +
     "       left join TASKLOG_TASKS tt on tt.TASK_ID = th.TASK_ID " +
     "       left join TASKLOG_TYPE_DESCRIPTIONS ttd on ttd.TYPE_ID = th.LOG_TYPE_ID " +
     "       WHERE tt.TASK_LABEL like '%Generate a Snapshot for a given Application%' AND ttd.TYPE_DESCRIPTION like '%start') " +
     "      > " +
     "      (select coalesce(max(th.LOG_DATE), TO_TIMESTAMP ('0000-00-00 00:00:00','YYYY-MM-DD HH24:MI:SS')) as start_time from " +
     "       TASKLOG_HISTORY th " +
     "       left join TASKLOG_TASKS tt on tt.TASK_ID = th.TASK_ID " +
     "       left join TASKLOG_TYPE_DESCRIPTIONS ttd on ttd.TYPE_ID = th.LOG_TYPE_ID " +
     "       WHERE tt.TASK_LABEL like '%Take a snapshot of the application%' AND ttd.TYPE_DESCRIPTION like '%start') " +
     "      ) " +
     "      WHEN TRUE " +
     "      THEN " +
     "      (select max(th.LOG_DATE) as start_time " +
     "       from TASKLOG_HISTORY th " +
     "       left join TASKLOG_TASKS tt on tt.TASK_ID = th.TASK_ID " +
     "       left join TASKLOG_TYPE_DESCRIPTIONS ttd on ttd.TYPE_ID = th.LOG_TYPE_ID " +
     "       WHERE tt.TASK_LABEL like '%Generate a Snapshot for a given Application%' AND ttd.TYPE_DESCRIPTION like '%end with success or warning%') " +
     "      ELSE " +
     "      (select max(th.LOG_DATE) as start_time " +
     "       from TASKLOG_HISTORY th " +
     "       left join TASKLOG_TASKS tt on tt.TASK_ID = th.TASK_ID " +
     "       left join TASKLOG_TYPE_DESCRIPTIONS ttd on ttd.TYPE_ID = th.LOG_TYPE_ID " +
     "       WHERE tt.TASK_LABEL like '%Take a snapshot of the application%' AND ttd.TYPE_DESCRIPTION like '%end with success or warning%') " +
     "       END AS END_TIME) B   ";
            // The end time B repeats the first comparison of A. When the generate start is later,
            // B is the latest successful end of 'Generate a Snapshot'; otherwise it is the latest
            // successful end of 'Take a snapshot'. These maxima are not coalesced, so when no such
            // row exists B is NULL and the minutes value is NULL.
            DataTable dtServerTime = RunSelect(serverpull, strConnectionstring);


            if (dtAnalysisTime != null && dtScanTime != null && dtServerTime != null)
            {
                if (dtAnalysisTime.Rows.Count > 0 && dtScanTime.Rows.Count > 0 && dtServerTime.Rows.Count > 0)
                {
                }
            }

        }

        /// <summary>
        /// Lists the data functions of the local schema with their object names, DET and RET
        /// counts, default and overridden ILF/EIF type, default and overridden FP value, and a
        /// status label derived from cal_flags. The join to the management schema's
        /// cms_portf_application keeps only data functions whose appli_id matches an application
        /// object_id.
        /// </summary>
        public DataTable GetDataFunctionListNew(string strMngtSchema, string strLocalSchema, string strConnectionstring)
        {

            // A CASE without ELSE yields NULL for any isinternal, user_isinternal or cal_flags
            // value not listed; for example, cal_flags 6 gives a NULL Status. order by 9 refers to
            // the ninth output column, OverwriteType. Ascending order therefore puts EIF before
            // ILF, and because PostgreSQL sorts NULLs last in ascending order, rows without an
            // override come at the end.
            string strQuery = "set search_path = " + strLocalSchema + ";  select   " +
 "  " +
 "	cob.object_name as \"DATA FUNCTION NAME\", " +
 "	 " +
 "	dtf.object_id as \"TX ID\",  " +
 "	dtf.maintable_id as \"LOCAL ID\",   " +
 "	 " +
 "	cob.object_fullname as \"TX FULL NAME\", " +
 "	cob.object_type_str as \"TX OBJECT TYPE\", " +
 "	dtf.DET as DET, " +
 "	dtf.RET as RET, " +
 "	 " +
 "	case dtf.isinternal " +
 "		when 0 then 'EIF' " +
 "		when 1 then 'ILF'  " +
 "	END as DefaultType, " +
 " " +
 "	case dtf.user_isinternal " +
 "		when 0 then 'EIF' " +
 "		when 1 then 'ILF' " +
 "		END as OverwriteType,  " +
 "	 " +
 "	dtf.ilf_ex as DefaultFPValue, " +
 "	dtf.user_fp_value as OverwriteFPValue,  " +
 "	 " +
 "	case dtf.cal_flags   " +
 "		when 0   then 'STD' when 2 then 'Root' " +
 "		when 4   then 'Child' when 4 then 'Child'    " +
 "		when 8   then 'Deleted'  " +
 "		when 10  then 'Root and Deleted'   " +
 "		when 128 then 'Ignored' " +
 "		when 136 then 'Deleted' " +
 "		when 138 then 'Child and Deleted' " +
 "		when 256 then 'Ignored' " +
 "		when 258 then 'Root and Ignored' " +
 "		when 260 then 'Child and Ignored' " +
 "		when 262 then 'Child and Ignored' " +
 "		END as Status  " +
 "from  " +
 " " +
 "	dss_datafunction dtf, " +
 "	cdt_objects cob, " +
 "	" + strMngtSchema + ".cms_portf_application app " +
 " " +
 "where  " +
 "	dtf.maintable_id = cob.object_id  " +
 "	and dtf.appli_id = app.object_id " +
 "order by 9 ASC;";
            // Quoted aliases such as "DATA FUNCTION NAME" and "TX ID" keep their spelling as
            // DataTable column names. Unquoted ones such as DefaultType or Status come back from
            // PostgreSQL in lower case.
            DataTable dt = RunSelect(strQuery, strConnectionstring);


            return dt;
        }
        /// <summary>
        /// Returns the same columns as GetDataFunctionListNew but without the application join, so
        /// every data function with a matching cdt_objects row is returned. Part of its cal_flags
        /// mapping differs: here 128 gives 'Deleted', 136 'Root and Deleted', 256 'Root and
        /// Ignored' and 258 'Child and Ignored'. Values 260 and 262 fall through to NULL.
        /// </summary>
        public DataTable GetDataFunctionList(string strLocalSchema, string strConnectionstring)
        {

            string strQuery = "set search_path = " + strLocalSchema + ";  select cob.object_name as \"DATA FUNCTION NAME\",  dtf.object_id as \"TX ID\", dtf.maintable_id as \"LOCAL ID\",   cob.object_fullname as \"TX FULL NAME\", cob.object_type_str as \"TX OBJECT TYPE\",dtf.DET as DET, dtf.RET as RET,  case dtf.isinternal when 0 then 'EIF' when 1 then 'ILF'   END as DefaultType,  case dtf.user_isinternal when 0 then 'EIF' when 1 then 'ILF' END as OverwriteType,  dtf.ilf_ex as DefaultFPValue,dtf.user_fp_value as OverwriteFPValue,   case dtf.cal_flags when 0 then 'STD' when 2 then 'Root' when 4 then 'Child' when 4 then 'Child' when 8 then 'Deleted' when 10 then 'Root and Deleted'  when 128   then 'Deleted' when 136 then 'Root and Deleted' when 138 then 'Child and Deleted' when 256 then 'Root and Ignored'    when 258 then 'Child and Ignored' END as Status    from dss_datafunction dtf, cdt_objects cob where dtf.maintable_id = cob.object_id  order by 9 ASC;";
            DataTable dt = RunSelect(strQuery, strConnectionstring);


            return dt;
        }
        /// <summary>
        /// For each object called from dss_transactiondetails as a child of type 5, 6 or 7, counts
        /// how many detail rows reference it. Only objects whose type string contains "cobol
        /// program" are kept, in any letter case, because lower() is applied before the LIKE.
        /// </summary>
        public DataTable ListOfEndPoints(string strLocalSchema, string strConnectionstring, string strCurrVersion, string strPrevVersion)
        {
            // count(1) is the row count of each group, returned as used. group by 2,3,4,5,6 groups
            // by child_id and the object's name, full name, type and language, and order by 4
            // sorts by object_fullname. A child referenced from two detail rows, for example by
            // two transactions, gives used = 2.
            string strQuery = "set search_path = " + strLocalSchema + "; select count(1) as used, dtd.child_id, obj.object_name, obj.object_fullname, " +
                " obj.object_type_str, obj.object_language_name from dss_transactiondetails dtd, cdt_objects obj " +
                " where dtd.childtype in (5, 6 ,7) and dtd.child_id = obj.object_id and lower(object_type_str) like '%cobol program%' group by 2,3,4,5,6 " +
                " order by 4;";
            DataTable dt = RunSelect(strQuery, strConnectionstring);


            return dt;
        }
        /// <summary>
        /// Returns the metric results for objects of type 30001 or 30002 in the snapshot named
        /// strCurrVersion. It produces one row per object reached from them through link types
        /// 11000 or 11002, with that object's central and local ids. Each row also carries a parent
        /// program name looked up in the local schema's csv_file_objects.
        /// </summary>
        public DataTable GetEFPTransactionsNewest(string strCentralSchema, string strLocalSchema ,string strConnectionstring, string strCurrVersion, string strPrevVersion)
        {
            // Metric ids map to labels; for example, 10312 gives 'Txn Modified', and DISTINCT
            // drops identical rows produced by the joins. For full names containing COBOL_NEST,
            // the parent name is the fourth underscore-separated part of the file path with .COB
            // and .CPY removed, so 'A_B_C_PAY01.COB' gives 'PAY01'. Java Method and Java Class
            // objects get the whole file path, and everything else gets 'N/A'. Each scalar
            // subquery must find at most one row, or PostgreSQL raises an error. An unknown
            // snapshot name matches no rows.
            string strQuery = "set search_path = " + strCentralSchema + "; select " +
                                    "	distinct case " +
                                    "		when t1.metric_id = 10302 then 'Txn Added' " +
                                    "		when t1.metric_id = 10312 then 'Txn Modified' " +
                                    "		when t1.metric_id = 10322 then 'Txn Deleted' " +
                                    "		when t1.metric_id = 10301 then 'Data Added' " +
                                    "		when t1.metric_id = 10311 then 'Data Modified'  " +
                                    "		when t1.metric_id = 10321 then 'Data Deleted' " +
                                    "		end \"TX TYPE\",  " +
                                    "	t2.object_id as \"TX ID\", " +
                                    "	t2.object_name as \"TX NAME\", " +
                                "	metric_num_value as \"FP VALUE\" , " +
                                "	t5.object_id as \"CENTRAL ID\", " +
                                "	t7.site_object_id as \"LOCAL_ID\", " +
                                "	t5.object_full_name , " +
                                "	case " +
                                "		when t5.object_full_name like '%COBOL_NEST%' then (select replace(replace(split_part(t21.file_path, '_', 4), '.COB', ''), '.CPY', '') " +
                                "from " + strLocalSchema + ".csv_file_objects t21 where t7.site_object_id = t21.object_id) " +
                                    "		when t6.object_type_name in ('Java Method', 'Java Class') then (select t10.file_path from " + strLocalSchema + ".csv_file_objects t10 where t7.site_object_id = t10.object_id)  " +
                                    "		else 'N/A' " +
                                    "	end as parent_program_name, " +
                                    "	t6.object_type_name " +
                                    "from   " +
                                    "	dss_metric_results t1,    " +
                                    "	dss_objects t2,     " +
                                    "	dss_metric_types t3,    " +
                                    "	dss_link_info t4,    " +
                                    "	dss_objects t5,    " +
                                    "	dss_object_types t6 " +
                                    "	, dss_translation_table t7 " +
                                    "where  " +
                                    "	t1.object_id = t2.object_id      " +
                                    "	and t2.object_type_id in (30001,30002)     " +
                                  "	and t1.snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name  = '" + EscapeLiteral(strCurrVersion) + "')     " +
                                    "	and t1.metric_id = t3.metric_id    " +
                                    "	and t1.metric_id in (10302,10312,10322,10301,10311,10321)      " +
                                    "	and t2.object_id = t4.previous_object_id    " +
                                    "	and t4.link_type_id in (11000, 11002)        " +
                                    "	and t4.next_object_id = t5.object_id          " +
                                    "	and t5.object_type_id = t6.object_type_id    " +
                                    "	and t5.object_id = t7.object_id   ";
            // Unquoted columns such as object_full_name, parent_program_name and object_type_name
            // keep their lower-case names in the returned table.
            DataTable dt = RunSelect(strQuery, strConnectionstring);


            return dt;
        }
        /// <summary>
        /// Returns the same rows as GetEFPTransactionsNewest without the parent program column. The
        /// rows come from the snapshot with the highest snapshot_id rather than from one chosen by
        /// name.
        /// </summary>
        public DataTable GetEFPTransactionsNew(string strCentralSchema, string strConnectionstring)
        {
            // The \n characters only split the SQL text into lines; PostgreSQL treats them as
            // whitespace. If dss_snapshots is empty, max(snapshot_id) is NULL, the equality never
            // holds and the table comes back with no rows.
            string strQuery = "set search_path = " + strCentralSchema + "; select distinct case when t1.metric_id = 10302 then 'Txn Added'  " +
                        "     when t1.metric_id = 10312 then 'Txn Modified' " +
                        "                when t1.metric_id = 10322 then 'Txn Deleted' " +
                        "                            when t1.metric_id = 10301 then 'Data Added' " +
                        "                                       when t1.metric_id = 10311 then 'Data Modified'  " +
                        "                             " +
                        "                                               when t1.metric_id = 10321 then 'Data Deleted'  " +
                        "      end as \"TX TYPE\",   \n" +
                        "       t2.object_id as \"TX ID\", t2.object_name as \"TX NAME\",  metric_num_value as \"FP VALUE\" , t5.object_id as \"CENTRAL ID\", t7.site_object_id as \"LOCAL_ID\", t5.object_full_name , t6.object_type_name  \n" +
                        "   from \n" +
                        "   dss_metric_results t1,    \n" +
                        "   dss_objects t2,     \n" +
                        "   dss_metric_types t3,    \n" +
                        "   dss_link_info t4,    \n" +
                        "   dss_objects t5, \n" +
                        "   dss_object_types t6 \n" +
                        "   , dss_translation_table t7 \n" +
                        " where t1.object_id = t2.object_id     \n" +
                        " and t2.object_type_id in (30001,30002)       \n" +
                        " and t1.snapshot_id = (select max(snapshot_id) from dss_snapshots)     " +
                        " and t1.metric_id = t3.metric_id    \n" +
                        " and t1.metric_id in (10302,10312,10322,10301,10311,10321)      \n" +
                        " and t2.object_id = t4.previous_object_id    \n" +
                        " and t4.link_type_id in (11000, 11002)        \n" +
                        " and t4.next_object_id = t5.object_id          \n" +
                        " and t5.object_type_id = t6.object_type_id   \n" +
                        " and t5.object_id = t7.object_id  ";

            DataTable dt = RunSelect(strQuery, strConnectionstring);


            return dt;
        }


        /// <summary>
        /// A variant that returns unaliased columns, including the raw metric_id next to its label,
        /// and the transaction's own full name and type id. It does not join dss_translation_table,
        /// so no local id is returned, and linked objects without a translation row are still kept.
        /// </summary>
        public DataTable GetEFPTransactions(string strCentralSchema, string strConnectionstring)
        {
            // The label column has no alias, so PostgreSQL names it case. As in
            // GetEFPTransactionsNew, only the snapshot with the highest snapshot_id is read.
            string strQuery = "set search_path = " + strCentralSchema + "; select distinct " +
                                    "t1.metric_id,  " +
                                    "     case when t1.metric_id = 10302 then 'Txn Added'  " +
                                    "     when t1.metric_id = 10312 then 'Txn Modified' " +
                                    "     when t1.metric_id = 10322 then 'Txn Deleted' " +
                                    "     when t1.metric_id = 10301 then 'Data Added' " +
                                    "     when t1.metric_id = 10311 then 'Data Modified'  " +
                                    "     when t1.metric_id = 10321 then 'Data Deleted'  " +
                                    "end, " +
                                    "t2.object_id, t2.object_name, t2.object_full_name, t2.object_type_id, metric_num_value, t5.object_id, t5.object_full_name, t6.object_type_name  " +
                                "from  " +
                                "dss_metric_results t1,     " +
                                "dss_objects t2,      " +
                                "dss_metric_types t3,     " +
                                "dss_link_info t4,     " +
                                "dss_objects t5,      " +
                                "dss_object_types t6 " +
                                "where " +
                                "t1.object_id = t2.object_id   " +
                                "and t2.object_type_id in (30001,30002)   " +
                                "and t1.snapshot_id = (select max(snapshot_id) from dss_snapshots)     " +
                                "and t1.metric_id = t3.metric_id    " +
                                "and t1.metric_id in (10302,10312,10322,10301,10311,10321)     " +
                                "and t2.object_id = t4.previous_object_id    " +
                                "and t4.link_type_id in (11000, 11002)    " +
                                "and t4.next_object_id = t5.object_id  " +
                                "and t5.object_type_id = t6.object_type_id ";
            DataTable dt = RunSelect(strQuery, strConnectionstring);


            return dt;
        }

        /// <summary>
        /// Lists objects with change type 1, 2 or 3 in the snapshot named strCurrVersion. They are
        /// reached from the module links of object 3 through DSS_LINKS of link type 3. Each row
        /// gives the central and local ids, full name, type, a change label and a usage count from
        /// the local schema. The central tables are unqualified and resolve through search_path,
        /// while the local tables carry the strLocalSchema prefix.
        /// </summary>
        public DataTable GetChangedArtifacts(string strCentralSchema, string strLocalSchema, string strConnectionstring, string strCurrVersion, string strPrevVersion)
        {
            // The unaliased count subquery is correlated on cs1.object_id. It follows the
            // translation table from the central id to the local site id and counts the local
            // dss_transactiondetails rows that have this object as child and whose transaction's
            // form_id matches a cdt_objects row. It gives 0 when there are none. The change types
            // map 1 to Added, 2 to Deleted and 3 to Modified, and the CHANGE_TYPE filter keeps
            // only those three, so the label is never NULL.
            string strQuery = "set search_path = " + strCentralSchema + "; select" +
                                    " distinct cs1.object_id as \"CENTRAL ID\" , t7.site_object_id as \"LOCAL_ID\", o.object_full_name, ot.object_type_name,  " +
                                    "case when cs1.change_type  = 1 then 'Added' " +
                                    "                when cs1.change_type  = 2 then 'Deleted'  " +
                                    "                when cs1.change_type  = 3 then 'Modified'    " +
                                    "  end  ," +
                                        "              (select count(objc.object_id) " +
                                    "              from  "+ strLocalSchema + ".dss_transaction dt, "+ strLocalSchema + ".CDT_OBJECTS objt  " +
                                    "                  ,"+ strLocalSchema + ".dss_transactiondetails dtd, "+ strLocalSchema + ".cdt_objects objc  " +
                                        "                  , " + strCentralSchema + ".dss_translation_table cid " +
                                    "   where  dt.form_id = objt.object_id                                  " +
                                "   and dtd.object_id = dt.object_id " +
                                "   and dtd.child_id = objc.object_id " +
                                "   and objc.object_id = cid.site_object_id " +
                                "   and cs1.object_id = cid.object_id " +
                                "  )  " +
                                    " from  " +
                                    "" +
                                    " ADGV_COST_STATUSES cs1,    " +
                                    " DSS_LINKS l,  " +
                                    "  DSS_MODULE_LINKS m, " +
                                    "" +
                                    "                            DSS_OBJECTS o, dss_object_types ot, dss_translation_table t7   " +
                                    " where " +
                                    " " +
                                    " " +
                                    "  m.OBJECT_ID = 3  " +
                                    "" +
                                    "   AND m.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strCurrVersion) + "') " +
                                    "" +
                                    "   " +
                                    "   AND cs1.object_id = o.object_id  " +
                                    "" +
                                    "              " +
                                    "" +
                                    "AND l.PREVIOUS_OBJECT_ID = m.MODULE_ID " +
                                    " " +
                                    " " +
                                    " " +
                                    " " +
                                    "" +
                                    "AND l.LINK_TYPE_ID = 3  " +
                                    " " +
                                    " " +
                                    "  " +
                                    "    " +
                                    "" +
                                    "" +
                                    "     AND cs1.OBJECT_ID = l.NEXT_OBJECT_ID " +
                                    "  " +
                                    "" +
                                    " " +
                                    "" +
                                    " AND cs1.SNAPSHOT_ID = (select snapshot_id from dss_snapshots where snapshot_name = '" + EscapeLiteral(strCurrVersion) + "') " +
                                    "" +
                                    "" +
                                    "" +
                                    "   " +
                                    "" +
                                    " and o.object_type_id = ot.object_type_id   " +
                                    "     " +
                                    "" +
                                    " AND cs1.CHANGE_TYPE IN(1,2,3)" +
                                    "and cs1.object_id = t7.object_id " +
                                    " " +
                                    "";
            DataTable dt = RunSelect(strQuery, strConnectionstring);


            return dt;
        }

        /// <summary>
        /// Produces the same change-type listing as GetChangedArtifacts, but for the snapshot with
        /// the highest snapshot_id. It adds an IN TX or NOT IN TX flag and Share_Counter. The query
        /// sets no search_path, so the unqualified central tables resolve through the session's
        /// current search path; only the local tables and the translation table carry schema
        /// prefixes.
        /// </summary>
        public DataTable GetModifiedObjects(string strCentralSchema, string strLocalSchema, string strConnectionstring)
        {
            // Both CASE subqueries are correlated on cs1.object_id. IN holds exactly when at least
            // one local transaction-detail row maps to the object, and NOT IN holds when none
            // does. Share_Counter counts those same rows, so 'IN TX' always comes with a counter
            // of 1 or more and 'NOT IN TX' with 0.
            string strQuery = "select distinct cs1.object_id, o.object_name, o.object_full_name, ot.object_type_name, " +
            "(case  " +
            " when cs1.change_type = 1 then 'ADDED' " +
            " when cs1.change_type = 2 then 'DELETED' " +
            " when cs1.change_type = 3 then 'MODIFIED' end) as ADM , case when cs1.object_id in " +
            " ( " +
            " select cid.object_id  " +
            " from  "+ strLocalSchema + ".dss_transaction dt, "+ strLocalSchema + ".CDT_OBJECTS objt  " +
            "    ,"+ strLocalSchema + ".dss_transactiondetails dtd, "+ strLocalSchema + ".cdt_objects objc " +
            "    , "+ strCentralSchema + ".dss_translation_table cid where dt.form_id = objt.object_id " +
            "    and dtd.object_id = dt.object_id " +
            "and dtd.child_id = objc.object_id " +
            "and objc.object_id = cid.site_object_id " +
            "and cs1.object_id = cid.object_id  " +
            " ) then 'IN TX' " +
            "when cs1.object_id not in ( " +
            " select cid.object_id from  "+ strLocalSchema + ".dss_transaction dt, " + strLocalSchema + ".CDT_OBJECTS objt  " +
            "   ,"+ strLocalSchema + ".dss_transactiondetails dtd, "+ strLocalSchema + ".cdt_objects objc " +
            "   , "+ strCentralSchema + ".dss_translation_table cid where dt.form_id = objt.object_id " + "" +
            "and dtd.object_id = dt.object_id  " +
            "and dtd.child_id = objc.object_id " +
            "and objc.object_id = cid.site_object_id " +
            "and cs1.object_id = cid.object_id " +
            ") then 'NOT IN TX'  " +
            " end    " +
            ",  " +
            "  (select count(objc.object_id)" +
            " from  "+ strLocalSchema + ".dss_transaction dt, "+ strLocalSchema + ".CDT_OBJECTS objt  " +
            "   ,"+ strLocalSchema + ".dss_transactiondetails dtd, "+ strLocalSchema + ".cdt_objects objc " +
            "   , "+ strCentralSchema + ".dss_translation_table cid where dt.form_id = objt.object_id " + "" +
            "and dtd.object_id = dt.object_id  " +
            "  and dtd.child_id = objc.object_id " +
            "and objc.object_id = cid.site_object_id " +
            "and cs1.object_id = cid.object_id) as Share_Counter " +
            "from  " +
            "ADGV_COST_STATUSES cs1,  " +
            "DSS_LINKS l,  " +
            "DSS_MODULE_LINKS m,  DSS_OBJECTS o, dss_object_types ot " +
            "where m.OBJECT_ID = 3  " +
            "  AND m.SNAPSHOT_ID = (select max(snapshot_id) from dss_snapshots) " +
            "AND cs1.object_id = o.object_id " +
            " AND l.PREVIOUS_OBJECT_ID = m.MODULE_ID  " +
            " AND l.LINK_TYPE_ID = 3 " +
            " AND cs1.OBJECT_ID = l.NEXT_OBJECT_ID " +
            "AND cs1.SNAPSHOT_ID = (select max(snapshot_id) from dss_snapshots)  " +
            "and o.object_type_id = ot.object_type_id AND cs1.CHANGE_TYPE IN(1, 2, 3) ";

            DataTable dt = RunSelect(strQuery, strConnectionstring);
            return dt;

        }

        /// <summary>
        /// For changed Java Method and Cobol Program objects in the snapshot named strCurrVersion,
        /// finds each containing parent. The changed object's central id is translated to its local
        /// id, ctt_object_parents gives the local parent, and the parent is translated back to its
        /// central id through a second translation-table alias. Every table carries an explicit
        /// schema prefix, since no search_path is set.
        /// </summary>
        public DataTable GetChangedContainers(string strCentralSchema, string strLocalSchema, string strConnectionstring, string strCurrVersion, string strPrevVersion)
        {
            // TX ID is the changed object's central id, and CENTRAL ID is the container's central
            // id. order by 2 sorts by the container id, so changes inside the same container come
            // out together. An object with two parents produces two rows. The container's full
            // name and type come from the local cdt_objects. sharedCount and IN TRANSACTION are
            // derived as in GetModifiedObjects.
            string strQuery = "select distinct" +
                      " cs1.object_id as \"TX ID\", o2.object_id \"CENTRAL ID\" ,o.object_full_name, cdt.object_fullname container_fullname, o.object_type_id, " +
                      " ot.object_type_name,cdt.object_type_str container_object_type,  " +
                      "  (case when cs1.change_type = 1 then 'Added'  " +
                      "                 when cs1.change_type = 2 then 'Deleted'  " +
                      "                 when cs1.change_type = 3 then 'Modified' " +
                      "                 end)" +
                      " as cased , " +
                      " (select count(objc.object_id) from  "+ strLocalSchema + ".dss_transaction dt, "+ strLocalSchema + ".CDT_OBJECTS objt  " +
                      "   ,"+ strLocalSchema + ".dss_transactiondetails dtd, "+ strLocalSchema + ".cdt_objects objc " +
                      "   , "+ strCentralSchema + ".dss_translation_table cid where dt.form_id = objt.object_id  " +
                      "       and dtd.object_id = dt.object_id " +
            "and dtd.child_id = objc.object_id " +
            "and objc.object_id = cid.site_object_id " +
            "and cs1.object_id = cid.object_id " +
            ") as sharedCount" +
            ",   " +
            " " +
            " " +
            "case when cs1.object_id in ( " +
            "select cid.object_id " +
            "   from  "+ strLocalSchema + ".dss_transaction dt, "+ strLocalSchema + ".CDT_OBJECTS objt  " +
            "    ,"+ strLocalSchema + ".dss_transactiondetails dtd, "+ strLocalSchema + ".cdt_objects objc " +
            "   , "+ strCentralSchema + ".dss_translation_table cid where " +
            "              dt.form_id = objt.object_id " +
            "                and dtd.object_id = dt.object_id  " +
            "and dtd.child_id = objc.object_id " +
            "and objc.object_id = cid.site_object_id " +
            "and cs1.object_id = cid.object_id  " +
            ") then 'IN TX' " +
            "when cs1.object_id not in ( " +
            "select cid.object_id from  " +
            strLocalSchema + ".dss_transaction dt, "+ strLocalSchema + ".CDT_OBJECTS objt  " +
            "    ,"+ strLocalSchema + ".dss_transactiondetails dtd, "+ strLocalSchema + ".cdt_objects objc " +
            "  , "+ strCentralSchema + ".dss_translation_table cid where dt.form_id = objt.object_id " + "and dtd.object_id = dt.object_id  " +
            "and dtd.child_id = objc.object_id " +
            "and objc.object_id = cid.site_object_id " +
            "and cs1.object_id = cid.object_id " +
            ") then 'NOT IN TX'  " +
            " end    " +
            " as \"IN TRANSACTION\"" +
            " from  " +
            "" +
            " "+ strCentralSchema + ".ADGV_COST_STATUSES cs1,    " +
            " "+ strCentralSchema + ".DSS_LINKS l,  " +
            "  "+ strCentralSchema + ".DSS_MODULE_LINKS m, " +
            " "+ strCentralSchema + ".DSS_OBJECTS o, "+ strCentralSchema + ".dss_object_types ot, "+ strLocalSchema + ".cdt_objects cdt,  " +
            " "+ strLocalSchema + ".ctt_object_parents ctt, "+ strCentralSchema + ".DSS_TRANSLATION_TABLE tt, "+ strCentralSchema + ".dss_objects o2, "+ strCentralSchema + ".DSS_TRANSLATION_TABLE tt2 " +
            "where " +
            "  m.OBJECT_ID = 3  " +
            "   AND m.SNAPSHOT_ID = (select snapshot_id from "+ strCentralSchema + ".dss_snapshots where snapshot_name = '" + EscapeLiteral(strCurrVersion) + "')  " +
            "   AND cs1.object_id = o.object_id " +
            "AND l.PREVIOUS_OBJECT_ID = m.MODULE_ID " +
            "AND l.LINK_TYPE_ID = 3  " +
            "     AND cs1.OBJECT_ID = l.NEXT_OBJECT_ID " +
            " AND cs1.SNAPSHOT_ID = (select snapshot_id from "+ strCentralSchema + ".dss_snapshots where snapshot_name = '" + EscapeLiteral(strCurrVersion) + "') " +
            " " +
            " and o.object_type_id = ot.object_type_id " +
            "    " +
            " AND cs1.CHANGE_TYPE IN(1,2,3) " +
            "and ot.object_type_name IN ('Java Method', 'Cobol Program') " +
            "and ctt.object_id = tt.site_object_id and tt.object_id = o.object_id  " +
            "    and cdt.object_id = ctt.parent_id  " +
            "  and o2.object_id = tt2.object_id and tt2.site_object_id = cdt.object_id " +
            "  " +
            " order by 2";
            DataTable dt = RunSelect(strQuery, strConnectionstring);


            return dt;
        }

        /// <summary>
        /// Doubles each single quote so that a snapshot name can be placed inside a single-quoted
        /// SQL literal; for example, v1'b becomes v1''b. A null input returns null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
