/*
 * Periodically cleans orphaned rows out of a SQL Server database, truncates and shrinks its
 * transaction log, defragments indexes, refreshes statistics and shrinks the database, all on a
 * below-normal-priority background thread. Each pass of doMaintance runs osql commands through
 * runCommand and calls deleteResults and deleteAnnotations, which check connections out of
 * DatabasePool and always check them back in. The state the pass shares with other threads is
 * currentState, polled between phases to stop the loop, and PERFORMMAINTANCE, which makes the pass
 * skip its heavy phase and repeat sooner. PreStartMaintance is a separate one-shot step that sets
 * the server memory cap and removes orphaned libraries and groups.
 */
using System;
using System.Data.SqlClient;
using System.Collections;


using com.elvanex.util;

namespace com.elvanex.process
{
	/// <summary>
	/// Background process that keeps the database clean, defragmented and compact.
	/// </summary>
	public class DbMaintanceProcess : ProcessState
	{

        /// <summary>
        /// Stored by init from the constructor argument; the parameterless constructor passes true.
        /// </summary>
        protected bool FULL = false;
        /// <summary>
        /// Public so other threads can set it while a pass runs. Each pass clears it at its start;
        /// if it is true again when the cleanup ends, the pass skips defragmentation and shrinking
        /// and starts over after one minute, and during the long wait it ends the wait at the next
        /// five-minute check.
        /// </summary>
        public bool PERFORMMAINTANCE=false;

        /// <summary>
        /// Same as passing full = true to the other constructor.
        /// </summary>
        public DbMaintanceProcess():base()
        {

            init(true);
        }

        public DbMaintanceProcess(bool full)
        {

            init(full);
        }

        /// <summary>
        /// Only prepares the thread; nothing here starts it, so the thread runs doMaintance only
        /// once the thread is started.
        /// </summary>
        protected void init(bool full)
        {

            this.Id = "DATABASEMAINTANCEPROCESS";
            this.DisplayName = "Database maintance";
            // The thread body is doMaintance, which loops until currentState becomes Aborted or an
            // unexpected exception marks the process Failed.
            this.AssociatedThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.doMaintance));
            this.AssociatedThread.Name = "DatabaseMaintanceThread";
            // Below normal so the long-running cleanup yields the processor to the rest of the
            // program.
            this.AssociatedThread.Priority = System.Threading.ThreadPriority.BelowNormal;
        

            this.FULL = full;          
        } 
        
        /// <summary>
        /// Passwords of the database's logins, handed to osql in its environment
        /// (OSQLPASSWORD) and never on its command line, where any user listing processes sees it.
        /// </summary>
        protected const string SAPASSWORD = "SA_PASSWORD_PLACEHOLDER";
        protected const string DBPASSWORD = "PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Runs an external program without a window and blocks until it exits, with no timeout.
        /// The password goes to it in the environment variable OSQLPASSWORD.
        /// Returns its exit code, or -1 if it could not start or anything else throws. Callers in
        /// this class ignore the result, so a failed osql step never stops a pass.
        /// </summary>
        protected int runCommand(string cmd, string args, string password)
        {

            try
            {

                using(System.Diagnostics.Process p = new System.Diagnostics.Process())
                {

                p.StartInfo.Arguments = args;
                // UseShellExecute must be false for the EnvironmentVariables set below to reach
                // the child process.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.FileName = cmd;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.EnvironmentVariables["OSQLPASSWORD"] = password;
                

                p.Start();
                
                // WaitForExit has to come before ExitCode is read, because ExitCode throws while
                // the process is still running.
                p.WaitForExit();

                return p.ExitCode;

                }
            }
            catch(System.Exception e)
            {
                // Start failures, such as osql not being found on the path, end up here.
                return -1;
            }
        }
        
        /// <summary>
        /// Runs once, separately from the maintenance loop. The first try sets SQL Server's max
        /// server memory, in megabytes, through the sa login; the second removes libraries with no
        /// results and then groups with no library. It returns true once the second block finishes.
        /// runCommand catches its own exceptions, so a failing osql run does not make it return
        /// false.
        /// </summary>
        public bool PreStartMaintance()
        {

            string machine = System.Environment.MachineName;

            try
            {

                // getMaxCount returns 0 when a setting is not configured, and the code below
                // treats 0 as "use the default".
                int maxmemory = DatabasePool.getMaxCount("MAXMEMORY");
                int unlimitedMemorySetting = DatabasePool.getMaxCount("UNLIMITEDMEMORY");

                bool unlimitedmemory = true;

                // A nonzero UNLIMITEDMEMORY turns the cap on, not off. Example: MAXMEMORY = 0 and
                // UNLIMITEDMEMORY = 1 give chosenMemory = 512; UNLIMITEDMEMORY = 0 gives
                // 2147483647 whatever MAXMEMORY holds.
                if(unlimitedMemorySetting != 0) {

                    unlimitedmemory = false;

                }


                // 512 MB is the fallback cap when MAXMEMORY is unset.
                if(maxmemory == 0) {

                    maxmemory = 512;

                }

                int chosenMemory = maxmemory;

                 if(unlimitedmemory) {

                    chosenMemory = System.Int32.MaxValue;

                }

                // The instance name is built from the local machine name, so the server must run
                // on this machine as the named instance sagedb.
                string args = "-U sa -S "+machine+"\\sagedb -Q \"sp_configure 'max server memory',"+chosenMemory+";reconfigure\"";

                runCommand("osql",args,SAPASSWORD);


           }
            catch(System.Exception e) {



            }

            try
            {

                // Libraries without results go first, so the groups delete below also removes the
                // groups of the libraries that this statement has just deleted.
                runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"delete from libraryinfo where not exists(select 1 from result where libraryid=libraryinfo.id)\"",DBPASSWORD);

                runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"delete from groups where not exists(select 1 from libraryinfo where id=groups.libraryid)\"",DBPASSWORD);

                
                return true;

               

            }
            catch(System.Exception e) 
            {

                return false;
            }


        }
        
        /// <summary>
        /// Removes annotations that name a database no longer described in databasedescriptions
        /// </summary>
        /// <returns></returns>
        protected bool deleteAnnotations() 
        {

            
            System.Data.SqlClient.SqlConnection dbc=null;
            System.Data.SqlClient.SqlConnection dbc2=null;

            try
            {
                dbc = DatabasePool.checkOut();
                dbc2 = DatabasePool.checkOut();

                // Each phase picks one orphaned value at a time. The first looks for iddbname
                // values with no matching databasedescriptions row; the second does the same for
                // the dbname column.
                string sqlcmd =  "select iddbname from phenotyperelationships "+
                    " where not exists (select 1 from databasedescriptions "+
                    " where iddbname=phenotyperelationships.iddbname)";

            
                string sqlcmd2 = "select dbname from phenotyperelationships "+
                    " where not exists (select 1 from databasedescriptions "+
                    " where iddbname=phenotyperelationships.dbname)";


                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sqlcmd,dbc);
                // CommandTimeout is in seconds, so 300000 allows about 83 hours.
                cmd.CommandTimeout = 300000;


                bool more = true;
                bool byIddbname = true;

                // Each loop step deletes every row carrying the value just found, so the same
                // query returns a new value next time. When it returns nothing, the loop moves to
                // the second phase; when that returns nothing too, the loop ends.
                while(more == true) 
                {

                    
                    // ExecuteScalar returns only the first column of the first row, or null when
                    // there are no rows.
                    object scalar = cmd.ExecuteScalar();

                    if(scalar == null) 
                    {

                        // byIddbname true means the iddbname phase. Switching it to false also
                        // changes which column the delete below matches.
                        if(byIddbname == true) 
                        {

                            cmd.CommandText = sqlcmd2;
                            byIddbname = false;

                        } 
                        else 
                        {

                            more = false;
                        }
                        

                    } 
                    else 
                    {

                        

                        string dbname = scalar.ToString();
                        // The value is passed as a parameter rather than concatenated, because it
                        // comes from table data.
                        string sqlcmd3 = "delete from phenotyperelationships where iddbname=@dbname";

                        if(byIddbname == false) 
                        {

                            sqlcmd3 = "delete from phenotyperelationships where dbname=@dbname";
                        }

                        System.Data.SqlClient.SqlCommand cmd2 = new System.Data.SqlClient.SqlCommand(sqlcmd3,dbc2);
                        cmd2.Parameters.AddWithValue("@dbname", dbname);
                        cmd2.CommandTimeout = 300000;

                        cmd2.ExecuteNonQuery();

                        this.addMessage("deleted annotations "+dbname);
                        // Sleep(0) gives up the rest of the time slice so other threads can run
                        // between deletes.
                        System.Threading.Thread.Sleep(0);


                    }


                }
            

                // Both connections are checked back in on success here and, in the catch, on
                // failure, so the pool gets them back on either path.
                if(dbc != null) 
                {

                    DatabasePool.checkIn(dbc);
                }

                if(dbc2 != null) 
                {

                    DatabasePool.checkIn(dbc2);
                }

                
                return true;

            } 
            catch(System.Exception e) 
            {

                this.addMessage("Error communictaing to database reason: "+e);

                if(dbc != null) 
                {

                    DatabasePool.checkIn(dbc);
                }

                if(dbc2 != null) 
                {

                    DatabasePool.checkIn(dbc2);
                }

                return false;

            }

        
        }

        /// <summary>
        /// Fast path for deleteResults. If no result row belongs to an existing library, the whole
        /// result table is dropped and recreated empty inside one transaction, which avoids
        /// deleting row by row. It returns false, changing nothing, as soon as one result still has
        /// a live library, and also on any error.
        /// </summary>
        protected bool deleteAllResults() 
        {

            System.Data.SqlClient.SqlConnection dbc=null;
            System.Data.SqlClient.SqlTransaction tx = null;

            try
            {
              
                dbc = DatabasePool.checkOut();

                string sqlcmd =  "select distinct(libraryid) from result "+
                    " where  exists (select 1 from libraryinfo "+
                    " where id=result.libraryid)";

                
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sqlcmd,dbc);

                // Any returned row means at least one result must be kept, so the table cannot be
                // dropped.
                object scalar = cmd.ExecuteScalar();

                if(scalar != null) 
                {

                    DatabasePool.checkIn(dbc);

                    return false;

                } 


                tx = dbc.BeginTransaction();

                string dropTable = "drop table result";
                // The recreated table must keep the names resultpk_id and result_libraryid_index,
                // because doMaintance defragments indexes by those names.
                string createTable = "create table result (tagid varchar(50), libraryid int, value float,constraint resultpk_id PRIMARY KEY (tagid,libraryid))";
                string createIndex = "create index result_libraryid_index on result(libraryid)";

               

                System.Data.SqlClient.SqlCommand cmd2 = new System.Data.SqlClient.SqlCommand();
                cmd2.Connection=dbc;
                cmd2.Transaction=tx;

                
                cmd2.CommandText = dropTable;
                cmd2.ExecuteNonQuery();

                cmd2.CommandText=createTable;
                cmd2.ExecuteNonQuery();

                cmd2.CommandText = createIndex;
                cmd2.ExecuteNonQuery();

                


                // Drop, create and index commit together; on an error the catch rolls back, so the
                // old table survives.
                tx.Commit();

                // Cleared after the commit so the catch never tries to roll back a committed
                // transaction.
                tx=null;

                DatabasePool.checkIn(dbc);


                return true;

            } 
            catch(System.Exception e) 
            {

                if(tx != null) 
                {
                
                    tx.Rollback();
                }

            
                DatabasePool.checkIn(dbc);
             

                return false;

            }

        }


        /// <summary>
        /// Removes the results of libraries that no longer exist
        /// </summary>
        /// <returns></returns>
        protected bool deleteResults() 
        {

            // When the table could be dropped wholesale there is nothing left to delete, so the
            // result is true.
            if(this.deleteAllResults()) 
            {

                return true;

            }

            
            System.Data.SqlClient.SqlConnection dbc=null;
            System.Data.SqlClient.SqlConnection dbc2=null;
            System.Data.SqlClient.SqlDataReader rdr=null;


            // Turns false when a library id cannot be read as an Int32. That row is skipped, and
            // the method then reports failure even though the other deletions went through.
            bool allValid = true;

            try
            {
                // The reader holds dbc until it is closed, so the deletes run on the second
                // connection, dbc2.
                dbc = DatabasePool.checkOut();
                dbc2 = DatabasePool.checkOut();

                string sqlcmd =  "select distinct(libraryid) from result "+
                                " where  not exists (select 1 from libraryinfo "+
                                " where id=result.libraryid)";

                
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sqlcmd,dbc);

                cmd.CommandTimeout = 300000;
                // All orphaned ids are read into memory first and the reader is closed before any
                // delete starts.
                rdr = cmd.ExecuteReader();

                System.Collections.ArrayList libraryids = new ArrayList();

               

                while(rdr.Read())
                {

                    try
                    {

                        
                        libraryids.Add(rdr.GetInt32(0));

                 
                    } 
                    catch(System.Exception e) 
                    {

                        allValid = false;
                      

                    }

                }

                rdr.Close();
                rdr=null;

                // Ids are deleted ten per statement. Example with 23 ids: the batches cover
                // indexes 0-9, 10-19 and 20-22, and the messages read "deleted 10 results out of
                // 23", "deleted 10 results out of 13" and "deleted 3 results out of 3".
                int BATCHSIZE = 10;
                int count=0;

                while(count < libraryids.Count) 
                {

                    System.Text.StringBuilder batch = new System.Text.StringBuilder();

                    int last = count+BATCHSIZE;

                    // Clamps the final batch to the end of the list, so a partial batch never
                    // reads past it.
                    if(last >= libraryids.Count) 
                    {

                        last = libraryids.Count;
                    }

                    for(int i=count; i < last; i++)
                    {

                        // A comma goes before every id except the first one in the batch.
                        if(i != count)
                        {
                            batch.Append(", ");
                        }

                        batch.Append(libraryids[i].ToString());
                    }

                    // Concatenation is limited to ids read as Int32, so only numbers go into the
                    // IN list.
                    string sqlcmd2 = "delete from result where libraryid in ("+batch.ToString()+")";

                    System.Data.SqlClient.SqlCommand cmd2 = new System.Data.SqlClient.SqlCommand(sqlcmd2,dbc2);
                    
                    // 600000 seconds, about a week, for each batch delete.
                    cmd2.CommandTimeout = 600000;

                    cmd2.ExecuteNonQuery();

                    this.addMessage("deleted "+(last-count)+ " results out of "+(libraryids.Count-count));
                    System.Threading.Thread.Sleep(0);

                    // Advancing by BATCHSIZE rather than by last - count still ends the loop,
                    // because count then reaches or passes libraryids.Count.
                    count+=BATCHSIZE;
                }

   

                if(dbc != null) 
                {

                    DatabasePool.checkIn(dbc);
                }

                if(dbc2 != null) 
                {

                    DatabasePool.checkIn(dbc2);
                }
            
                // The caller treats false as an error and ends its next long wait after the first
                // five-minute check.
                return allValid;

            } 
            catch(System.Exception e) 
            {

                if(rdr != null) 
                {

                    rdr.Close();
                }

                this.addMessage("Error communictaing to database reason: "+e);

                if(dbc != null) 
                {

                    DatabasePool.checkIn(dbc);
                }

                if(dbc2 != null) 
                {

                    DatabasePool.checkIn(dbc2);
                }

                
                return false;
            }
        }


        /// <summary>
        /// Thread body. After a one-minute start delay, each pass truncates the log and deletes
        /// orphaned rows, then truncates the log again. Unless PERFORMMAINTANCE was set meanwhile,
        /// it also defragments indexes, updates statistics, shrinks the database and waits up to
        /// five hours. Aborted is checked between phases and during the wait.
        /// </summary>
        public void doMaintance()
        {

            System.Threading.Thread.Sleep(60000);

            string machine = System.Environment.MachineName;

            try
            {
              
                        while(true) 
                        {

                            // Read again on each pass, so a changed MAXFRAGMENTS takes effect on
                            // the next pass; 0 (unset) means a 10 percent logical fragmentation
                            // threshold.
                            int maxfragmentation=DatabasePool.getMaxCount("MAXFRAGMENTS");

                            if(maxfragmentation == 0) {

                                maxfragmentation = 10;

                            }

                            if(this.currentState == States.Aborted) 
                            {

                                return;
                            }

                            // Cleared before any work, so only a request made during this pass
                            // counts as a reason to repeat.
                            this.PERFORMMAINTANCE=false;
                            bool anErrorOccured=false;

                            this.addMessage("backing up transaction logs (pre-delete)");

                            // Truncates the log without backing it up, then shrinks the log file
                            // toward 2 MB, so the large deletes below start from a small log.
                            this.runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"BACKUP LOG sagedb WITH NO_LOG\"",DBPASSWORD);
                            this.runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"BACKUP LOG sagedb WITH TRUNCATE_ONLY\"",DBPASSWORD);
                            this.runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"DBCC SHRINKFILE(sagedb_log,2)\"",DBPASSWORD);


                            this.addMessage("checking experiment data integrety");


                            // Libraries with no group go first, so deleteResults below also
                            // removes the results of libraries deleted in this step.
                            this.runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"delete from libraryinfo " + 
                                " where not exists (select 1 from groups where libraryid=libraryinfo.id)\"",DBPASSWORD);

                            if(this.deleteResults()) 
                            {

                                this.addMessage("deleted results");

                            } 
                            else 
                            {

                                this.addMessage("delete results failed");
                                anErrorOccured=true;

                            }

                            this.addMessage("checking annotation data integrety");

                            // A failed step only sets anErrorOccured; the rest of the pass still
                            // runs.
                            if(this.deleteAnnotations()) 
                            {

                                this.addMessage("deleted annotations");

                            } 
                            else 
                            {

                                this.addMessage("delete annotations failed");
                                anErrorOccured=true;


                            }

							// Removes tag descriptions whose dbname has no databasedescriptions
							// entry.
							this.runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"delete from tagdescription " + 
								" where not exists (select 1 from databasedescriptions where iddbname=tagdescription.dbname)\"",DBPASSWORD);

                            this.addMessage("backing up transaction logs (post-delete)");

                            // Repeated after the deletes, because they fill the log again.
                            this.runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"BACKUP LOG sagedb WITH NO_LOG\"",DBPASSWORD);
                            this.runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"BACKUP LOG sagedb WITH TRUNCATE_ONLY\"",DBPASSWORD);
                            this.runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"DBCC SHRINKFILE(sagedb_log,2)\"",DBPASSWORD);





                            // True here means another request arrived during the cleanup, so the
                            // pass repeats after one minute instead of running the heavy steps.
                            if(this.PERFORMMAINTANCE) 
                            {

                                System.Threading.Thread.Sleep(60000);


                            } 
                            else 
                            {
                                if(this.currentState == States.Aborted) 
                                {

                                    return;
                                }

                         


                                this.addMessage("defragging experiment index");

                                // Rebuilds the fraglist scratch table from DBCC SHOWCONTIG output
                                // for one table. @execstr receives the indexdefrag command only
                                // when a row has LogicalFrag above the threshold; otherwise it
                                // stays NULL. The four commands after this one repeat the pattern
                                // for other table and index pairs.
                                this.runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"drop table fraglist;CREATE TABLE fraglist (ObjectName CHAR (255),ObjectId INT,IndexName CHAR (255),IndexId INT,Lvl INT,CountPages INT,CountRows INT,MinRecSize INT,MaxRecSize INT,AvgRecSize INT,ForRecCount INT,Extents INT,ExtentSwitches INT,AvgFreeBytes INT,AvgPageDensity INT,ScanDensity DECIMAL,BestCount INT,ActualCount INT,LogicalFrag DECIMAL,ExtentFrag DECIMAL);INSERT INTO fraglist EXEC ('DBCC SHOWCONTIG (result) WITH FAST, TABLERESULTS, NO_INFOMSGS');DECLARE @execstr   VARCHAR (255);select @execstr='dbcc indexdefrag(sagedb,result,resultpk_id)' from fraglist where logicalfrag>"+maxfragmentation+";exec(@execstr)\"",DBPASSWORD);

                                this.runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"drop table fraglist;CREATE TABLE fraglist (ObjectName CHAR (255),ObjectId INT,IndexName CHAR (255),IndexId INT,Lvl INT,CountPages INT,CountRows INT,MinRecSize INT,MaxRecSize INT,AvgRecSize INT,ForRecCount INT,Extents INT,ExtentSwitches INT,AvgFreeBytes INT,AvgPageDensity INT,ScanDensity DECIMAL,BestCount INT,ActualCount INT,LogicalFrag DECIMAL,ExtentFrag DECIMAL);INSERT INTO fraglist EXEC ('DBCC SHOWCONTIG (result) WITH FAST, TABLERESULTS, NO_INFOMSGS');DECLARE @execstr   VARCHAR (255);select @execstr='dbcc indexdefrag(sagedb,result,result_libraryid_index)' from fraglist where logicalfrag>"+maxfragmentation+";exec(@execstr)\"",DBPASSWORD);

                                this.addMessage("defragging annotation index");

                                this.runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"drop table fraglist;CREATE TABLE fraglist (ObjectName CHAR (255),ObjectId INT,IndexName CHAR (255),IndexId INT,Lvl INT,CountPages INT,CountRows INT,MinRecSize INT,MaxRecSize INT,AvgRecSize INT,ForRecCount INT,Extents INT,ExtentSwitches INT,AvgFreeBytes INT,AvgPageDensity INT,ScanDensity DECIMAL,BestCount INT,ActualCount INT,LogicalFrag DECIMAL,ExtentFrag DECIMAL);INSERT INTO fraglist EXEC ('DBCC SHOWCONTIG (phenotyperelationships) WITH FAST, TABLERESULTS, NO_INFOMSGS');DECLARE @execstr   VARCHAR (255);select @execstr='dbcc indexdefrag(sagedb,phenotyperelationships,phenotyperelationshipspk_id)' from fraglist where logicalfrag>"+maxfragmentation+";exec(@execstr)\"",DBPASSWORD);

							this.runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"drop table fraglist;CREATE TABLE fraglist (ObjectName CHAR (255),ObjectId INT,IndexName CHAR (255),IndexId INT,Lvl INT,CountPages INT,CountRows INT,MinRecSize INT,MaxRecSize INT,AvgRecSize INT,ForRecCount INT,Extents INT,ExtentSwitches INT,AvgFreeBytes INT,AvgPageDensity INT,ScanDensity DECIMAL,BestCount INT,ActualCount INT,LogicalFrag DECIMAL,ExtentFrag DECIMAL);INSERT INTO fraglist EXEC ('DBCC SHOWCONTIG (tagdescription) WITH FAST, TABLERESULTS, NO_INFOMSGS');DECLARE @execstr   VARCHAR (255);select @execstr='dbcc indexdefrag(sagedb,tagdescription,tagdescpk_id)' from fraglist where logicalfrag>"+maxfragmentation+";exec(@execstr)\"",DBPASSWORD);

                                this.runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"drop table fraglist;CREATE TABLE fraglist (ObjectName CHAR (255),ObjectId INT,IndexName CHAR (255),IndexId INT,Lvl INT,CountPages INT,CountRows INT,MinRecSize INT,MaxRecSize INT,AvgRecSize INT,ForRecCount INT,Extents INT,ExtentSwitches INT,AvgFreeBytes INT,AvgPageDensity INT,ScanDensity DECIMAL,BestCount INT,ActualCount INT,LogicalFrag DECIMAL,ExtentFrag DECIMAL);INSERT INTO fraglist EXEC ('DBCC SHOWCONTIG (phenotyperelationships) WITH FAST, TABLERESULTS, NO_INFOMSGS');DECLARE @execstr   VARCHAR (255);select @execstr='dbcc indexdefrag(sagedb,phenotyperelationships,phenotyperelationships_dbname_index)' from fraglist where logicalfrag>"+maxfragmentation+";exec(@execstr)\"",DBPASSWORD);

                                if(this.currentState == States.Aborted) 
                                {

                                    return;
                                }

                               

                                this.addMessage("updating experiment statistics");

                                // Statistics are refreshed after defragmentation and the deletes,
                                // so the optimizer sees the current row counts.
                                this.runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"update statistics result\"",DBPASSWORD);

                                this.addMessage("updating annotation statistics");

                                this.runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"update statistics phenotyperelationships\"",DBPASSWORD);

								this.runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"update statistics tagdescription\"",DBPASSWORD);


                                if(this.currentState == States.Aborted) 
                                {

                                    return;
                                }

                                this.addMessage("shrinking database");

                                // Leaves 20 percent free space in the database files.
                                this.runCommand("osql","-U sage -d sagedb -S "+machine+"\\sagedb -Q \"dbcc  shrinkdatabase(sagedb,20)\"",DBPASSWORD);



                                if(this.currentState == States.Aborted) 
                                {

                                    return;
                                }

                                this.addMessage("maintance complete");


                                //sleep for 5 mins * 60 samples = 300 mins

                                for(int i=0; i < 60; i++) 
                                {

                                    // Five-minute steps bound how long an abort or a new request
                                    // waits before it is noticed.
                                    System.Threading.Thread.Sleep(300000);

                                    if(this.currentState == States.Aborted)
                                    {

                                        return;
                                    }

                                    // After a failed pass, the wait ends at the first check, so
                                    // the next pass starts about five minutes later instead of
                                    // five hours.
                                    if(this.PERFORMMAINTANCE || anErrorOccured) 
                                    { 

                                        break;
                                    }

                                }
                            }

                        }

            



            }  
            catch(System.Exception e) 
            {


                // An abort requested through currentState ends quietly; the runtime rethrows a
                // ThreadAbortException at the end of the catch anyway.
                if(e is System.Threading.ThreadAbortException && this.currentState == States.Aborted) 
                {

                    return;
                } 
                
            
            
                // Any other exception ends the loop for good and marks the process Failed.
                this.addMessage("Internal error "+e);
                this.ChangeState(States.Failed);

            }

        }
	
	}
}
