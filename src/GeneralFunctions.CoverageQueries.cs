/*
 * Builds the SQL for coverage, transaction and ratio reports and returns each result as a
 * DataTable from RunSelect. One schema holds snapshot-based change and object data (the central
 * one), and the other holds per-site objects and transactions (the local one). Every public method
 * first passes its schema names through CheckSchemaName, because those names are concatenated
 * straight into the SQL text. Most methods then start the text with "set search_path" so that
 * unqualified table names resolve in that schema. Cross-schema joins go through
 * dss_translation_table, which matches a local site_object_id to a central object_id. No state is
 * kept between calls.
 */
using System;
using System.Data;
using System.Linq;

public partial class GeneralFunctions
{
    /// <summary>
    /// Rejects a schema name unless it starts with a letter or underscore and holds only letters,
    /// digits, underscores and dollar signs; anything else throws ArgumentException. For example,
    /// "site_01" passes, while "1site", "a b" and "x;y" fail. This check is the only thing standing
    /// between the caller's text and the SQL, so quotes, dots, spaces and semicolons in a name stop
    /// here. char.IsLetter accepts any Unicode letter, not only ASCII ones.
    /// </summary>
    private static void CheckSchemaName(string strSchema)
    {
        // A null or empty name returns without an exception, so it reaches the query text as is.
        if (string.IsNullOrEmpty(strSchema))
            return;
        if (!(char.IsLetter(strSchema[0]) || strSchema[0] == '_') ||
            !strSchema.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '$'))
            throw new ArgumentException("Invalid schema name: " + strSchema, "strSchema");
    }
    /// <summary>
    /// Lists changed objects from the latest snapshot (the highest snapshot_id), stacked in two
    /// branches. The first branch lifts changed Java Methods to their local container. The second
    /// branch takes changed Cobol Programs directly, typed by ot.object_type_name, whereas the
    /// first branch uses cdt.object_type_str. Every table is schema-qualified and no search_path is
    /// set, so both schema names end up in the text. Change types 1, 2 and 3 become ADDED, DELETED
    /// and MODIFIED.
    /// </summary>
    public DataTable GetObjectsInExclusionTable(string strCentralSchema, string strLocalSchema, string strConnectionstring)
    {
        CheckSchemaName(strCentralSchema);
        CheckSchemaName(strLocalSchema);
        // A method reaches its container through ctt_object_parents and is mapped back to a
        // central id through a second translation (tt2). Grouping by container and change type,
        // with a sum of each method's counter, means two MODIFIED methods with counters 2 and 3 in
        // the same class give one MODIFIED row with Share_Counter 5. A row is labelled 'IN TX'
        // when some transaction-detail child translates to its id, and 'NOT IN TX' when the same
        // correlated subquery finds none.
        string strQuery = "select "+
        " distinct o2.object_id, " +
        " cdt.object_name, " +
        " cdt.object_fullname, " +
        " cdt.object_type_str, " +
        " ( case " +
        "     when cs1.change_type = 1 then 'ADDED' " +
        "     when cs1.change_type = 2 then 'DELETED' " +
        "     when cs1.change_type = 3 then 'MODIFIED' " +
        " end) as ADM, " +
        " case " +
        "     when o2.object_id in ( " +
        "         select cid.object_id " +
        "         from " +
        "         " + strLocalSchema + ".dss_transaction dt, " + strLocalSchema + ".CDT_OBJECTS objt " +
        "         ," + strLocalSchema + ".dss_transactiondetails dtd, " + strLocalSchema + ".cdt_objects objc " +
        "         , " + strCentralSchema + ".dss_translation_table cid " +
        "         where " +
        "         dt.form_id = objt.object_id " +
        "         and dtd.object_id = dt.object_id " +
        "         and dtd.child_id = objc.object_id " +
        "         and objc.object_id = cid.site_object_id " +
        "         and o2.object_id = cid.object_id " +
        "     ) then 'IN TX' " +
        " when o2.object_id not in ( " +
        "         select cid.object_id " +
        "         from " +
        "         " + strLocalSchema + ".dss_transaction dt, " + strLocalSchema + ".CDT_OBJECTS objt " +
        "         ," + strLocalSchema + ".dss_transactiondetails dtd, " + strLocalSchema + ".cdt_objects objc " +
        "         , " + strCentralSchema + ".dss_translation_table cid " +
        "         where " +
        "         dt.form_id = objt.object_id " +
        "         and dtd.object_id = dt.object_id " +
        "         and dtd.child_id = objc.object_id " +
        "         and objc.object_id = cid.site_object_id " +
        "         and o2.object_id = cid.object_id " +
        "     ) then 'NOT IN TX' " +
        " end, " +
        " sum((select count(objc.object_id) " +
        " from  " + strLocalSchema + ".dss_transaction dt, " + strLocalSchema + ".CDT_OBJECTS objt " +
        "         ," + strLocalSchema + ".dss_transactiondetails dtd, " + strLocalSchema + ".cdt_objects objc " +
        "         , " + strCentralSchema + ".dss_translation_table cid " +
        " where  dt.form_id = objt.object_id " +
        " and dtd.object_id = dt.object_id " +
        " and dtd.child_id = objc.object_id " +
        " and objc.object_id = cid.site_object_id " +
        " and cs1.object_id = cid.object_id " +
        " ) ) as Share_Counter " +
    " from " +
    "   " + strCentralSchema + ".ADGV_COST_STATUSES cs1, " +
    "   " + strCentralSchema + ".DSS_LINKS l, " +
    "   " + strCentralSchema + ".DSS_MODULE_LINKS m, " +
    "   " + strCentralSchema + ".DSS_OBJECTS o, " +
    "   " + strCentralSchema + ".dss_object_types ot, " +
    "   " + strLocalSchema + ".cdt_objects cdt, " +
    "   " + strLocalSchema + ".ctt_object_parents ctt, " +
    "   " + strCentralSchema + ".DSS_TRANSLATION_TABLE tt, " +
    "   " + strCentralSchema + ".dss_objects o2, " +
    "   " + strCentralSchema + ".DSS_TRANSLATION_TABLE tt2 " +
    " where  m.OBJECT_ID = 3 " +
    "   AND m.SNAPSHOT_ID = (select max(snapshot_id) from " + strCentralSchema + ".dss_snapshots) " +
    "   AND cs1.object_id = o.object_id " +
    "   AND l.PREVIOUS_OBJECT_ID = m.MODULE_ID " +
    "   AND l.LINK_TYPE_ID = 3 " +
    "   AND cs1.OBJECT_ID = l.NEXT_OBJECT_ID " +
    "   AND cs1.SNAPSHOT_ID = (select max(snapshot_id) from " + strCentralSchema + ".dss_snapshots) " +
    "   and o.object_type_id = ot.object_type_id " +
    "   AND cs1.CHANGE_TYPE IN(1,2,3) " +
    "   and ot.object_type_name = 'Java Method' " +
    "   and ctt.object_id = tt.site_object_id and tt.object_id = o.object_id " +
    "   and cdt.object_id = ctt.parent_id " +
    "   and o2.object_id = tt2.object_id and tt2.site_object_id = cdt.object_id " +
    "   group by o2.object_id, cdt.object_id, o2.object_type_id,cdt.object_name,cdt.object_fullname, cs1.change_type, cdt.object_type_str UNION " +
    " select " +
    " distinct cs1.object_id, " +
    " o.object_name, " +
    " o.object_full_name, " +
    " ot.object_type_name, " +
    " ( case " +
    "     when cs1.change_type = 1 then 'ADDED' " +
    "     when cs1.change_type = 2 then 'DELETED' " +
    "     when cs1.change_type = 3 then 'MODIFIED' " +
    " end) as ADM " +
    " , " +
    " case when cs1.object_id in ( " +
    "         select cid.object_id " +
    "         from " +
    "         " + strLocalSchema + ".dss_transaction dt, " + strLocalSchema + ".CDT_OBJECTS objt " +
    "         ," + strLocalSchema + ".dss_transactiondetails dtd, " + strLocalSchema + ".cdt_objects objc " +
    "         , " + strCentralSchema + ".dss_translation_table cid " +
    "         where " +
    "         dt.form_id = objt.object_id " +
    "         and dtd.object_id = dt.object_id " +
    "         and dtd.child_id = objc.object_id " +
    "         and objc.object_id = cid.site_object_id " +
    "         and cs1.object_id = cid.object_id " +
    " ) then 'IN TX' " +
    " when cs1.object_id not in ( " +
    "         select cid.object_id " +
    "         from " +
    "         " + strLocalSchema + ".dss_transaction dt, " + strLocalSchema + ".CDT_OBJECTS objt " +
    "         ," + strLocalSchema + ".dss_transactiondetails dtd, " + strLocalSchema + ".cdt_objects objc " +
    "         , " + strCentralSchema + ".dss_translation_table cid " +
    "         where " +
    "         dt.form_id = objt.object_id " +
    "         and dtd.object_id = dt.object_id " +
    "         and dtd.child_id = objc.object_id " +
    "         and objc.object_id = cid.site_object_id " +
    "         and cs1.object_id = cid.object_id " +
    " ) then 'NOT IN TX' " +
    " end " +
    " , " +
    " (select count(objc.object_id) " +
    "  from " +
    strLocalSchema + ".dss_transaction dt, " + strLocalSchema + ".CDT_OBJECTS objt " +
    "         ," + strLocalSchema + ".dss_transactiondetails dtd, " + strLocalSchema + ".cdt_objects objc " +
    "         , " + strCentralSchema + ".dss_translation_table cid " +
    " where " +
    "         dt.form_id = objt.object_id " +
    "         and dtd.object_id = dt.object_id " +
    "         and dtd.child_id = objc.object_id " +
    "         and objc.object_id = cid.site_object_id " +
    "         and cs1.object_id = cid.object_id) as Share_Counter " +
    " from " +

    " " + strCentralSchema + ".ADGV_COST_STATUSES cs1, " +
        "  " + strCentralSchema + ".DSS_LINKS l, " +
    " " + strCentralSchema + ".DSS_MODULE_LINKS m, " +
    " " + strCentralSchema + ".DSS_OBJECTS o, " +
    " " + strCentralSchema + ".dss_object_types ot " +
   " where  " +

            "m.OBJECT_ID = 3 "+
            "AND m.SNAPSHOT_ID = (select max(snapshot_id) from " + strCentralSchema + ".dss_snapshots) "+
         "AND cs1.object_id = o.object_id "+
        "AND l.PREVIOUS_OBJECT_ID = m.MODULE_ID "+
         "AND l.LINK_TYPE_ID = 3 "+
          "AND cs1.OBJECT_ID = l.NEXT_OBJECT_ID "+
          "AND cs1.SNAPSHOT_ID = (select max(snapshot_id) from " + strCentralSchema + ".dss_snapshots) "  +
          "and o.object_type_id = ot.object_type_id "+
          " AND cs1.CHANGE_TYPE IN(1, 2, 3) "+
          " AND ot.object_type_name = 'Cobol Program'";



          // Both branches yield seven columns in the same order: id, name, full name, type, change
          // label, transaction label and Share_Counter. UNION can stack them only because the
          // order matches, and it also merges rows that are identical across the two branches.
          DataTable myDT = RunSelect(strQuery, strConnectionstring);
        return myDT;
}

    /// <summary>
    /// Lists every SQL Table object, with all columns of dss_objects and dss_object_types, whose id
    /// never appears as a node_id in REPORT_TRANS_NODE_INFO. The rows are sorted by the third
    /// output column of that joined column list.
    /// </summary>
    public DataTable GetTableConsideredInTransactionsNotIn(string strCentralSchema, string strConnectionstring, string strCurrVersion, string strPrevVersion)
    {
        CheckSchemaName(strCentralSchema);
        // The search_path statement comes first in the same text, so the unqualified dss_objects
        // and REPORT_TRANS_NODE_INFO resolve in the given schema.
        string strQuery = "set search_path = " + strCentralSchema + "; "
        + " (select * from dss_objects t10, dss_object_types t11 where " +
        " t10.object_type_id = t11.object_type_id and  t11.object_type_name = 'SQL Table' "+
        " and t10.object_id  not in ( select t2.object_id from REPORT_TRANS_NODE_INFO t1, dss_objects t2, dss_object_types t3 where " +
        " t1.node_id = t2.object_id and t2.object_type_id = t3.object_type_id and t3.object_type_name = 'SQL Table' ) order by 3) " ;

        DataTable myDT = RunSelect(strQuery, strConnectionstring);
        return myDT;
    }

    /// <summary>
    /// Runs the same query as GetTableConsideredInTransactionsNotIn with IN in place of NOT IN. The
    /// counts of these two lists are the two terms that GetDB2DataRatio_1 combines into a
    /// percentage.
    /// </summary>
    public DataTable GetTableConsideredInTransactionsIn(string strCentralSchema, string strConnectionstring, string strCurrVersion, string strPrevVersion)
    {
        CheckSchemaName(strCentralSchema);
        string strQuery = "set search_path = " + strCentralSchema + "; " +
        " (select * from dss_objects t10, dss_object_types t11 where " +
        " t10.object_type_id = t11.object_type_id and t11.object_type_name = 'SQL Table' " +
        " and t10.object_id  in ( select t2.object_id from REPORT_TRANS_NODE_INFO t1, dss_objects t2, dss_object_types t3 where " +
        " t1.node_id = t2.object_id and t2.object_type_id = t3.object_type_id and t3.object_type_name = 'SQL Table' ) order by 3)";

        DataTable myDT = RunSelect(strQuery, strConnectionstring);
        return myDT;
    }

    /// <summary>
    /// Lists each transaction row of REPORT_TRANS_INFO joined to its nodes whose status is
    /// MODIFIED, ADDED or DELETED. The node's type name comes from dss_objects, and rows are
    /// ordered by transaction id and then node id.
    /// </summary>
    public DataTable GetTransactionsWithModifiedObjects(string strCentralSchema, string strConnectionString, string strCurrVersion, string strPrevVersion)
    {
    CheckSchemaName(strCentralSchema);
    // Doubling single quotes keeps the snapshot name inside its SQL literal; for example, v1'a
    // becomes v1''a. A null version is treated as an empty string.
    string strSafeCurrVersion = (strCurrVersion ?? string.Empty).Replace("'", "''");
    // Both the transaction rows and the node rows are restricted to the snapshot with this name. A
    // name that matches no snapshot makes the subquery NULL, so no rows come back. A name shared
    // by several snapshots makes the scalar subquery return more than one row, and the statement
    // fails.
    string strQuery = "set search_path = " + strCentralSchema + "; " +
    " select  " +
" t1.object_id, t1.object_name, t1.object_fullname, t1.object_status, " +
" t2.node_id, t2.node_name, t2.node_fullname, t4.object_type_name, t2.node_status, t2.excluded " +
" from " +

" REPORT_TRANS_INFO t1 join REPORT_TRANS_NODE_INFO t2 " +
" on t1.OBJECT_ID = t2.OBJECT_ID , " +

" dss_objects t3, " +
" dss_object_types t4 " +


" where t2.node_status  in ('MODIFIED', 'ADDED', 'DELETED') " +
" and t2.node_id = t3.object_id and t3.object_type_id = t4.object_type_id " +


" and t1.snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name = '" + strSafeCurrVersion + "') " +
" and t2.snapshot_id = (select snapshot_id from dss_snapshots where snapshot_name = '" + strSafeCurrVersion + "') " +
" order by t1.object_id , t2.node_id ";



    DataTable myDT = RunSelect(strQuery, strConnectionString);
    return myDT;
}

    /// <summary>
    /// Returns the objects listed in efp_tran_exclusion that are Cobol Programs, Java Methods or
    /// Java Classes. Each row carries a share counter: the number of transaction-detail rows whose
    /// child object translates to that central id. An object reached from 4 detail rows gets 4, and
    /// one reached from none gets 0, since count over no rows is 0.
    /// </summary>
    public DataTable GetSharedObjects(string strCentralSchema, string strLocalSchema, string strConnectionString, string strCurrVersion, string strPrevVersion)
    {
    CheckSchemaName(strCentralSchema);
    CheckSchemaName(strLocalSchema);
    // The central schema comes from search_path, but the local tables and the translation table
    // are schema-qualified explicitly. The double-quoted aliases keep their spaces and upper case
    // in the result's column names.
    string strQuery = "set search_path = " + strCentralSchema + "; " +
    " select t1.object_id as \"CENTRAL ID\", t2.object_name, t2.object_full_name, t3.object_type_name, " +

    " ( select  count(objc.object_id) " +
    " from " +
               strLocalSchema + ".dss_transaction dt, " + strLocalSchema + ".CDT_OBJECTS objt " +
    ","+ strLocalSchema + ".dss_transactiondetails dtd, " +
               strLocalSchema + ".cdt_objects objc "+
    "  , " + strCentralSchema + ".dss_translation_table cid " +
    " where  dt.form_id = objt.object_id " +
               "and dtd.object_id = dt.object_id and dtd.child_id = objc.object_id and objc.object_id = cid.site_object_id " +
    "    and t1.object_id = cid.object_id " +
  " )  as \"SHARE COUNTER\" " +

" from " +
    "  efp_tran_exclusion t1, dss_objects t2, dss_object_types t3 " +
" where " +
    "  t1.object_id = t2.object_id and t2.object_type_id = t3.object_type_id "+
"             and t3.object_type_name in ('Cobol Program', 'Java Method', 'Java Class')";


    DataTable myDT = RunSelect(strQuery, strConnectionString);
    return myDT;
}

    /// <summary>
    /// Lists each local Cobol Program whose full name does not contain 'Unknown'. Each row carries
    /// a text flag: '1' when the program is the child of at least one dss_transactiondetails row,
    /// and '0' otherwise.
    /// </summary>
    public DataTable GetListOfCobolProgramsInTCC(string strLocalSchema, string strConnectionString, string strCurrVersion, string srevVersion)
    {
      CheckSchemaName(strLocalSchema);
      // The left outer join keeps programs that have no detail rows. count(t2.object_id) skips
      // their null-filled rows, so such a program counts 0 and gets '0'. A program with 3 detail
      // rows counts 3 and gets '1'. Grouping collapses the detail rows to one row per program.
      string strQuery = "set search_path = " + strLocalSchema + "; " +
        " select t1.object_id as \"LOCAL ID\", t1.object_name, t1.object_fullname, t1.object_type_str, "+
      "  case "+
      "  \twhen count(t2.object_id) > 0 then '1' "+
      "  \twhen count(t2.object_id) = 0 then '0' "+
      "   end as \"IN TCC YN\" "+
      "   from "+
      "  \tcdt_objects t1 left outer join dss_transactiondetails t2 on t1.object_id = t2.child_id "+
      " where "+
      "  \tt1.object_type_str in ('Cobol Program') "+
      "  \tand object_fullname not like '%Unknown%' "+
      "  \tgroup by t1.object_id , t1.object_name, t1.object_fullname, t1.object_type_str";


    DataTable myDT = RunSelect(strQuery, strConnectionString);
    return myDT;
}

    /// <summary>
    /// Lists local Cobol CopyBooks, excluding full names that contain 'Unknown'. The correlated NOT
    /// EXISTS keeps only those whose object_id never appears as called_id in ctv_links.
    /// </summary>
    public DataTable GetListOfUnusedCopyBooks(string strLocalSchema, string strConnectionString, string strCurrVersion, string strPrevVersion)
    {
       CheckSchemaName(strLocalSchema);
       string strQuery = "set search_path = " + strLocalSchema + "; " +
        " select o1.object_name, o1.object_fullname "+

      " from cdt_objects o1 "+
      " where NOT EXISTS (select ctv.called_id " +
      "                                                from  ctv_links ctv " +
      "                                                       where ctv.called_id = o1.object_id " +
      "                                                      ) and " +
      "                      o1.object_type_str = 'Cobol CopyBook'and "+
      "                      o1.object_fullname not like '%Unknown%' ";


    DataTable myDT = RunSelect(strQuery, strConnectionString);
    return myDT;
}

    /// <summary>
    /// Returns one row with one column: the share of SQL Tables that appear as a node in
    /// REPORT_TRANS_NODE_INFO, as a whole-number percentage. countintx counts the tables found
    /// there and countnotintx counts the rest, so the divisor is their sum. The "* 1.0" factors
    /// force non-integer division. With 30 in and 70 not in, 30.0/100.0*100 gives 30, whereas
    /// integer division would give 30/100 = 0.
    /// </summary>
    public DataTable GetDB2DataRatio_1Previous(string strCentralSchema, string strConnectionString)
    {
       CheckSchemaName(strCentralSchema);
       // Despite the "Previous" name, this query has no snapshot filter, so its text is the same
       // as GetDB2DataRatio_1.
       string strQuery = "set search_path = " + strCentralSchema + "; " +
       "select round(((intx.countintx * 1.0)/((notintx.countnotintx + intx.countintx) * 1.0)) * 100.0) from " +
       " (select count(t10.object_id) as countintx from dss_objects t10, dss_object_types t11 where " +
       " t10.object_type_id = t11.object_type_id and t11.object_type_name = 'SQL Table' " +
       " and t10.object_id  in " +
       " ( select t2.object_id from REPORT_TRANS_NODE_INFO t1, dss_objects t2, dss_object_types t3 where " +
       " t1.node_id = t2.object_id and t2.object_type_id = t3.object_type_id and t3.object_type_name = 'SQL Table' " +
       " )) as intx, " +
       "(select count(t10.object_id) as countnotintx from dss_objects t10, dss_object_types t11 " +
       " where t10.object_type_id = t11.object_type_id and t11.object_type_name = 'SQL Table' " +
       " and t10.object_id  not in " +
       "( select t2.object_id from REPORT_TRANS_NODE_INFO t1, dss_objects t2, dss_object_types t3 " +
       " where t1.node_id = t2.object_id and t2.object_type_id = t3.object_type_id "+
       " and t3.object_type_name = 'SQL Table' " +
       " )) as notintx ";

        // The two counts are one-row subqueries joined without a condition, so the result is a
        // single row.
        DataTable myDT = RunSelect(strQuery, strConnectionString);
    return myDT;
}

    /// <summary>
    /// Counts, per artifact type, all artifacts and those that appear in a transaction, then gives
    /// the in-transaction share rounded to 3 decimals. Only the rows for Cobol Program, Java Class
    /// and SQL Table are kept.
    /// </summary>
    public DataTable GetCobolJavaDataRatio_1Previous(string strLocalSchema, string strConnectionString)
        {
        CheckSchemaName(strLocalSchema);
        // Candidate keys are restricted to the types under the category named 'APM All Artifacts',
        // and keys whose ctt_object_applications properties equal 1 are left out. A key whose type
        // string contains "Method" is replaced by its parent object's id and type. Because of the
        // DISTINCT, a class with five methods counts once, as a class. ARTI_IN_TR repeats this
        // with the extra rule that the key is some child_id in dss_transactiondetails.
        string strQuery = "set search_path = " + strLocalSchema + "; " +
        " select ALL_ARTI.artifact_type, ALL_ARTI.artifact_count arti_count, COALESCE(ARTI_IN_TR.artifact_count,0) "+
        "arti_in_tr, ROUND(((COALESCE(ARTI_IN_TR.artifact_count,0) * 1.0)/(ALL_ARTI.artifact_count * 1.0) ) * 100.0, 3) as percentage "+
        " from " +
        " ( select count(x1.object_id) artifact_count, x1.artifact_type " +
        " from "+
        "(select  distinct "+
        " case  when t2.objtypstr like '%Method%' Then t5.object_type_str " +
        " Else t2.objtypstr End  "+
        " artifact_type, "+
        " case  when t2.objtypstr like '%Method%' Then t5.object_id " +
        " Else t1.idkey End object_id "+
        "from  Keys t1  inner join objtypstr t2 on "+
        " t1.objtyp = t2.objtyp " +
        " and t1.ObjTyp in ( select IdTyp from TypCat where IdCatParent in " +
        "(select IdCat from Cat where CatNam like 'APM All Artifacts')) "+
        " inner join (select distinct object_id, properties from ctt_object_applications) t3 on " +
        "t1.idkey = t3.object_id and t3.properties <> 1 "+
        "inner join (select distinct object_id, parent_id, object_type, parent_type from ctt_object_parents) t4 on "+
        " t1.IdKey = t4.object_id "+
        "inner join cdt_objects t5 on t4.parent_id = t5.object_id) x1 group by x1.artifact_type ) ALL_ARTI "+

        " LEFT JOIN " +
        " ( select count(x1.object_id) artifact_count, x1.artifact_type " +
        " from (select  distinct "+
        " case  when t2.objtypstr like '%Method%' Then t5.object_type_str " +
        "Else t2.objtypstr End "+
        " artifact_type, " +
        " case  when t2.objtypstr like '%Method%' Then t5.object_id " +
        " Else t1.idkey End object_id "+
        "from  Keys t1  inner join objtypstr t2 on " +
        " t1.objtyp = t2.objtyp " +
        "and t1.ObjTyp in ( select IdTyp from TypCat where IdCatParent in " +
        "(select IdCat from Cat where CatNam like 'APM All Artifacts')) " +
        "and IdKey in (select child_id from dss_transactiondetails) " +
        " inner join (select distinct object_id, properties from ctt_object_applications) t3 on " +
        " t1.idkey = t3.object_id and t3.properties <> 1 "+
        "inner join (select distinct object_id, parent_id, object_type, parent_type from ctt_object_parents) t4 on "+
        "t1.IdKey = t4.object_id " +
        " inner join cdt_objects t5 on t4.parent_id = t5.object_id) x1 group by x1.artifact_type ) "+
        "ARTI_IN_TR on ALL_ARTI.artifact_type = ARTI_IN_TR.artifact_type "+
        "where (ALL_ARTI.artifact_type = 'Cobol Program' or " +
        "ALL_ARTI.artifact_type = 'Java Class' or ALL_ARTI.artifact_type = 'SQL Table'); ";


        // The LEFT JOIN keeps types that have no in-transaction artifacts, and COALESCE turns
        // their missing count into 0. For example, 40 Cobol Programs with 10 in transactions give
        // arti_count 40, arti_in_tr 10 and percentage 25.000.
        DataTable myDT = RunSelect(strQuery, strConnectionString);
        return myDT;
    }


    /// <summary>
    /// Returns one row with emptyCount, totalCount and their percentage to 3 decimals. EMPTY counts
    /// transactions whose tf_ex is 0, and TOTAL counts all transactions under the same filters, so
    /// emptyCount never exceeds totalCount. For example, 5 of 200 gives 2.500.
    /// </summary>
    public DataTable GetEmptyTxnRatio_2Previous(string strLocalSchema, string strConnectionString)
    {
    CheckSchemaName(strLocalSchema);

    // Both subqueries use the same form join, the cal_mergeroot_id = 0 test and the same cal_flags
    // exclusion list. Changing one without the other would make the two counts cover different
    // sets of transactions. COUNT(cob.object_name) skips rows whose name is null.
    string strQuery = "set search_path = " + strLocalSchema + "; " +
      "select EMPTY.afpEmpty as emptyCount, TOTAL.afpTotal as totalCount, round(((EMPTY.afpEmpty * 1.0)/(TOTAL.afpTotal *1.0)) * 100.0, 3) percentage " +
      " from " +
      "              (select COUNT(cob.object_name) as afpEmpty " +
      "          from dss_transaction dtr, cdt_objects cob " +
      "      where dtr.form_id = cob.object_id "+
      "                  and dtr.cal_mergeroot_id = 0 " +
      "and dtr.cal_flags not in (  8, 10, 126, 128,136, 138, 256, 258 )    " +
      "and DTR.tf_ex = 0 "+
      "  ) as EMPTY, " +
      "  ( " +
      "  select COUNT(cob.object_name) as afpTotal " +
      "  from dss_transaction dtr, cdt_objects cob " +
      "  where dtr.form_id = cob.object_id " +
      "  and dtr.cal_mergeroot_id = 0 " +
      " and dtr.cal_flags not in (  8, 10, 126, 128,136, 138, 256, 258 )   " +
      "    ) as TOTAL ";

    DataTable myDT = RunSelect(strQuery, strConnectionString);
    return myDT;
}

    /// <summary>
    /// Returns one row with two columns. The first is the sum of tf_ex over the transactions that
    /// pass the same filters as GetEmptyTxnRatio_2Previous. The second is the sum of ilf_ex over
    /// the data functions whose cal_flags is 0 or 2 and whose main table is in cdt_objects. No
    /// ratio is computed in the SQL.
    /// </summary>
    public DataTable GetDFPAFPRatio_3Previous(string strLocalSchema, string strConnectionString)
    {
    CheckSchemaName(strLocalSchema);
    // Each value is a scalar subquery, so a sum over no matching rows comes back as NULL rather
    // than 0.
    string strQuery = "set search_path = " + strLocalSchema + "; " +
            " select" +
            "  (" +
            "  select sum(DTR.tf_ex) as tf " +
      "from dss_transaction dtr, cdt_objects cob " +
      "  where dtr.form_id = cob.object_id  " +
      "  and dtr.cal_mergeroot_id = 0 " +
    "       and dtr.cal_flags not in (  8, 10, 126, 128,136, 138, 256, 258 )    " +
    "    )," +
              "  (" +
              "                select sum(dtf.ilf_ex) as df " +
      "from dss_datafunction dtf, cdt_objects cob " +
      "  where dtf.maintable_id = cob.object_id " +
      "  and dtf.cal_flags in (0,2) "+
      "  )";




    DataTable myDT = RunSelect(strQuery, strConnectionString);
    return myDT;
}

    /// <summary>
    /// Returns one row with two counts for Cobol Program changes (change types 1 to 3) in the
    /// second-highest snapshot. CBL_PGM_INTX counts those found in some local transaction, and
    /// CBL_PGM_TOTAL counts all of them. INTX repeats TOTAL's joins and adds one more filter, so it
    /// never exceeds TOTAL; for example, 12 of 48.
    /// </summary>
    public DataTable GetChangeCoverageRatio_For_COBOL_21Previous(string strCentralSchema, string strLocalSchema, string strConnectionString)
    {
    CheckSchemaName(strCentralSchema);
    CheckSchemaName(strLocalSchema);

    // The nested max picks the highest snapshot_id below the maximum: with ids 4, 7 and 9, it
    // yields 7. With a single snapshot, the inner set is empty and the max is NULL, so the
    // equality never holds and both counts are 0. The counts are taken over joined rows, not
    // distinct objects.
    string strQuery = "set search_path = " + strCentralSchema + "; " +
" select * from " +
" (select count(cs1.object_id) as articount  from " +
" " +
" ADGV_COST_STATUSES cs1, " +
" " +
"  DSS_LINKS l, " +
" " +
" DSS_MODULE_LINKS m, " +
" " +
"DSS_OBJECTS o, dss_object_types ot " +
" " +
"  where " +
" " +
" m.OBJECT_ID = 3 " +
" " +
"  AND m.SNAPSHOT_ID = (select max(snapshot_id) from dss_snapshots where snapshot_id not in (" +
"  (select max(snapshot_id) from dss_snapshots) )) " +
" " +
" AND cs1.object_id = o.object_id " +
" " +
"   AND l.PREVIOUS_OBJECT_ID = m.MODULE_ID " +
" " +
" AND l.LINK_TYPE_ID = 3 " +
" " +
"  AND cs1.OBJECT_ID = l.NEXT_OBJECT_ID " +
" " +
"   AND cs1.SNAPSHOT_ID = (select max(snapshot_id) from dss_snapshots where snapshot_id not in (" +
" (select max(snapshot_id) from dss_snapshots) )) " +
" " +
"  and o.object_type_id = ot.object_type_id " +
" " +
"AND cs1.CHANGE_TYPE IN(1, 2, 3) " +
" " +
"AND ot.object_type_name = 'Cobol Program' " +
" " +
"AND cs1.object_id in ( select cid.object_id  " +
" " +
"from " + strLocalSchema + ".dss_transaction dt, " + strLocalSchema + ".CDT_OBJECTS objt " +
" ," + strLocalSchema + ".dss_transactiondetails dtd,   " +
" " + strLocalSchema + ".cdt_objects objc " +
" , " + strCentralSchema + ".dss_translation_table cid " +
" " +
"where dt.form_id = objt.object_id " +
" " +
" and dtd.object_id = dt.object_id  " +
" " +
" and dtd.child_id = objc.object_id " +
" and objc.object_id = cid.site_object_id " +
" and cs1.object_id = cid.object_id ) " +
") as CBL_PGM_INTX , " +
"  " +
"(select count(cs1.object_id) from" +
"   ADGV_COST_STATUSES cs1, " +
"   " +
" DSS_LINKS l,  " +
" DSS_MODULE_LINKS m,  " +
" DSS_OBJECTS o, " +
" dss_object_types ot  " +
" where " +
" m.OBJECT_ID = 3 " +
" AND m.SNAPSHOT_ID = (select max(snapshot_id) from dss_snapshots where snapshot_id not in " +
"((select max(snapshot_id) from dss_snapshots) ))" +
" AND cs1.object_id = o.object_id" +
" AND l.PREVIOUS_OBJECT_ID = m.MODULE_ID " +
"    AND l.LINK_TYPE_ID = 3 " +
"  AND cs1.OBJECT_ID = l.NEXT_OBJECT_ID" +
" AND cs1.SNAPSHOT_ID = (select max(snapshot_id) " +
"from dss_snapshots where snapshot_id not in ((select max(snapshot_id) " +
"from dss_snapshots) )) " +
"and o.object_type_id = ot.object_type_id " +
"  AND cs1.CHANGE_TYPE IN(1, 2, 3) " +
"AND ot.object_type_name = 'Cobol Program')   " +
"as CBL_PGM_TOTAL" +
"   ";


    DataTable myDT = RunSelect(strQuery, strConnectionString);
    return myDT;
}

    /// <summary>
    /// Lists each changed Java Method of the second-highest snapshot with its container. The
    /// container is found through ctt_object_parents and mapped back to a central id through tt2.
    /// Each row also has sharedCount, the number of transaction-detail rows whose child translates
    /// to the method, and whethertx, which reads 'IN TX' or 'NOT IN TX'.
    /// </summary>
    public DataTable GetChangeCoverageRatio_For_JAVA_21Previous(string strCentralSchema, string strLocalSchema, string strConnectionString)
    {
      CheckSchemaName(strCentralSchema);
      CheckSchemaName(strLocalSchema);
      // The change labels here are 'Added', 'Deleted' and 'Modified' in mixed case, unlike the
      // upper-case labels of GetObjectsInExclusionTable. Any code that compares these strings must
      // match their case. The snapshot choice works as in
      // GetChangeCoverageRatio_For_COBOL_21Previous.
      string strQuery = "set search_path = " + strCentralSchema + "; " +
      " select distinct cs1.object_id, o2.object_id container_object_id ,o.object_full_name, cdt.object_fullname container_fullname, " +
      " o.object_type_id, ot.object_type_name, " +
      "  o2.object_type_id container_o,cdt.object_type_str container_object_type, " +
      " case when cs1.change_type = 1 then 'Added' when cs1.change_type = 2 then 'Deleted' " +
      "  when cs1.change_type = 3 then 'Modified' end, " +
      "(select count(objc.object_id) from  " +
      " " + strLocalSchema + ".dss_transaction dt, " + strLocalSchema + ".CDT_OBJECTS objt " +
      "  ," + strLocalSchema + ".dss_transactiondetails dtd, " +
      " " + strLocalSchema + ".cdt_objects objc " +
      " , " + strCentralSchema + ".dss_translation_table cid " +
      "where " +
      " dt.form_id = objt.object_id " +
      "  and dtd.object_id = dt.object_id " +
      " and dtd.child_id = objc.object_id and objc.object_id = cid.site_object_id " +
      "and cs1.object_id = cid.object_id " +
      " ) as sharedCount, " +
      " " +
      "case when cs1.object_id in ( select cid.object_id " +

      "from " + strLocalSchema + ".dss_transaction dt, " + strLocalSchema + ".CDT_OBJECTS objt " +
      "  ," + strLocalSchema + ".dss_transactiondetails dtd, " + strLocalSchema + ".cdt_objects objc " +
      " , " + strCentralSchema + ".dss_translation_table cid " +
      " where dt.form_id = objt.object_id " +
      " and dtd.object_id = dt.object_id " +
      "and dtd.child_id = objc.object_id and objc.object_id = cid.site_object_id " +
      "  and cs1.object_id = cid.object_id) then 'IN TX' " +
      "when cs1.object_id not in ( select cid.object_id from " +
      "   " + strLocalSchema + ".dss_transaction dt, " + strLocalSchema + ".CDT_OBJECTS objt " +
      "," + strLocalSchema + ".dss_transactiondetails dtd, " + strLocalSchema + ".cdt_objects objc " +
      " , " + strCentralSchema + ".dss_translation_table cid " +
      "where dt.form_id = objt.object_id " +
      " and dtd.object_id = dt.object_id " +
      "and dtd.child_id = objc.object_id and objc.object_id = cid.site_object_id " +
      "  and cs1.object_id = cid.object_id ) then 'NOT IN TX' " +
      "end " +
      " as whethertx " +
      "from " +
      "  " + strCentralSchema + ".ADGV_COST_STATUSES cs1, " +
      "   " + strCentralSchema + ".DSS_LINKS l, " +
      " " + strCentralSchema + ".DSS_MODULE_LINKS m, " +
      " " + strCentralSchema + ".DSS_OBJECTS o, " +
      "" + strCentralSchema + ".dss_object_types ot, " +
      "" + strLocalSchema + ".cdt_objects cdt, " +
      "   " + strLocalSchema + ".ctt_object_parents ctt, " +
      "" + strCentralSchema + ".DSS_TRANSLATION_TABLE tt, " +
      "" + strCentralSchema + ".dss_objects o2, " +
      "  " + strCentralSchema + ".DSS_TRANSLATION_TABLE tt2 " +
      "where " +
      " m.OBJECT_ID = 3 " +
      " AND m.SNAPSHOT_ID = (select max(snapshot_id) from dss_snapshots where snapshot_id not in " +
      "((select max(snapshot_id) from dss_snapshots) ))  " +
      " AND cs1.object_id = o.object_id  " +
      " AND l.PREVIOUS_OBJECT_ID = m.MODULE_ID  " +
      " AND l.LINK_TYPE_ID = 3  " +
      " AND cs1.OBJECT_ID = l.NEXT_OBJECT_ID  " +
      " AND cs1.SNAPSHOT_ID = (select max(snapshot_id) from dss_snapshots where snapshot_id not in " +
      "((select max(snapshot_id) from dss_snapshots) ))  " +
      " and o.object_type_id = ot.object_type_id " +
      "AND cs1.CHANGE_TYPE IN(1,2,3) and ot.object_type_name = 'Java Method' " +
      "and ctt.object_id = tt.site_object_id and tt.object_id = o.object_id " +
      "and cdt.object_id = ctt.parent_id " +
      "and o2.object_id = tt2.object_id and tt2.site_object_id = cdt.object_id; ";

    DataTable myDT = RunSelect(strQuery, strConnectionString);
    return myDT;
}

    /// <summary>
    /// Returns one row holding the number of rows in efp_tran_exclusion. No type or snapshot filter
    /// is applied.
    /// </summary>
    public DataTable GetSharedObjectsPrevious(string strCentralSchema, string strConnectionString)
    {
    CheckSchemaName(strCentralSchema);

    string strQuery = "set search_path = " + strCentralSchema + "; " + "select count(*) from efp_tran_exclusion";
    DataTable myDT = RunSelect(strQuery, strConnectionString);
    return myDT;
}

    /// <summary>
    /// Returns one row per module of the second-highest snapshot from CSV_PORTF_TREE, with its
    /// system, application and module names and the snapshot name and date. The value stored for
    /// measure id 10151 is returned as nloc_value.
    /// </summary>
    public DataTable GetLOCByModule_TechnologyNamePrevious(string strCentralSchema, string strConnectionString)
    {
      CheckSchemaName(strCentralSchema);
      // The left outer join keeps modules that have no value for that measure, with a NULL
      // nloc_value. The quoted aliases keep their mixed case in the result's column names.
      string strQuery = "set search_path = " + strCentralSchema + "; " +
      "  Select Distinct " +
      " PT.SYST_NAME \"Delivery_Unit\", " +
      " PT.APP_NAME \"Application_Name\", " +
      " PT.MODULE_NAME \"module_name\", " +
      " PT.SNAPSHOT_NAME \"Snapshot_Name\", " +
      " PT.SNAPSHOT_DATE \"Snapshot_Date\", " +
      " QV01.MEAS_VALUE \"nloc_value\" " +
      " From CSV_PORTF_TREE PT " +
      " Left Outer Join CSV_QUANTITY_VAL QV01 On QV01.CONTEXT_ID = PT.MODULE_ID And QV01.SNAPSHOT_ID = PT.SNAPSHOT_ID And QV01.MEASURE_ID = 10151 " +
      " Where  " +
      " PT.SNAPSHOT_ID = (select max(snapshot_id) from dss_snapshots where snapshot_id not in ((select max(snapshot_id) from dss_snapshots) ))";
      DataTable myDT = RunSelect(strQuery, strConnectionString);
      return myDT;
}
    /// <summary>
    /// Same query as GetDB2DataRatio_1Previous: the whole-number percentage of SQL tables that
    /// appear in any transaction.
    /// </summary>
    public DataTable GetDB2DataRatio_1(string strCentralSchema, string strConnectionString)
    {
        CheckSchemaName(strCentralSchema);

        // The filters here must stay the same as in GetDB2DataRatio_1Previous, or the current and
        // previous percentages stop being comparable.
        string strQuery = "set search_path = " + strCentralSchema + "; "  +
        "select round(((intx.countintx * 1.0)/((notintx.countnotintx + intx.countintx) * 1.0)) * 100.0) from " +
        " (select count(t10.object_id) as countintx from dss_objects t10, dss_object_types t11 where " +
        " t10.object_type_id = t11.object_type_id and t11.object_type_name = 'SQL Table' " +
        " and t10.object_id  in " +
        " ( select t2.object_id from REPORT_TRANS_NODE_INFO t1, dss_objects t2, dss_object_types t3 where " +
        " t1.node_id = t2.object_id and t2.object_type_id = t3.object_type_id and t3.object_type_name = 'SQL Table' " +
        " )) as intx, " +
        "(select count(t10.object_id) as countnotintx from dss_objects t10, dss_object_types t11 " +
        " where t10.object_type_id = t11.object_type_id and t11.object_type_name = 'SQL Table' " +
        " and t10.object_id  not in " +
        "( select t2.object_id from REPORT_TRANS_NODE_INFO t1, dss_objects t2, dss_object_types t3 " +
        " where t1.node_id = t2.object_id and t2.object_type_id = t3.object_type_id "+
        " and t3.object_type_name = 'SQL Table' " +
        " )) as notintx ";

        DataTable myDT = RunSelect(strQuery, strConnectionString);
        return myDT;
    }

    /// <summary>
    /// Same query as GetCobolJavaDataRatio_1Previous: per-type artifact counts, in-transaction
    /// counts and their percentage to 3 decimals.
    /// </summary>
    public DataTable GetCobolJavaDataRatio_1(string strLocalSchema, string strConnectionString)
    {
        CheckSchemaName(strLocalSchema);
        // Any change to the type category, the Method rollup or the three kept types must be made
        // in GetCobolJavaDataRatio_1Previous as well, so that both return the same columns and
        // meaning.
        string strQuery = "set search_path = " + strLocalSchema + "; " +
        " select ALL_ARTI.artifact_type, ALL_ARTI.artifact_count arti_count, COALESCE(ARTI_IN_TR.artifact_count,0) "+
        "arti_in_tr, ROUND(((COALESCE(ARTI_IN_TR.artifact_count,0) * 1.0)/(ALL_ARTI.artifact_count * 1.0) ) * 100.0, 3) as percentage "+
        " from " +
        " ( select count(x1.object_id) artifact_count, x1.artifact_type " +
        " from "+
        "(select  distinct "+
        " case  when t2.objtypstr like '%Method%' Then t5.object_type_str " +
        " Else t2.objtypstr End  "+
        " artifact_type, "+
        " case  when t2.objtypstr like '%Method%' Then t5.object_id " +
        " Else t1.idkey End object_id "+
        "from  Keys t1  inner join objtypstr t2 on "+
        " t1.objtyp = t2.objtyp " +
        " and t1.ObjTyp in ( select IdTyp from TypCat where IdCatParent in " +
        "(select IdCat from Cat where CatNam like 'APM All Artifacts')) "+
        " inner join (select distinct object_id, properties from ctt_object_applications) t3 on " +
        "t1.idkey = t3.object_id and t3.properties <> 1 "+
        "inner join (select distinct object_id, parent_id, object_type, parent_type from ctt_object_parents) t4 on "+
        " t1.IdKey = t4.object_id "+
        "inner join cdt_objects t5 on t4.parent_id = t5.object_id) x1 group by x1.artifact_type ) ALL_ARTI "+

        " LEFT JOIN " +
        " ( select count(x1.object_id) artifact_count, x1.artifact_type " +
        " from (select  distinct "+
        " case  when t2.objtypstr like '%Method%' Then t5.object_type_str " +
        "Else t2.objtypstr End "+
        " artifact_type, " +
        " case  when t2.objtypstr like '%Method%' Then t5.object_id " +
        " Else t1.idkey End object_id "+
        "from  Keys t1  inner join objtypstr t2 on " +
        " t1.objtyp = t2.objtyp " +
        "and t1.ObjTyp in ( select IdTyp from TypCat where IdCatParent in " +
        "(select IdCat from Cat where CatNam like 'APM All Artifacts')) " +
        "and IdKey in (select child_id from dss_transactiondetails) " +
        " inner join (select distinct object_id, properties from ctt_object_applications) t3 on " +
        " t1.idkey = t3.object_id and t3.properties <> 1 "+
        "inner join (select distinct object_id, parent_id, object_type, parent_type from ctt_object_parents) t4 on "+
        "t1.IdKey = t4.object_id " +
        " inner join cdt_objects t5 on t4.parent_id = t5.object_id) x1 group by x1.artifact_type ) "+
        "ARTI_IN_TR on ALL_ARTI.artifact_type = ARTI_IN_TR.artifact_type "+
        "where (ALL_ARTI.artifact_type = 'Cobol Program' or " +
        "ALL_ARTI.artifact_type = 'Java Class' or ALL_ARTI.artifact_type = 'SQL Table'); ";

        DataTable myDT = RunSelect(strQuery, strConnectionString);
        return myDT;
    }

    //TX counters
    public DataTable GetEmptyTxnRatio_2(string strLocalSchema, string strConnectionString)
    {
        CheckSchemaName(strLocalSchema);

        // The cal_flags list and the cal_mergeroot_id test must match GetEmptyTxnRatio_2Previous
        // and both subqueries here. A percentage is only comparable when its count and its total
        // come from the same set of transactions.
        string strQuery = "set search_path = " + strLocalSchema + "; " +
      "select EMPTY.afpEmpty as emptyCount, TOTAL.afpTotal as totalCount, round(((EMPTY.afpEmpty * 1.0)/(TOTAL.afpTotal *1.0)) * 100.0, 3) percentage " +
      " from " +
      "              (select COUNT(cob.object_name) as afpEmpty " +
      "          from dss_transaction dtr, cdt_objects cob " +
      "      where dtr.form_id = cob.object_id "+
      "                  and dtr.cal_mergeroot_id = 0 " +
      "and dtr.cal_flags not in (  8, 10, 126, 128,136, 138, 256, 258 )    " +
      "and DTR.tf_ex = 0 "+
      "  ) as EMPTY, " +
      "  ( " +
      "  select COUNT(cob.object_name) as afpTotal " +
      "  from dss_transaction dtr, cdt_objects cob " +
      "  where dtr.form_id = cob.object_id " +
      "  and dtr.cal_mergeroot_id = 0 " +
      " and dtr.cal_flags not in (  8, 10, 126, 128,136, 138, 256, 258 )   " +
      "    ) as TOTAL ";

    DataTable myDT = RunSelect(strQuery, strConnectionString);
    return myDT;
}

    public DataTable GetDFPAFPRatio_3(string strLocalSchema, string strConnectionString)
    {
        CheckSchemaName(strLocalSchema);
        // Runs the same two sums as GetDFPAFPRatio_3Previous with no snapshot filter, so any
        // change to the flags or joins belongs in both methods.
        string strQuery = "set search_path = " + strLocalSchema + "; " +
                " select" +
                "  (" +
                "  select sum(DTR.tf_ex) as tf " +
      "from dss_transaction dtr, cdt_objects cob " +
      "      where dtr.form_id = cob.object_id " +
      "                  and dtr.cal_mergeroot_id = 0 " +
    "       and dtr.cal_flags not in (  8, 10, 126, 128,136, 138, 256, 258 )    " +
    "    )," +
                  "  (" +
                  "                select sum(dtf.ilf_ex) as df " +
      "from dss_datafunction dtf, cdt_objects cob " +
      "      where dtf.maintable_id = cob.object_id " +
      "          and dtf.cal_flags in (0,2) "+
      "      )";


    DataTable myDT = RunSelect(strQuery, strConnectionString);
    return myDT;
}
}
