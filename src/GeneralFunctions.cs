/*
 * Wraps three kinds of work: string and file-name helpers, DES and SHA-1 helpers for text, and SQL
 * Server and PostgreSQL queries. SQL Server lookups go through GetData, which runs on the shared
 * objSQLConnect and closes it after each call. PostgreSQL work goes through RunSelect or
 * RunInsert_APP_COMPARE, which open a connection from the given connection string on each call and
 * clear its pool afterwards. The report setup is meant to run in order: create the two
 * REPORT_TRANS tables if absent, create or replace the REPORT_TRANS_INFO function, then call it
 * for a snapshot. The transaction-list queries read from local, central and, in one case,
 * management schemas that callers name by string.
 */
using System;
using System.Net;
using System.Linq;
using System.Web;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using System.Data.OleDb;
using System.Threading;
using System.Globalization;
using log4net;

using System.Security.Cryptography;
using System.Text;
using Npgsql;
using System.Xml.XPath;

public partial class GeneralFunctions
{
    /// <summary>
    /// Shared by GetData and CloseDB; every GetData call closes it in its finally block, so no
    /// caller can rely on it staying open between calls.
    /// </summary>
    SqlConnection objSQLConnect = new SqlConnection();
    int intPropertyId = 0;


    public GeneralFunctions()
    {

    }
    /// <summary>
    /// Reads the third ';'-separated field as a rating: "x;y;Red" gives "NO GO", "x;y;green" gives
    /// "GO", and "a;b", with only two fields, gives "NO GO".
    /// </summary>
    public string GetDeliveryAdvicePerCheck(string strResults)
    {
        string[] arrResult = strResults.Split(';');
        if (arrResult.Length > 2)
        {
            // The rating is trimmed and lower-cased, so " AMBER " counts as amber; any other
            // value, including an empty one, gives "GO".
            if (arrResult[2].Trim().ToLower() == "red" || arrResult[2].Trim().ToLower() == "amber")
                return "NO GO";
            else
                return "GO";
        }
        else
        {
            return "NO GO";
        }
    }

    /// <summary>
    /// Resolves both the given host and this machine's own name, then reports a match if any host
    /// address is a loopback address or equals one of the local addresses; "localhost" returns true
    /// at the loopback test.
    /// </summary>
    bool IsLocalIpAddress(string host)
    {
        // Any exception, such as a failed DNS lookup, is swallowed, and the method falls through
        // to return false.
        try
        { // get host IP addresses
            IPAddress[] hostIPs = Dns.GetHostAddresses(host);
            // get local IP addresses
            IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

            // test if any host IP equals to any local IP or to localhost
            foreach (IPAddress hostIP in hostIPs)
            {
                // is localhost
                if (IPAddress.IsLoopback(hostIP)) return true;
                // is local address
                foreach (IPAddress localIP in localIPs)
                {
                    if (hostIP.Equals(localIP)) return true;
                }
            }
        }
        catch { }
        return false;
    }



    /// <summary>
    /// Loads a text file into a twelve-column table with one row per line; only the first column,
    /// Timestamp, is filled, and the other eleven stay DBNull. An empty file gives the columns with
    /// zero rows.
    /// </summary>
    public DataTable GetDataSourceFromFile(string fileName)
    {
        DataTable dtLogCast = new DataTable("dtCastLog");

        string[] strDataAllArr = System.IO.File.ReadAllLines(fileName);

        dtLogCast.Columns.Add("Timestamp");
        dtLogCast.Columns.Add("Level");
        dtLogCast.Columns.Add("Topic");
        dtLogCast.Columns.Add("Body");
        dtLogCast.Columns.Add("Who");
        dtLogCast.Columns.Add("Error Number");
        dtLogCast.Columns.Add("Runtime File");
        dtLogCast.Columns.Add("Line");
        dtLogCast.Columns.Add("Module");
        dtLogCast.Columns.Add("Source Line");
        dtLogCast.Columns.Add("Source Column");
        dtLogCast.Columns.Add("Runtime Context");

        for (int i = 0; i < strDataAllArr.Count(); i++)
        {
            DataRow row = dtLogCast.NewRow();
            // The whole raw line goes into column 0 with each bell character (0x07) replaced by a
            // NUL character; the line is not split into the other columns.
            row[0] = strDataAllArr[i].Replace('\a', '\0');//replace a bell(0x07) by \0, \0 should replace in a code, and not saved in DB

            dtLogCast.Rows.Add(row);
        }
        return dtLogCast;

    }

    /// <summary>
    /// Swaps the first two parts of a date string and rejoins them with '-': "12-31-2020" becomes
    /// "31-12-2020", and "31/12/2020" becomes "12-31-2020".
    /// </summary>
    public string GetDate(string Date)
    {
        string[] Dtarr = Date.Split('-');

        // A split with no '-' leaves a single element, which is the cue to try '/' instead. If the
        // result still has fewer than three parts, the indexing below throws
        // IndexOutOfRangeException.
        if (Dtarr.Length == 1)
        {
            Dtarr = Date.Split('/');
        }

        string strFormattedDate = Dtarr[1].Trim() + "-" + Dtarr[0].Trim() + "-" + Dtarr[2].Trim();

        return strFormattedDate;
    }


    /// <summary>
    /// Has a side effect: it sets the calling thread's culture to en-US, which stays in force for
    /// later parsing and formatting on that thread. The returned DateTime carries no culture of its
    /// own.
    /// </summary>
    public DateTime GetDateFormatted()
    {
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        return DateTime.Now;
    }

    /// <summary>
    /// Used to remove special characters like '
    /// Changed to ’ so we can remove all ' and insert a new record
    /// </summary>
    /// <param name="word"></param>
    /// <returns></returns>
    public string CheckCharacters(string word)
    {
        // Swaps each straight apostrophe for the right single quotation mark;
        // CheckCharactersReverse undoes this. Text that already held ’ will come back from the
        // reverse with ' in its place, so the round trip is not exact.
        word = word.Replace("'", "’");

        return word;
    }
    /// <summary>
    /// Used to remove special characters like ’
    /// Changed back to '
    /// </summary>
    /// <param name="word"></param>
    /// <returns></returns>
    public string CheckCharactersReverse(string word)
    {
        word = word.Replace("’", "'");

        return word;
    }

    public void MoveFile(string sourceFileName, string destFileName)
    {
        // File.Move throws if the destination file already exists or the source is missing.
        File.Move(sourceFileName, destFileName);
    }
    public string GetFileExtension(string fullFileName)
    {
        // Path.GetExtension returns only the last extension, so "report.tar.gz" gives "gz", and a
        // name with no extension gives "".
        string fileExtension = Path.GetExtension(fullFileName).TrimStart('.');

        return fileExtension;
    }

    /// <summary>
    /// Drops any directory and appends the current millisecond (0–999, not zero-padded) before the
    /// extension: "c:\\in\\report.pdf" at millisecond 37 becomes "report37.pdf". Calls in different
    /// seconds can produce the same name.
    /// </summary>
    public string CreateFileName(string fileName)
    {
        string fileNameOnly = Path.GetFileNameWithoutExtension(fileName);
        string extension = Path.GetExtension(fileName);
        string fullFileName = fileNameOnly + DateTime.Now.Millisecond + extension;

        return fullFileName;
    }


    /// <summary>
    /// Same pattern with the app id added: "report.pdf", id 12, millisecond 5 gives "report_12
    /// 5.pdf", with a space between the id and the millisecond.
    /// </summary>
    public string CreateFileNameFromAppId(string fileName, int intAppId)
    {

        string fileNameOnly = Path.GetFileNameWithoutExtension(fileName);
        string extension = Path.GetExtension(fileName);
        string fullFileName = fileNameOnly + "_" + intAppId + " " + DateTime.Now.Millisecond + extension;

        return fullFileName;
    }


    /// <summary>
    /// Created a random string to store with uploaded files
    /// </summary>
    /// <returns></returns>
    public static string GetRandomAlphaNumeric()
    {
        // The Select walks the 36-character alphabet only to drive the sequence, and each step
        // picks a uniform random character; Take(8) caps the result at eight characters.
        var chars = "abcdefghijklmnopqrstuvwxyz0123456789";
        var random = new Random();
        return new string(chars
          .Select(c => chars[random.Next(chars.Length)])
          .Take(8)
          .ToArray());
    }

    /// <summary>
    /// Unkeyed SHA-1 over the UTF-8 bytes, so equal inputs always give equal outputs. The 20-byte
    /// digest always Base64-encodes to 28 characters.
    /// </summary>
    public static string CipherHash(string text)
    {
        HashAlgorithm hashAlgorithm = new SHA1CryptoServiceProvider();

        byte[] byteValue = System.Text.Encoding.UTF8.GetBytes(text);

        byte[] byteHash = hashAlgorithm.ComputeHash(byteValue);

        return Convert.ToBase64String(byteHash);
    }

    public static string CipherEncrypt(string text)
    {
        // DES with the class defaults (CBC mode, PKCS7 padding). The same literal supplies both
        // key and IV, and CipherDecrypt must use identical bytes for round trips to work. DES
        // needs exactly 8 bytes, so setting Key throws if the literal's UTF-8 encoding has any
        // other length.
        SymmetricAlgorithm algorithm = new DESCryptoServiceProvider();

        algorithm.Key = Encoding.UTF8.GetBytes("CHANGEME");
        algorithm.IV = Encoding.UTF8.GetBytes("CHANGEME");

        ICryptoTransform transform = algorithm.CreateEncryptor(algorithm.Key, algorithm.IV);

        MemoryStream buffer = new MemoryStream();

        CryptoStream stream = new CryptoStream(buffer, transform, CryptoStreamMode.Write);

        byte[] value = Encoding.UTF8.GetBytes(text);

        stream.Write(value, 0, value.Length);
        // FlushFinalBlock writes the padded last block. Without it, the output would be missing
        // its final block and could not be decrypted. Five ASCII characters pad to 8 bytes, which
        // gives 12 Base64 characters.
        stream.FlushFinalBlock();
        stream.Close();

        // Closing the CryptoStream also closes the MemoryStream, but ToArray still returns its
        // contents after close.
        return Convert.ToBase64String(buffer.ToArray());
    }

    public static string CipherDecrypt(string text)
    {
        SymmetricAlgorithm algorithm = new DESCryptoServiceProvider();

        algorithm.Key = Encoding.UTF8.GetBytes("CHANGEME");
        algorithm.IV = Encoding.UTF8.GetBytes("CHANGEME");

        ICryptoTransform transform = algorithm.CreateDecryptor(algorithm.Key, algorithm.IV);

        MemoryStream buffer = new MemoryStream();

        CryptoStream stream = new CryptoStream(buffer, transform, CryptoStreamMode.Write);

        // Input must be the Base64 produced by CipherEncrypt. Non-Base64 text throws
        // FormatException here, and bytes made with other key material usually fail with
        // CryptographicException at FlushFinalBlock.
        byte[] value = Convert.FromBase64String(text);

        stream.Write(value, 0, value.Length);
        stream.FlushFinalBlock();
        stream.Close();

        return Encoding.UTF8.GetString(buffer.ToArray());
    }

    /// <summary>
    /// ArrayList.Contains compares with Equals, so the list must hold page ids as strings; a boxed
    /// int 5 in the list would not match "5".
    /// </summary>
    public bool CheckGroupPages(int intPageID, System.Collections.ArrayList aryScreenGroup)
    {
        String str = intPageID.ToString();

        if (aryScreenGroup.Contains(str))
        {
            return true;
        }
        else
            return false;
    }

    public string GetTypesTechnology(int intTypeId)
    {

        string strSQL = "select TypeName from tblTypes where TypeId=" + intTypeId;
        SqlCommand cmd = new SqlCommand(strSQL);
        // GetData resets CommandType to Text before executing, so the query runs as plain SQL
        // despite this setting.
        cmd.CommandType = CommandType.StoredProcedure;
        DataTable dtTypeName = GetData(cmd);

        if (dtTypeName.Rows.Count > 0)
        {
            // Returns the first matching TypeName in upper case, or "" when no row matches.
            return dtTypeName.Rows[0]["TypeName"].ToString().ToUpper();
        }
        else
        {
            return "";
        }
    }

    public string GetAppComplexity(int intComplexId)
    {

        string strSQL = "select vchAppComplexityType from tblAppComplexity where iID=" + intComplexId;
        SqlCommand cmd = new SqlCommand(strSQL);
        cmd.CommandType = CommandType.StoredProcedure;
        DataTable dtAppComplexity = GetData(cmd);

        if (dtAppComplexity.Rows.Count > 0)
        {
            // Returns the first matching complexity text unchanged, or "" when no row matches.
            return dtAppComplexity.Rows[0]["vchAppComplexityType"].ToString();
        }
        else
        {
            return "";
        }
    }





    /// <summary>
    /// Runs the command on the shared objSQLConnect. SqlDataAdapter.Fill opens a closed connection
    /// itself, and the finally block closes it even when Fill throws, after which the exception
    /// still reaches the caller.
    /// </summary>
    public DataTable GetData(SqlCommand cmd)
    {
        DataTable dt = new DataTable();
        try
        {
            SqlDataAdapter da = new SqlDataAdapter();
            cmd.CommandType = CommandType.Text;
            cmd.Connection = objSQLConnect;
            da.SelectCommand = cmd;
            da.Fill(dt);
        }
        finally
        {
            CloseDB();
        }
        return dt;
    }

    protected void CloseDB()
    {
        objSQLConnect.Close();
    }

    /// <summary>
    /// True when at least one tblAppDetails row exists for the application id, whatever its
    /// contents.
    /// </summary>
    public bool CheckIfStatusRecordAvailable(int intAppId)
    {
        string strSQL = "select * from tblAppDetails where iApplicationID=" + intAppId;
        SqlCommand cmd = new SqlCommand(strSQL);
        cmd.CommandType = CommandType.StoredProcedure;
        DataTable dtAppDetails = GetData(cmd);

        if (dtAppDetails.Rows.Count > 0)
        {
            return true;
        }
        else
            return false;
    }


    /// <summary>
    /// Runs a non-query with the given Npgsql parameters on its own connection and returns the
    /// affected-row count. The using declarations dispose the command and connection when the
    /// method exits, including on exceptions.
    /// </summary>
    public int RunInsert_APP_COMPARE(string strQuery, string strConnectionString, params NpgsqlParameter[] parameters)
    {
        using NpgsqlConnection dbconn = new NpgsqlConnection(strConnectionString);
        dbconn.Open();
        using NpgsqlCommand inserthd = new NpgsqlCommand(strQuery, dbconn);
        // Npgsql CommandTimeout is in seconds, so this allows 600000 seconds before the command is
        // cancelled.
        inserthd.CommandTimeout = 600000;
        inserthd.Parameters.AddRange(parameters);

        int intRowsAffected = inserthd.ExecuteNonQuery();

        dbconn.Close();
        // ClearPool drops the pooled physical connections for this connection string, so the next
        // call opens a fresh one.
        NpgsqlConnection.ClearPool(dbconn);
        return intRowsAffected;
    }

    /// <summary>
    /// Every PostgreSQL read and all the DDL and function calls in this class pass through here.
    /// The reader's result is copied into a DataTable before the connection is closed, so callers
    /// get detached data.
    /// </summary>
    public DataTable RunSelect(string strQuery, string strConnectionString, params NpgsqlParameter[] parameters)
    {
        using NpgsqlConnection dbconn = new NpgsqlConnection(strConnectionString);
        dbconn.Open();
        using NpgsqlCommand cmd = new NpgsqlCommand(strQuery, dbconn);
        cmd.CommandTimeout = 6000000;
        cmd.Parameters.AddRange(parameters);
        
        using NpgsqlDataReader drslt = cmd.ExecuteReader();

        DataTable dt = new DataTable();
        dt.Load(drslt);
        dbconn.Close();
        NpgsqlConnection.ClearPool(dbconn);
        return dt;
    }

    public void CreateNewTablesREPORT_TRANS_INFOIfDoNotExist(string strCentralSchema, string strConnectionString)
    {
        // The schema is matched case-insensitively, with single quotes doubled inside the literal,
        // and the table name is upper-cased. A null schema becomes "", which matches no schema and
        // leads to the create branch.
        string strSql = ("SELECT EXISTS (" +
                                "   SELECT 1" +
                                "   FROM   information_schema.tables " +
                                "   WHERE  lower(table_schema) = lower('" + (strCentralSchema ?? "").Replace("'", "''") + "')" +
                                "   AND    upper(table_name) = 'REPORT_TRANS_INFO');");

        DataTable dtBoolTopLibObjectExist = RunSelect(strSql, strConnectionString);
        // SELECT EXISTS always returns exactly one row with a boolean column named "exists", so
        // Rows[0] is present.
        bool TopLibObjectExists = Convert.ToBoolean(dtBoolTopLibObjectExist.Rows[0]["exists"]);

        if (TopLibObjectExists == false)
        {
            // Setting search_path first makes any unqualified names in the rest of the batch
            // resolve inside the central schema.
            string insertSql = "set search_path = " + strCentralSchema + ";" + 
                                "CREATE TABLE  " + strCentralSchema + ".REPORT_TRANS_INFO(" +
                                    " OBJECT_ID int," +
                                    " OBJECT_NAME character varying(255)," +
                                    " OBJECT_FULLNAME character varying(255)," +
                                    " OBJECT_STATUS character varying(20)," +
                                    " SNAPSHOT_ID int" +
                                " ) ;";

            RunSelect(insertSql, strConnectionString);

        }
    }
    public void CreateNewTablesREPORT_TRANS_NODE_INFOIfDoNotExist(string strCentralSchema, string strConnectionString)
    {
        string strSql = ("SELECT EXISTS (" +
                               "   SELECT 1" +
                               "   FROM   information_schema.tables " +
                               "   WHERE  lower(table_schema) = lower('" + (strCentralSchema ?? "").Replace("'", "''") + "')" +
                               "   AND    upper(table_name)  = 'REPORT_TRANS_NODE_INFO');");

        // Same existence check as for REPORT_TRANS_INFO, here for the node table.
        DataTable dtBoolTopLibObjectExist = RunSelect(strSql, strConnectionString);
        bool TopLibObjectExists = Convert.ToBoolean(dtBoolTopLibObjectExist.Rows[0]["exists"]);

        if (TopLibObjectExists == false)
        {
            string insertSql = "set search_path = " + strCentralSchema + ";" +
                                "CREATE TABLE  " + strCentralSchema + ".REPORT_TRANS_NODE_INFO(" +
                                    " OBJECT_ID int ," +
                                    " NODE_ID int," +
                                    " NODE_NAME  character varying(255)," +
                                    " NODE_TYPE int," +
                                    " NODE_FULLNAME character varying(255)," +
                                    " NODE_STATUS character varying(20)," +
                                    " EXCLUDED int ," +
                                    " SNAPSHOT_ID int" +
                                ");";
            RunSelect(insertSql, strConnectionString);
        }
    }

    public void CreateFunctionIfDoNotExist(string strCentralSchema, string strConnectionString)
    {

        // Creates or replaces the PL/pgSQL function REPORT_TRANS_INFO in the central schema, so it
        // can be re-run safely; both REPORT_TRANS tables must exist before the function is called.
        // When called, it empties both tables, loads transactions with a status for the snapshot
        // through link type 11002, then loads their nodes through link types 11003–11005 with
        // status 'N/A'. Nodes absent from the previous snapshot become 'ADDED'. Only rows still
        // 'N/A' are then marked UNCHANGED or MODIFIED by checksum, so ADDED is kept. Nodes linked
        // only in the previous snapshot are inserted as 'DELETED', and nodes listed in
        // EFP_Tran_Exclusion get EXCLUDED = 1. A transaction id of -1 selects all transactions,
        // and the function always returns 0.
        string sqltoRun = "set search_path = " + strCentralSchema + ";" +
// begin of create_function
("  CREATE OR REPLACE FUNCTION REPORT_TRANS_INFO(" +
  "      I_SNAPSHOT_ID INTEGER, " +
  "       I_TRANSCTION_ID INTEGER" +
  " ) RETURNS INTEGER AS " +
" $body$ " +
" DECLARE   " +
  "      ERRORCODE                                       INTEGER := 0;" +
  "        L_PREV_SNAPSHOT_ID INTEGER := -1;" +
"  Begin" +
   "           perform cast_log('Start REPORT_TRANS_INFO');" +
   "           select DSS_GET_PREVIOUS_SNAPSHOT(I_SNAPSHOT_ID) into L_PREV_SNAPSHOT_ID;" +
   "           delete from REPORT_TRANS_INFO ;" +
   "           delete from REPORT_TRANS_NODE_INFO;" +

"         Insert into REPORT_TRANS_INFO " +
"      ( OBJECT_ID , OBJECT_NAME , OBJECT_FULLNAME , OBJECT_STATUS , SNAPSHOT_ID)" +
"      select TR.Object_ID, NT.OBJECT_NAME, NT.OBJECT_FULL_NAME , TR.STATUS, TR.SNAPSHOT_ID" +
"     from  EFP_Tran_Info TR join DSS_LINK_INFO ENT on ENT.SNAPSHOT_ID = TR.Snapshot_ID " +
" and ENT.LINK_TYPE_ID = 11002" +
"  and ENT.PREVIOUS_OBJECT_ID = TR.Object_ID" +
"      join DSS_OBJECTS NT on NT.OBJECT_ID =  ENT.NEXT_OBJECT_ID" +
"      where  TR.Snapshot_ID = I_SNAPSHOT_ID" +
"        and  TR.Status is not null " +
"      and  CASE I_TRANSCTION_ID WHEN -1 THEN 1= 1 ELSE  TR.Object_ID = I_TRANSCTION_ID END;" +
"      insert into REPORT_TRANS_NODE_INFO" +
"      ( OBJECT_ID , NODE_ID , NODE_NAME  , NODE_TYPE, NODE_FULLNAME , NODE_STATUS , EXCLUDED ,  SNAPSHOT_ID)" +
"     select distinct TR.OBJECT_ID ,  NN.OBJECT_ID, NN.OBJECT_NAME,L.LINK_TYPE_ID, NN.OBJECT_FULL_NAME, 'N/A', 0, TR.SNAPSHOT_ID" +
"      from REPORT_TRANS_INFO TR join DSS_LINK_INFO L " +
"   on L.SNAPSHOT_ID = TR.SNAPSHOT_ID" +
"             and L.LINK_TYPE_ID between 11003 and 11005" + 
"            and L.PREVIOUS_OBJECT_ID = TR.Object_ID" +
"        join DSS_OBJECTS NN on NN.OBJECT_ID = L.NEXT_OBJECT_ID" +
"      where TR.SNAPSHOT_ID = I_SNAPSHOT_ID" +
"       and CASE I_TRANSCTION_ID WHEN -1 THEN 1= 1 ELSE  TR.Object_ID = I_TRANSCTION_ID END;" +
"      Update REPORT_TRANS_NODE_INFO" +
"      set NODE_STATUS = 'ADDED'" +
"      where NODE_ID not in ( select OBJECT_ID from DSS_OBJECT_INFO where SNAPSHOT_ID = L_PREV_SNAPSHOT_ID ) " +
"   and SNAPSHOT_ID = I_SNAPSHOT_ID" +
"      and CASE I_TRANSCTION_ID WHEN -1 THEN 1= 1 ELSE   REPORT_TRANS_NODE_INFO.Object_ID = I_TRANSCTION_ID END;" +
" " +
"      Update REPORT_TRANS_NODE_INFO" +
"       set NODE_STATUS =" +
"   CASE WHEN ( cur.OBJECT_CHECKSUM = prev.OBJECT_CHECKSUM ) THEN 'UNCHANGED' ELSE 'MODIFIED' END" +
"       from DSS_OBJECT_INFO cur " +
"         join  DSS_OBJECT_INFO prev on " +
"   cur.OBJECT_ID = prev.OBJECT_ID and prev.SNAPSHOT_ID = L_PREV_SNAPSHOT_ID" +
"    where  REPORT_TRANS_NODE_INFO.SNAPSHOT_ID = I_SNAPSHOT_ID" +
"     and REPORT_TRANS_NODE_INFO.NODE_ID = cur.OBJECT_ID" +
"     and cur.SNAPSHOT_ID = I_SNAPSHOT_ID     " +
"     and NODE_STATUS = 'N/A'" +
"     and CASE I_TRANSCTION_ID WHEN -1 THEN 1= 1 ELSE   REPORT_TRANS_NODE_INFO.Object_ID = I_TRANSCTION_ID END;" +
"        " +
" insert into REPORT_TRANS_NODE_INFO " +
"       ( OBJECT_ID , NODE_ID , NODE_NAME  , NODE_TYPE,NODE_FULLNAME , NODE_STATUS , EXCLUDED ,  SNAPSHOT_ID)" +
"        select distinct TR.OBJECT_ID ,  NN.OBJECT_ID, NN.OBJECT_NAME, L.LINK_TYPE_ID, NN.OBJECT_FULL_NAME, 'DELETED', 0, TR.SNAPSHOT_ID" +
"         from REPORT_TRANS_INFO TR join DSS_LINK_INFO L " +
"   on L.SNAPSHOT_ID = L_PREV_SNAPSHOT_ID" +
"                                                                                        and L.LINK_TYPE_ID between 11003 and 11005" + 
"                                                                                     and L.PREVIOUS_OBJECT_ID = TR.Object_ID" +
"                                                     join DSS_OBJECTS NN on NN.OBJECT_ID = L.NEXT_OBJECT_ID" +
"      where TR.SNAPSHOT_ID = I_SNAPSHOT_ID" +
"     and   NN.OBJECT_ID not in ( select OBJECT_ID from DSS_OBJECT_INFO where SNAPSHOT_ID = I_SNAPSHOT_ID )" +
"      and CASE I_TRANSCTION_ID WHEN -1 THEN 1= 1 ELSE   TR.OBJECT_ID  = I_TRANSCTION_ID END; " +
"       " +
"Update REPORT_TRANS_NODE_INFO " +
"      Set EXCLUDED = 1" +
"      from EFP_Tran_Exclusion Exc " +
"      where Exc.OBJECT_ID = REPORT_TRANS_NODE_INFO.NODE_ID " +
"      and REPORT_TRANS_NODE_INFO.SNAPSHOT_ID = I_SNAPSHOT_ID" +
"      and CASE I_TRANSCTION_ID WHEN -1 THEN 1= 1 ELSE   REPORT_TRANS_NODE_INFO.OBJECT_ID  = I_TRANSCTION_ID END;" +
"      analyze REPORT_TRANS_NODE_INFO;" +
"     analyze REPORT_TRANS_INFO;" +
"    Return ERRORCODE;   " +
" end;   " +
  " $body$ " +
  "    LANGUAGE 'plpgsql' " +
  "    ; "); //end of create function

        // Runs the CREATE OR REPLACE batch; nothing is executed against the report tables until
        // the function itself is called.
        RunSelect(sqltoRun, strConnectionString);
        
    }
    public void DeleteAllRowsOfTheNewTables(string strCentralSchema, string strConnectionString)
    {
        // Empties both report tables in the central schema without dropping them.
        string strSql = "set search_path = " + strCentralSchema + "; delete from REPORT_TRANS_INFO; delete from REPORT_TRANS_NODE_INFO;";
        RunSelect(strSql, strConnectionString);
    }
    public void RunTheFunctionToPopulateTables(string strCentralSchema, string strConnectionString, string strCurrVersion)
    {
        // Looks up the snapshot id by name and passes -1 so that every transaction is reported. If
        // no snapshot has that name, the subquery yields NULL, the snapshot filters match nothing,
        // and the tables are left empty after the function's deletes.
        string strSql = "set search_path = " + strCentralSchema + ";select REPORT_TRANS_INFO((select snapshot_id from dss_snapshots where snapshot_name = '" + (strCurrVersion ?? "").Replace("'", "''") + "'), -1);";
        RunSelect(strSql, strConnectionString);
    }

    public string GetSnapshotName(string strCentralSchema, string strConnectionString)
    {
        // Picks the name of the snapshot with the highest id. An empty dss_snapshots makes max()
        // NULL, so no row comes back and "" is returned.
        string strSql = "set search_path = " + strCentralSchema + "; select snapshot_name from dss_snapshots where snapshot_id = (select max(snapshot_id) from dss_snapshots)";
        DataTable dtSnapshotName = RunSelect(strSql, strConnectionString);

        if (dtSnapshotName.Rows.Count > 0)
        {
            return dtSnapshotName.Rows[0]["snapshot_name"].ToString();
        }
        else
        {
            return "";
        }
    }
    /// <summary>
    /// Lists local transactions together with their central ids by joining through the central
    /// translation table, and keeps only rows whose appli_id matches an application in the
    /// management schema. The comma-separated tables are inner joins, so a transaction missing from
    /// any of them is dropped.
    /// </summary>
    public DataTable GetTransactionListNewestest(string strMngtSchema, string strLocalSchema, string strCentralSchema, string strConnectionstring, string strCurrVersion, string strPrevVersion)
    {
       
        // parent_program_name for COBOL_NEST objects is the fourth '_'-separated part of the file
        // path with .COB and .CPY removed: "A_B_C_PAYROLL.COB" gives "PAYROLL". Java methods and
        // classes use the raw file path, and all other objects get 'N/A'.
        string strSql =  " set search_path = " + strLocalSchema + ";" +
              "   select" +
              "   \tdistinct cob.object_id as \"LOCAL ID\", dob.object_id as \"CENTRAL ID\", cob.object_name as \"transaction\", dtr.form_id, " +
              "      \t\tcase " +
              "   \t\t\twhen cob.object_fullname like '%COBOL_NEST%' then replace(replace(split_part(cfo.file_path, '_', 4), '.COB', ''), '.CPY', '') " +
              "    \t\t\twhen cob.object_type_str in ('Java Method', 'Java Class') then (select t5.file_path from " + strLocalSchema + ".csv_file_objects t5 where cob.object_id = t5.object_id)" +
              "    \t\t\telse 'N/A'" +
              "    \t\tend as parent_program_name " +
              "  \t\t, cob.object_fullname as transactionfullname, cob.object_type_str as \"TX OBJECT TYPE\",dtr.DET as DET, DTR.FTR as FTR, " +
              "  \t           case DTR.isinput " +
              "   \t\t\twhen 0 then 'EI' " +
              "   \t\t\twhen 1 then 'EO_EQ' " +
              "   \t\t   END as DefaultType, " +
              "    \t           case DTR.isinput " +
              "   \t\t\twhen 0 then 'EI' " +
              "   \t\t\twhen 1 then 'EO' " +
              "   \t\t\twhen 2 then 'EQ'     " +
              "   \t\t   END as OverwriteType,   " +
              "    \t              DTR.tf_ex as DefaultFPValue,DTR.user_fp_value as OverwriteFPValue, " +
              "    \t              case DTR.cal_flags " +
              "   \t\t\twhen 0   then 'STD' when 2 then 'Root' " +
              "   \t\t\twhen 4   then 'Child' when 4 then 'Child'     " +
              "   \t\t\twhen 8   then 'Deleted'" +
              "   \t\t\twhen 10  then 'Root and Deleted'     " +
              "   \t\t\twhen 128 then 'Deleted' " +
              "   \t\t\twhen 136 then 'Root and Deleted' " +
              "   \t\t\twhen 138 then 'Child and Deleted' " +
              "   \t\t\twhen 256 then 'Root and Ignored'  " +
              "   \t\t\twhen 258 then 'Child and Ignored' " +
              "   \t\t\tEND as Status " +
              "  \tfrom " +
              "   \t\t" + strLocalSchema + ".dss_transaction dtr, " + strLocalSchema + ".cdt_objects  cob left join " + strLocalSchema + ".csv_file_objects cfo on cob.object_id = cfo.object_id," +
              "    \t\t" + strCentralSchema + ".dss_translation_table dtt, " + strCentralSchema + ".dss_objects dob, " + strMngtSchema + ".cms_portf_application app " +
              "  \twhere " +
              "   \t\tdtr.form_id = cob.object_id " +
              "    \t\tand dtr.cal_mergeroot_id = 0 " +
              "    \t\tand dtr.cal_flags not in (  8, 10, 126, 128,136, 138, 256, 258 ) " +
              "    \t       and cob.object_id = dtt.site_object_id " +
              "   \t       and dtt.object_id = dob.object_id " +
              "    \t        and dtr.appli_id = app.object_id      order by 2 ASC, 3 ASC;";

        // Because the WHERE clause removes every cal_flags value that has a Deleted or Ignored
        // label, Status can only be 'STD', 'Root', 'Child' or NULL. Rows are ordered by CENTRAL
        // ID, then by transaction name.
        DataTable dtTransactionList = RunSelect(strSql, strConnectionstring);


        return dtTransactionList;
    }
    /// <summary>
    /// Same transaction and central-id join as GetTransactionListNewestest, without the
    /// management-schema application filter. The unqualified csv_file_objects in the Java branch
    /// resolves through the search_path set to the local schema.
    /// </summary>
    public DataTable GetTransactionListNewest(string strLocalSchema, string strCentralSchema, string strConnectionstring)
    {
        string strSql = " set search_path = " + strLocalSchema + ";" +
  "   select distinct cob.object_id as \"LOCAL ID\", dob.object_id as \"CENTRAL ID\", cob.object_name as \"transaction\", dtr.form_id, " +
  "    \tcase " +
  " \t\twhen cob.object_fullname like '%COBOL_NEST%' then replace(replace(split_part(cfo.file_path, '_', 4), '.COB', ''), '.CPY', '') " +
  "    \t\twhen cob.object_type_str in ('Java Method', 'Java Class') then (select t5.file_path from csv_file_objects t5 where cob.object_id = t5.object_id)" +
  "  \t\telse 'N/A'" +
  "  \tend as parent_program_name" +
  "  \t, cob.object_fullname as transactionfullname, cob.object_type_str as \"TX OBJECT TYPE\",dtr.DET as DET,       " +
  "       DTR.FTR as FTR,      " +
  "       case DTR.isinput" +
  "   \t\twhen 0 then 'EI'" +
  "   \t\twhen 1 then 'EO_EQ'" +
  "   \t   END as DefaultType,      " +
  "         case DTR.isinput" +
  "   \t\twhen 0 then 'EI'" +
  "   \t\twhen 1 then 'EO'" +
  "   \t\twhen 2 then 'EQ'    " +
  "   \t   END as OverwriteType,              " +
  "      DTR.tf_ex as DefaultFPValue,DTR.user_fp_value as OverwriteFPValue,          " +
  "       case DTR.cal_flags when 0 then 'STD' when 2 then 'Root' when 4 then 'Child' when 4 then 'Child' " +
  "    when 8 then 'Deleted'       " +
  "         when 10 then 'Root and Deleted' " +
  "         when 128 then 'Deleted' when 136 then 'Root and Deleted' when 138 then 'Child and Deleted' when 256  " +
  "  then 'Root and Ignored'  when 258        " +
  "  then 'Child and Ignored' END as Status" +
  "  from   " +
 
  "\t\t\t" + strLocalSchema + ".dss_transaction dtr,   " +
  "\t\t\t" + strLocalSchema + ".cdt_objects  cob left join " + strLocalSchema + ".csv_file_objects cfo" +
  "           on cob.object_id = cfo.object_id, " +
  "                 " + strCentralSchema + ".dss_translation_table dtt,   " +
  "            " + strCentralSchema + ".dss_objects dob " +
  "                  where dtr.form_id = cob.object_id  " +
  "and dtr.cal_mergeroot_id = 0  and dtr.cal_flags " +
  "                 not in (  8, 10, 126, 128,136, 138, 256, 258 ) " +
  "                   and cob.object_id = dtt.site_object_id " +
  "and dtt.object_id = dob.object_id  " +
  "         order by 9 ASC, 2 ASC;" ;


        // ORDER BY 9 refers to the ninth output column, FTR, so rows are sorted by FTR and then by
        // CENTRAL ID.
        DataTable dtTransactionList = RunSelect(strSql, strConnectionstring);

        return dtTransactionList;
    }
    public DataTable GetTransactionListNew(string strLocalSchema, string strCentralSchema, string strConnectionstring)
    {
        // Uses fully qualified names and no search_path. Only COBOL_NEST objects get a derived
        // parent_program_name, while Java objects fall into 'N/A'.
        string strSql = "    select distinct cob.object_id as \"LOCAL ID\", dob.object_id as \"CENTRAL ID\", cob.object_name as \"transaction\", dtr.form_id," +
       "     case when cob.object_fullname like '%COBOL_NEST%' then replace(replace(split_part(cfo.file_path, '_', 4), '.COB', ''), '.CPY', '')" +
       "    else 'N/A' end as parent_program_name, " +
        " cob.object_fullname as transactionfullname, cob.object_type_str as \"TX OBJECT TYPE\",dtr.DET as DET,  " +
         "    DTR.FTR as FTR,case DTR.isinput when 0 then 'EI' when 1 then 'EO_EQ' END as DefaultType,  " +
         "case DTR.isinput when 0 then 'EI' when 1 then 'EO' when 2 then 'EQ'  " +
             "    END as OverwriteType,  " +
             "    DTR.tf_ex as DefaultFPValue,DTR.user_fp_value as OverwriteFPValue,  " +
               "case DTR.cal_flags when 0 then 'STD' when 2 then 'Root' when 4 then 'Child' when 4 then 'Child' " + 
            "    when 8 then 'Deleted' when 10 then 'Root and Deleted' " +
            "         when 128 then 'Deleted' when 136 then 'Root and Deleted' when 138 then 'Child and Deleted' when 256  " +
            "  then 'Root and Ignored'  when 258        " +
           "  then 'Child and Ignored' END as Status" +
            " from " + strLocalSchema + ".dss_transaction dtr, " +
            strLocalSchema + ".cdt_objects           cob left               join " + strLocalSchema + ".csv_file_objects cfo" +
            "           on cob.object_id = cfo.object_id, " +
            strCentralSchema + ".dss_translation_table dtt, "+ 
            "              " + strCentralSchema + ".dss_objects dob "+
            "where dtr.form_id = cob.object_id  " +
                 "and dtr.cal_mergeroot_id = 0  " +
          "and dtr.cal_flags " +
                "                 not in (  8, 10, 126, 128,136, 138, 256, 258 ) " +
                  " and cob.object_id = dtt.site_object_id " +
       "and dtt.object_id = dob.object_id  " +
      "      order by 9 ASC, 2 ASC;";

        // Same column layout as GetTransactionListNewest, so the ordering is again by FTR and then
        // CENTRAL ID.
        DataTable dtTransactionList = RunSelect(strSql, strConnectionstring);

        return dtTransactionList;
    }

    public DataTable GetTransactionList(string strLocalSchema, string strConnectionstring)
    {
        // Reads only the local schema and returns no central id. The same merge-root and cal_flags
        // filters keep standalone and root transactions.
        string strSql = "set search_path = " + strLocalSchema + ";" +
        " select distinct cob.object_name as transaction, dtr.form_id,cob.object_fullname as transactionfullname, cob.object_type_str,  dtr.DET as DET, DTR.FTR as FTR," +
        "case DTR.isinput when 0 then 'EI' when 1 then 'EO_EQ' END as DefaultType,  case DTR.isinput when 0 then 'EI' when 1 then 'EO' when 2 then 'EQ' END as" +
        " OverwriteType, DTR.tf_ex as DefaultFPValue,  DTR.user_fp_value as OverwriteFPValue,  case DTR.cal_flags when 0 then 'STD' when 2 then 'Root' when 4 then 'Child' when 4 then 'Child' when 8 then 'Deleted' when 10 then 'Root and Deleted' " +
            "      when 128 then 'Deleted' when 136 then 'Root and Deleted' when 138 then 'Child and Deleted' when 256 then 'Root and Ignored'  when 258    then 'Child and Ignored' END as Status" +
            "  from dss_transaction dtr, cdt_objects cob" +
            "  where dtr.form_id = cob.object_id " +
            " and dtr.cal_mergeroot_id = 0 /* not a sub transaction */" +
                 "     and dtr.cal_flags not in (  8, 10, 126, 128,136, 138, 256, 258 ) /* transaction standalone or Root */" +
           "  order by 9 ASC, 2 ASC;";

        // With this column list, position 9 is DefaultFPValue and position 2 is form_id, so ORDER
        // BY 9, 2 sorts by default FP value and then by form id.
        DataTable dtTransactionList = RunSelect(strSql, strConnectionstring);

        return dtTransactionList;
    }

}
