/*
 * Runs a background sync that checks the GEO FTP area for new series, platform and dataset entries
 * and records any new accessions in the GEOSeriesLogCache table. doUpdate handles the three kinds
 * in a fixed order. For each kind it reads a last-sweep day-of-year and a check interval from
 * DatabasePool counters. It fetches a directory listing into a temp file through
 * RetrieveFileProcess only when enough days have passed. It then passes the opened file to the
 * matching check method, which parses names, compares them with cached rows and inserts the unseen
 * ones inside one transaction. A true result from a check stores today's day-of-year as that
 * kind's new sweep marker. checkForGEOUpdates and parseLogFile work on a different log format,
 * where each line names one accession under a series.
 */
using System;
using System.Collections;
using System.IO;
using System.Data.SqlClient;
using System.Threading;
using com.elvanex.util;
using com.elvanex.process;
namespace com.elvanex.geo
{
/// <summary>
/// Uses Id, DisplayName, AssociatedThread, currentState, addMessage and ChangeState, which come
/// from ProcessState rather than from this class.
/// </summary>
public class GEOBrowserProcess : ProcessState
{
    /// <summary>
    /// Each flag is reset to false when doUpdate reaches that kind's check. It ends up true only if
    /// that kind's listing was due during the latest pass.
    /// </summary>
    public bool updateData = false;
    public bool updatePlat = false;
    public bool updateSeries = false;
    /// <summary>
    /// The constructor creates the worker thread with doUpdate as its body but does not start it.
    /// </summary>
    public GEOBrowserProcess():base()
    {
        Id = "SYNCGEOPROCESS";
        DisplayName = "Synchronise with GEO";
        AssociatedThread = new System.Threading.Thread(new ThreadStart(doUpdate));
        AssociatedThread.Name = "SyncCacheThread";
    }
    protected void doUpdate()
    {
        try
        {
            // An abort requested before the thread got here ends the run without messages or a
            // state change.
            if (currentState == States.Aborted)
                return;
            //series update task
            int currentday = 0;
            // Holds the day-of-year of the last successful series sweep. A stored 0 means no sweep
            // has been recorded, which forces one now.
            int lastsweep = DatabasePool.getMaxCount("GEOSERIESUPDATE");
            int checkfreq = DatabasePool.getMaxCount("GEOSERIESFREQ");
            // An interval of 0 is treated as unset, and a default of 1 day is written back so
            // later passes read a real value.
            if (checkfreq == 0)
            {
                DatabasePool.setMaxCount(1, "GEOSERIESFREQ");
                checkfreq = 1;
            }
            // Computed once and reused by all three sweeps, so they share the same notion of
            // today.
            currentday = DateTime.Now.DayOfYear;
            updateSeries = false;
            // The sweep runs only when strictly more than checkfreq days have passed. Example
            // within a year: lastsweep 99, today 100, checkfreq 1 gives 1 < 1, which is false, so
            // there is no sweep; on day 101 the test is 1 < 2, so the sweep runs.
            if (lastsweep == 0)
                updateSeries = true;
            else if (currentday < lastsweep)
            {
                // Handles a year wrap, where today's day number is below the stored one. Example:
                // lastsweep 360, today 5 gives 5 + 365 - 360 = 10 days, and with checkfreq 1 the
                // test 1 < 10 starts a sweep.
                if (checkfreq < (currentday + 365 - lastsweep))
                    updateSeries = true;
            }
            else
            {
                if (checkfreq < (currentday - lastsweep))
                    updateSeries = true;
            }
            if (updateSeries)
            {
                addMessage("Checking for Series changes");
                try
                {
                    // Gives a name in the temp directory that no existing file uses. A leftover
                    // series_log.txt makes this pass use series_log1.txt instead.
                    string tmpfile = GEODEFAULTS.GetTempFile("series_log.txt");
                    RetrieveFileProcess rfp = new RetrieveFileProcess("ftp://ftp.ncbi.nih.gov/pub/geo/data/geo/by_series/", tmpfile);
                    // The listing is requested with METHOD "dir". The code below expects
                    // retrieveSoftFile to have written it to tmpfile.
                    rfp.METHOD = "dir";
                    rfp.retrieveSoftFile();
                    try
                    {
                        StreamReader sr = File.OpenText(tmpfile);
                        // The marker moves only when the check returns true. After a false result
                        // the stored lastsweep is unchanged, so the next pass tries again.
                        if (checkForGSEUpdates(sr))
                            DatabasePool.setMaxCount(currentday, "GEOSERIESUPDATE");
                        // Close and Delete are skipped if opening or checking throws. The empty
                        // catch then hides the error and can leave the temp file on disk.
                        sr.Close();
                        File.Delete(tmpfile);
                    }
                    catch (Exception) { }
                }
                catch (Exception) { }
            }
            //platform update task
            lastsweep = DatabasePool.getMaxCount("GEOPLATUPDATE");
            // The platform sweep uses its own marker and interval counters but the same day
            // arithmetic as the series sweep.
            checkfreq = DatabasePool.getMaxCount("GEOPLATFREQ");
            if (checkfreq == 0)
            {
                DatabasePool.setMaxCount(1, "GEOPLATFREQ");
                checkfreq = 1;
            }
            updatePlat = false;
            if (lastsweep == 0)
                updatePlat = true;
            else if (currentday < lastsweep)
            {
                if (checkfreq < (currentday + 365 - lastsweep))
                    updatePlat = true;
            }
            else
            {
                if (checkfreq < (currentday - lastsweep))
                    updatePlat = true;
            }
            if (updatePlat)
            {
                addMessage("Checking for Platform changes");
                // Unlike the series block, the fetch here has no inner try. A failure in
                // retrieveSoftFile goes to the outer catch, marks the process Failed and skips the
                // dataset sweep.
                string tmpplat = GEODEFAULTS.GetTempFile("platform_log.txt");
                RetrieveFileProcess rfps = new RetrieveFileProcess("ftp://ftp.ncbi.nih.gov/pub/geo/data/geo/by_platform/", tmpplat);
                rfps.METHOD = "dir";
                rfps.retrieveSoftFile();
                try
                {
                    StreamReader sr = File.OpenText(tmpplat);
                    if (checkForGPLUpdates(sr))
                        DatabasePool.setMaxCount(currentday, "GEOPLATUPDATE");
                    sr.Close();
                    File.Delete(tmpplat);
                }
                catch (Exception) { }
            }
            //analysis update task
            lastsweep = DatabasePool.getMaxCount("GEODATAUPDATE");
            // The dataset sweep follows the same pattern with its own counters. Its listing is
            // read without prefix filtering.
            checkfreq = DatabasePool.getMaxCount("GEODATAFREQ");
            if (checkfreq == 0)
            {
                DatabasePool.setMaxCount(1, "GEODATAFREQ");
                checkfreq = 1;
            }
            updateData = false;
            if (lastsweep == 0)
                updateData = true;
            else if (currentday < lastsweep)
            {
                if (checkfreq < (currentday + 365 - lastsweep))
                    updateData = true;
            }
            else
            {
                if (checkfreq < (currentday - lastsweep))
                    updateData = true;
            }
            if (updateData)
            {
                addMessage("Checking for Dataset changes");
                string tmplog = GEODEFAULTS.GetTempFile("data_log.txt");
                RetrieveFileProcess rfpg = new RetrieveFileProcess("ftp://ftp.ncbi.nih.gov/pub/geo/data/gds/soft_gz/", tmplog);
                rfpg.METHOD = "dir";
                rfpg.retrieveSoftFile();
                try
                {
                    StreamReader sr = File.OpenText(tmplog);
                    if (checkForGDSUpdates(sr))
                        DatabasePool.setMaxCount(currentday, "GEODATAUPDATE");
                    sr.Close();
                    File.Delete(tmplog);
                }
                catch (Exception) { }
            }
            // An abort that arrives during the sweeps suppresses the completion message and the
            // Stopped state.
            if (currentState == States.Aborted)
                return;
            addMessage("synchronisation with geo complete");
            ChangeState(States.Stopped);
        }
        catch (Exception e)
        {
            // A ThreadAbortException raised because the process was aborted counts as an orderly
            // exit. Any other exception marks the process Failed.
            if (e is ThreadAbortException && currentState == States.Aborted)
                return;
            addMessage("Internal error " + e);
            ChangeState(States.Failed);
        }
    }
    /// <summary>
    /// Takes the last space-separated token of each line longer than one character and keeps the
    /// part before the first dot. A line ending in GDS507.soft.gz yields GDS507, and a directory
    /// name without a dot is kept whole. A line that ends in a space yields an empty entry. Errors
    /// on a line are printed and reading continues until ReadLine returns null.
    /// </summary>
    protected string[] parseDirectoryListing(StreamReader sr)
    {
        bool goon = true;
        ArrayList seriesList = new ArrayList();
        while (goon)
        {
            try
            {
                string line = sr.ReadLine();
                if (line == null)
                    break;

                if (line.Length > 1)
                {
                    try
                    {
                        string[] bits = line.Split(' ');
                        if (bits.Length > 0)
                        {
                            string filename = bits[bits.Length - 1];
                            string[] tmpbits = filename.Split('.');
                            if (tmpbits.Length > 0)
                                seriesList.Add(tmpbits[0]);
                        }
                    }
                    catch (Exception lexc)
                    {
                        Console.WriteLine(lexc);
                    }
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc);
            }
        }
        // Copies the ArrayList into a typed string array for callers.
        string[] retarr = new string[seriesList.Count];
        Array.Copy(seriesList.ToArray(), 0, retarr, 0, retarr.Length);
        return retarr;
    }
    /// <summary>
    /// Keeps only entries starting with GDS, GPL or GSE. The prefix match is case-sensitive. Each
    /// kept entry is cut at its first underscore, so GSE100_family becomes GSE100. Duplicates are
    /// kept, and the check methods filter them out.
    /// </summary>
    protected string[] parseListing(string[] listing)
    {
        ArrayList retlist = new ArrayList();
        for (int i = 0; i < listing.Length; i++)
        {
            if (listing[i].StartsWith("GDS") || listing[i].StartsWith("GPL") || listing[i].StartsWith("GSE"))
            {
                int idx = listing[i].IndexOf('_');
                if (idx == -1)
                    retlist.Add(listing[i]);
                else
                    retlist.Add(listing[i].Substring(0, idx));
            }
        }
        string[] retarr = new string[retlist.Count];
        Array.Copy(retlist.ToArray(), 0, retarr, 0, retarr.Length);
        return retarr;
    }
    /// <summary>
    /// Returns true when the cache is up to date, whether or not new rows were added. Returns false
    /// after any exception, once the open transaction has been rolled back and the connection
    /// checked back in.
    /// </summary>
    protected bool checkForGPLUpdates(StreamReader sr)
    {
        SqlConnection pooledConnection = null;
        SqlDataReader reader = null;
        SqlTransaction modify = null;
        try
        {
            string[] gplConds = parseListing(parseDirectoryListing(sr));
            pooledConnection = DatabasePool.checkOut();
            // Only platform rows whose seriesid equals acc are loaded. These are the rows this
            // method itself inserts.
            string command = "select seriesid from GEOSeriesLogCache where reltype='platform' and seriesid=acc";
            SqlCommand cmd = new SqlCommand(command, pooledConnection);
            reader = cmd.ExecuteReader();
            Hashtable existingGpls = new Hashtable();
            while (reader.Read())
            {
                // A repeated seriesid in the result makes Hashtable.Add throw, which ends in the
                // catch and returns false.
                existingGpls.Add(reader.GetString(0), null);
            }
            reader.Close(); reader = null;
            ArrayList newGpls = new ArrayList();
            for (int i = 0; i < gplConds.Length; i++)
            {
                if (!existingGpls.ContainsKey(gplConds[i]))
                {
                    newGpls.Add(gplConds[i]);
                    // Adding each new name to the set drops duplicates from the listing, so every
                    // name is inserted only once.
                    existingGpls.Add(gplConds[i], null);
                }
            }
            if (newGpls.Count > 0)
            {
                // Clearing newflag and inserting the new rows share one transaction. Either the
                // old rows lose their new mark and the new ones gain it together, or nothing
                // changes.
                modify = pooledConnection.BeginTransaction();
                cmd.Transaction = modify;
                cmd.CommandText = "update GEOSeriesLogCache set newflag='f' where  reltype='platform'";
                cmd.ExecuteNonQuery();
                for (int i = 0; i < newGpls.Count; i++)
                {
                    string platid = (string)newGpls[i];
                    // The id fills both the seriesid and acc columns. The three flag columns are
                    // new 't', dirty 'f' and priority 'f', using the positional order also used in
                    // checkForGEOUpdates.
                    cmd.CommandText = "insert into GEOSeriesLogCache values(@id,'platform',@id,'t','f','f','','',0,'','')";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@id", platid);
                    cmd.ExecuteNonQuery();
                }
                modify.Commit();
            }
            // The connection is returned on the success path here and on the failure path in the
            // catch.
            DatabasePool.checkIn(pooledConnection);
            return true;
        }
        catch (Exception)
        {
            if (modify != null)
                modify.Rollback();
            if (reader != null)
                reader.Close();
            DatabasePool.checkIn(pooledConnection);
        }
        return false;
    }
    /// <summary>
    /// Same as checkForGPLUpdates, but for series rows, which are written with the wider column
    /// list.
    /// </summary>
    protected bool checkForGSEUpdates(StreamReader sr)
    {
        SqlConnection pooledConnection = null;
        SqlDataReader reader = null;
        SqlTransaction modify = null;
        try
        {
            string[] gseConds = parseListing(parseDirectoryListing(sr));
            pooledConnection = DatabasePool.checkOut();
            // Same query shape as the platform check, limited to rows with type 'series'.
            string command = "select seriesid from GEOSeriesLogCache where reltype='series' and seriesid=acc";
            SqlCommand cmd = new SqlCommand(command, pooledConnection);
            reader = cmd.ExecuteReader();
            Hashtable existingGses = new Hashtable();
            while (reader.Read())
            {
                existingGses.Add(reader.GetString(0), null);
            }
            reader.Close(); reader = null;
            ArrayList newGses = new ArrayList();
            for (int i = 0; i < gseConds.Length; i++)
            {
                if (!existingGses.ContainsKey(gseConds[i]))
                {
                    newGses.Add(gseConds[i]);
                    existingGses.Add(gseConds[i], null);
                }
            }
            if (newGses.Count > 0)
            {
                modify = pooledConnection.BeginTransaction();
                cmd.Transaction = modify;
                cmd.CommandText = "update GEOSeriesLogCache set newflag='f' where  reltype='series'";
                cmd.ExecuteNonQuery();
                for (int i = 0; i < newGses.Count; i++)
                {
                    string gseid = (string)newGses[i];
                    // Uses the same eleven values as the platform insert, with the type set to
                    // 'series'.
                    cmd.CommandText = "insert into GEOSeriesLogCache values(@id,'series',@id,'t','f','f','','',0,'','')";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@id", gseid);
                    cmd.ExecuteNonQuery();
                }
                modify.Commit();
            }
            DatabasePool.checkIn(pooledConnection);
            return true;
        }
        catch (Exception)
        {
            if (modify != null)
                modify.Rollback();
            if (reader != null)
                reader.Close();
            DatabasePool.checkIn(pooledConnection);
        }
        return false;
    }

    /// <summary>
    /// Dataset names come straight from parseDirectoryListing without parseListing, so every listed
    /// filename stem is considered, whatever its prefix.
    /// </summary>
    protected bool checkForGDSUpdates(StreamReader sr)
    {

        SqlConnection pooledConnection = null;
        SqlDataReader reader = null;
        SqlTransaction modify = null;
        try
        {
            // Listing stems such as GDS507 are compared directly against stored seriesid values.
            string[] gdsConds = parseDirectoryListing(sr);
            pooledConnection = DatabasePool.checkOut();
            // This query has no seriesid=acc filter, so every dataset row counts as already known.
            string command = "select seriesid from GEOSeriesLogCache where reltype='dataset'";
            SqlCommand cmd = new SqlCommand(command, pooledConnection);
            reader = cmd.ExecuteReader();
            Hashtable existingGdss = new Hashtable();
            while (reader.Read())
            {
                existingGdss.Add(reader.GetString(0), null);
            }
            reader.Close(); reader = null;
            ArrayList newGdss = new ArrayList();
            for (int i = 0; i < gdsConds.Length; i++)
            {
                if (!existingGdss.ContainsKey(gdsConds[i]))
                {
                    newGdss.Add(gdsConds[i]);
                    existingGdss.Add(gdsConds[i], null);
                }
            }
            if (newGdss.Count > 0)
            {
                modify = pooledConnection.BeginTransaction();
                cmd.Transaction = modify;
                // The newflag reset is scoped to dataset rows, so series and platform marks are
                // left alone.
                cmd.CommandText = "update GEOSeriesLogCache set newflag='f' where  reltype='dataset'";
                cmd.ExecuteNonQuery();
                for (int i = 0; i < newGdss.Count; i++)
                {
                    string gdsid = (string)newGdss[i];
                    cmd.CommandText = "insert into GEOSeriesLogCache values(@id,'dataset',@id,'t','f','f','','',0,'','')";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@id", gdsid);
                    cmd.ExecuteNonQuery();
                }
                modify.Commit();
            }
            DatabasePool.checkIn(pooledConnection);
            return true;
        }
        catch (Exception)
        {
            if (modify != null)
                modify.Rollback();
            if (reader != null)
                reader.Close();
            DatabasePool.checkIn(pooledConnection);
        }
        return false;
    }

/// <summary>
/// Loads every cache row, indexes it by seriesid and then by acc, and compares the log entries
/// against that index. An unknown series is inserted with new 't', dirty 'f' and priority 'f'. An
/// unknown accession under a known series is inserted with new 'f', dirty 't' and priority 't'.
/// Pairs already cached are not written. Returns true on success and false after a rollback.
/// </summary>
protected bool checkForGEOUpdates(StreamReader resp)
{
    SqlConnection pooledConnection=null;
    SqlTransaction modify=null;
    SqlDataReader reader=null;
    try
    {
        pooledConnection = DatabasePool.checkOut();
        string command = "select seriesid,reltype,acc,newflag,priorityflag from GEOSeriesLogCache";
        SqlCommand cmd = new SqlCommand(command,pooledConnection);
        reader = cmd.ExecuteReader();
        ArrayList cacheList = new ArrayList();
        while(reader.Read())
        {
            SeriesCache sc = new SeriesCache();
            sc.seriesid = reader.GetString(0);
            sc.type = reader.GetString(1);
            sc.acc = reader.GetString(2);
            // Flag columns hold 't' or 'f', and the comparison ignores case. The dirty column is
            // not selected, so isDirty stays false on loaded rows.
            sc.isNew = reader.GetString(3).ToLower().Equals("t");
            sc.isPriority = reader.GetString(4).ToLower().Equals("t");
            cacheList.Add(sc);
        }
        reader.Close();reader=null;
        SeriesCache[] cacheArr = new SeriesCache[cacheList.Count];
        Array.Copy(cacheList.ToArray(),0,cacheArr,0,cacheArr.Length);
        //parseLog file
        SeriesCache[] logArr = parseLogFile(resp);
        Hashtable cacheBySeries = new Hashtable();
        for(int i=0;i<cacheArr.Length;i++)
        {
            // When the cache holds several rows with the same seriesid and acc, the first one read
            // is kept.
            if(!cacheBySeries.ContainsKey(cacheArr[i].seriesid))
            {
                cacheBySeries.Add(cacheArr[i].seriesid,new Hashtable());
            }
            Hashtable cacheByAcc = (Hashtable)cacheBySeries[cacheArr[i].seriesid];
            if(!cacheByAcc.ContainsKey(cacheArr[i].acc))
            {
                cacheByAcc.Add(cacheArr[i].acc,cacheArr[i]);
            }
        }
        bool newconds = false;
        ArrayList newlist = new ArrayList();
        for (int i = 0; i < logArr.Length;i++ )
        {
            if (cacheBySeries.ContainsKey(logArr[i].seriesid))
            {
                Hashtable cacheByAcc = (Hashtable)cacheBySeries[logArr[i].seriesid];
                if (cacheByAcc.ContainsKey(logArr[i].acc))
                {
                    SeriesCache existingSc = (SeriesCache)cacheByAcc[logArr[i].acc];
                    // These updates change only the in-memory log entry. The entry is not added to
                    // newlist, so it is never written back.
                    logArr[i].isPriority = true;
                    logArr[i].isDirty = existingSc.isDirty;
                    logArr[i].isNew = false;
                }
                else
                {
                    newconds = true;
                    logArr[i].isNew = false;
                    logArr[i].isDirty = true;
                    logArr[i].isPriority = true;
                    newlist.Add(logArr[i]);
                }
            }
            else
            {
                newconds = true;
                logArr[i].isNew = true;
                logArr[i].isDirty = false;
                logArr[i].isPriority = false;
                newlist.Add(logArr[i]);
            }
        }
        if (newconds)
        {
            modify = pooledConnection.BeginTransaction();
            cmd.Transaction = modify;
            // Unlike the per-kind checks, this reset clears newflag on series, platform and sample
            // rows before the inserts.
            cmd.CommandText = "update GEOSeriesLogCache set newflag='f' where reltype in ('series','platform','sample')";
            cmd.ExecuteNonQuery();
            // The initial values are overwritten for every row in the loop.
            char cnew='t',cpri='t',cdirt='t';
            for (int i = 0; i < newlist.Count;i++ )
            {
                SeriesCache sc = (SeriesCache)newlist[i];
                if(sc.isNew)
                    cnew = 't';
                else
                    cnew = 'f';
                if(sc.isPriority)
                    cpri = 't';
                else
                    cpri = 'f';
                if(sc.isDirty)
                    cdirt = 't';
                else
                    cdirt = 'f';
                cmd.CommandText = "insert into GEOSeriesLogCache values (@seriesid,@type,@acc,@new,@dirty,@priority,'','',0,'','')";
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@seriesid", sc.seriesid);
                cmd.Parameters.AddWithValue("@type", sc.type);
                cmd.Parameters.AddWithValue("@acc", sc.acc);
                cmd.Parameters.AddWithValue("@new", cnew.ToString());
                cmd.Parameters.AddWithValue("@dirty", cdirt.ToString());
                cmd.Parameters.AddWithValue("@priority", cpri.ToString());
                cmd.ExecuteNonQuery();
            }
            modify.Commit();
        }
        DatabasePool.checkIn(pooledConnection);
        return true;
    }
    catch(Exception)
    {
        if(modify!=null)
            modify.Rollback();
        if(reader!=null)
            reader.Close();
        DatabasePool.checkIn(pooledConnection);
    }
    return false;
    }
    /// <summary>
    /// Splits each line on spaces and tabs and skips the first two tokens, empty ones included. It
    /// also drops tokens of one character or less, and acts only when more than two tokens remain.
    /// Example: the line "x y Creating GSE5 now" leaves [Creating, GSE5, now], so GSE5 becomes the
    /// current series. A later "x y Adding public sample GSM9" records a sample GSM9 under GSE5.
    /// </summary>
    public SeriesCache[] parseLogFile(StreamReader sreader)
    {
        bool goon = true;
        string currentSeries=  null;    
        ArrayList conds = new ArrayList();
        while(goon)
        {
            try
            {
                string line = sreader.ReadLine();
                if(line==null)
                {
                    break;
                }
                ArrayList bitslist = new ArrayList();
                int count=0;
                foreach(string bit in line.Split(' ','\t'))
                {
                    string tmpbit = bit.Trim();
                    // Because short tokens are dropped before indexing, the positions in bits
                    // shift when a one-character word appears in a line.
                    if(tmpbit.Length>1&&count>1)
                        bitslist.Add(tmpbit);
                    count++;
                }
                string[] bits = new string[bitslist.Count];
                Array.Copy(bitslist.ToArray(),0,bits,0,bits.Length);
                if(bits.Length>2)
                {
                    if(bits[0].Equals("Creating"))
                    {
                        //new series
                        currentSeries = bits[1];
                    }
                    else if(bits[0].Equals("Finished"))
                    {
                        //finished, reset series title
                        currentSeries=null;
                    }
                    else if(bits[0].Equals("Adding")&&currentSeries!=null)
                    {
                        // An Adding line with fewer than four kept tokens throws on bits[3]. The
                        // empty catch below swallows it, and the line is skipped.
                        if(bits[1].Equals("public"))
                        {
                            SeriesCache sc = new SeriesCache();
                            sc.seriesid = currentSeries;
                            sc.acc = bits[3];
                            sc.type = bits[2];
                            sc.isNew=false;
                            sc.isDirty=false;
                            sc.isPriority=false;
                            conds.Add(sc);
                        }
                    }
                }
            }
            catch(Exception)
            {
            }
        }
        // Entries are returned in log order, and duplicates are not removed.
        SeriesCache[] retarr = new SeriesCache[conds.Count];
        Array.Copy(conds.ToArray(),0,retarr,0,retarr.Length);
        return retarr;
    }
    /// <summary>
    /// One cache row or log entry. The three flags map to the 't'/'f' new, dirty and priority
    /// columns.
    /// </summary>
    public class SeriesCache
    {
        public string seriesid=null,type=null,acc=null;
        public bool isNew=false,isDirty=false,isPriority=false;
    }
    /// <summary>
    /// Only constructs the process. The thread is not started here.
    /// </summary>
    public static void aMain(string[] args)
    {
        GEOBrowserProcess gbc = new GEOBrowserProcess();
    }
}
}
