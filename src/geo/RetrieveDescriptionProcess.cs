/*
 * Fills in empty descriptions in the GEOSeriesLogCache table, one row per pass, on a worker thread
 * run as a ProcessState. Each pass reruns a query for 'series' or 'dataset' rows whose description
 * is null or empty and takes the first id not yet in the run's fails table. It downloads a brief
 * record for that id through RetrieveFileProcess into a temp file, parses it, writes title,
 * description, type, sample count and keyword back to the row, and hands the parsed record to the
 * IDataChanged panel. Ids starting with "GDS" go through an HTML page and TempGEOParser, and all
 * others through a text page and GEOParser. The loop ends when no untried row remains; the pooled
 * connection is then checked in and the state becomes Stopped.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Threading;
using System.Text;
using com.elvanex.util;
using com.elvanex.process;

namespace com.elvanex.geo{
    public class RetrieveDescriptionProcess : ProcessState{
        string reltype;
        /// <summary>
        /// Receives each parsed record through setDescription; the call is made on the worker
        /// thread that runs retrieveDescriptions.
        /// </summary>
        IDataChanged panel;

        /// <summary>
        /// Only builds the thread around retrieveDescriptions; nothing runs until that thread is
        /// started.
        /// </summary>
        public RetrieveDescriptionProcess( string ntype, IDataChanged npanel ){
            Id = "RETRIEVEDESCRIPTIONS";
            DisplayName = "Retrieve Descriptions";
            AssociatedThread = new Thread( new ThreadStart( retrieveDescriptions ) );
            AssociatedThread.Name = "RetrieveDescriptionsThread";
            reltype = ntype;
            panel = npanel;
        }

        public void retrieveDescriptions(){
            SqlConnection conn = null;
            // Ids that failed in this run; as a local it starts empty on each call, so a failed
            // row is tried again only by a later run.
            Hashtable fails = new Hashtable();
            // Rerun on every pass instead of read once: an update that writes a non-empty
            // description drops its row from the result. Ordering by reltype puts 'dataset' rows
            // before 'series' rows.
            String sql = "select seriesid from GEOSeriesLogCache where (description is null OR len(description)<1) and reltype in ('series','dataset') order by reltype";
            // Waits one minute before the first query.
            Thread.Sleep( 60000 );            
            try{
                bool cont = true;
                conn = DatabasePool.checkOut();
                while( cont ){
                    SqlDataReader reader = null;
                    String toQuery = null;
                    try{
                        addMessage( "started description retrieval" );
                        // An abort leaves the loop, so the connection is checked in below.
                        if( currentState == States.Aborted ){
                            break;
                        }
                        // Each pass waits three seconds, so fetches start at most one every three
                        // seconds.
                        Thread.Sleep( 3000 );
                        SqlCommand comm = new SqlCommand( sql, conn );
                        try{
                            reader = comm.ExecuteReader();
                            // Takes the first id in result order that is not in fails; with rows
                            // A, B, C and A already failed, B is chosen.
                            while( reader.Read() ){
                                String seriesId = reader.GetString( 0 );
                                if( !fails.ContainsKey( seriesId ) ){
                                    toQuery = seriesId;
                                    reader.Close();
                                    break;
                                }
                            }
                            reader.Close();
                        } catch( Exception ){
                            reader.Close();
                        }
                        bool success = false;
                        // No untried row is left: cont becomes false and continue goes back to the
                        // loop test, so the loop ends and the connection is checked in.
                        if( toQuery == null ){
                            cont = false;
                            continue;
                        }
                        String sQuery = toQuery;
                        String fileName = GEODEFAULTS.GetTempFile( "none" );
                        // The number after the three-letter prefix goes into the page query, e.g.
                        // GDS123 asks for gds=123.
                        if( sQuery.StartsWith( "GDS" ) ){
                            // new core gds loader
                            String remoteLocation = "http://www.ncbi.nlm.nih.gov/geo/gds/gds_browse.cgi?gds=" + sQuery.Substring( 3, sQuery.Length - 3 );
                            fileName = GEODEFAULTS.GetTempFile( sQuery + "_brief.html" );
                            RetrieveFileProcess rF = new RetrieveFileProcess( remoteLocation, fileName );
                            // retrieveSoftFile is called directly, so the download runs on this
                            // thread and has finished when it returns; rF's state then tells
                            // whether it worked.
                            rF.retrieveSoftFile();
                            // Only Stopped counts as a finished download; any other state leaves
                            // success false and the id goes into fails further down.
                            if( rF.currentState == States.Stopped ){
                                TempGEOParser gp = new TempGEOParser( fileName );
                                // A page without a title is marked failed here and the pass pauses
                                // two minutes; the ContainsKey check after the branch keeps the id
                                // from being added a second time.
                                if( gp.title == null ){
                                    fails.Add( sQuery, null );
                                    Thread.Sleep( 120000 );
                                } else if( gp.title != null ){
                                    // got a result
                                    String title = gp.title;
                                    String description = gp.description;
                                    // Caps the stored description at 999 characters, so 1500
                                    // characters keep the first 999; an empty or missing
                                    // description takes the title instead.
                                    if( description != null && description.Length > 0 ){
                                        if( description.Length > 999 ){
                                            description = description.Substring( 0, 999 );
                                        }
                                    } else{
                                        description = title;
                                    }
                                    String type = gp.experimentType;
                                    int noSamples = gp.noSamples;
                                    String organism = gp.organism;
                                    
                                    // experimentType is defaulted on gp itself so the ToLower
                                    // calls below never see null. The type column uses the copy
                                    // taken before this line, so a missing type is stored as an
                                    // empty string, not "unknown".
                                    if( organism == null ) organism = "unknown";
                                    if( gp.experimentType == null ) gp.experimentType = "unknown";

                                    // For GDS rows the keyword column holds the organism.
                                    String update = "update GEOSeriesLogCache set description=@description,title=@title" +
                                                    ", type=@type,noSamples=@noSamples" +
                                                    ",keyword=@keyword where seriesid=@seriesid";
                                    comm.CommandText = update;
                                    comm.Parameters.Clear();
                                    comm.Parameters.AddWithValue( "@description", description ?? "" );
                                    comm.Parameters.AddWithValue( "@title", title ?? "" );
                                    comm.Parameters.AddWithValue( "@type", type ?? "" );
                                    comm.Parameters.AddWithValue( "@noSamples", noSamples );
                                    comm.Parameters.AddWithValue( "@keyword", organism );
                                    comm.Parameters.AddWithValue( "@seriesid", sQuery );
                                    // The select's reader is already closed, which frees the
                                    // connection for this update.
                                    comm.ExecuteNonQuery();
                                    
                                    // now update client
                                    GEODataset gd = new GEODataset();
                                    gd.Title = title;
                                    gd.Id = sQuery;
                                    gd.TotalSamples = noSamples;
                                    // The panel gets gp's organism and description as parsed,
                                    // possibly null and uncut, while the table got the defaults
                                    // and the 999-character cut.
                                    gd.Organism = gp.organism;
                                    gd.Description = gp.description;
                                    
                                    // The array type is chosen by prefix of the lower-cased
                                    // experiment type: "Dual channel ..." maps to DUAL_CHANNEL,
                                    // and "unknown" falls to UNKNOWN.
                                    if( gp.experimentType.ToLower().StartsWith( "single channel" )){
                                        gd.ArrayType = SampleType.SINGLE_CHANNEL;
                                    } else if( gp.experimentType.ToLower().StartsWith( "dual channel" )){
                                        gd.ArrayType = SampleType.DUAL_CHANNEL;
                                    } else if( gp.experimentType.ToLower().StartsWith( "sage" )){
                                        gd.ArrayType = SampleType.SAGE;
                                    } else {
                                        gd.ArrayType = SampleType.UNKNOWN;
                                    }
                                    panel.setDescription( sQuery, gd );
                                    success = true;
                                }
                            }
                            // Removes the temp file after the parse, whatever it found.
                            if( File.Exists( fileName ))
                                File.Delete( fileName );
    
                        } else{
                        
                            // a normal series / sample id
                            String remoteLocation = "http://www.ncbi.nlm.nih.gov/geo/query/acc.cgi?targ=self&form=text&view=brief&acc=" +
                                                    sQuery;
                            // Non-GDS ids request the brief text view of the record.
                            fileName = GEODEFAULTS.GetTempFile( sQuery + "_brief.txt" );
                            RetrieveFileProcess rF = new RetrieveFileProcess( remoteLocation, fileName );
                            rF.retrieveSoftFile();
                            if( rF.currentState == States.Stopped ){
                                GEOParser gp = new GEOParser( fileName );
                                // Every series in the parsed record updates the same seriesid row
                                // in turn, so with two series the table keeps the second one's
                                // values while the panel receives both.
                                if( gp.Series != null && gp.Series.Length != 0 ){
                                    for( int i = 0; i < gp.Series.Length; i++ ){
                                        // got a result
                                        String title = gp.Series[i].Title;
                                        String description = title;
                                        try{
                                            // Description[0] throws when the array is null or
                                            // empty, and the catch then keeps the title.
                                            description = gp.Series[i].Description[0];
                                            if( description != null && description.Length > 0 ){
                                                if( description.Length > 999 ){
                                                    description = description.Substring( 0, 999 );
                                                }
                                            } else{
                                                description = title;
                                            }
                                        } catch( Exception ){
                                            description = title;
                                        }
                                        String type = gp.Series[i].Type;
                                        int noSamples = gp.Series[i].SampleIds.Length;
                                        StringBuilder keybuffer = new StringBuilder();
                                        if( gp.Series[i].Keyword != null ){
                                            // Joins keywords with bare commas, so ["a", "b"] gives
                                            // "a,b"; no keywords gives an empty string.
                                            for( int j = 0; j < gp.Series[i].Keyword.Length; j++ ){
                                                if( j != 0 )
                                                    keybuffer.Append( "," );
                                                keybuffer.Append( gp.Series[i].Keyword[j] );
                                            }
                                        }
                    
                                        String keyword = keybuffer.ToString();
                                        String update = "update GEOSeriesLogCache set description=@description,title=@title" +
                                                        ", type=@type,noSamples=@noSamples" +
                                                        ",keyword=@keyword where seriesid=@seriesid";
                                        comm.CommandText = update;
                                        // The same command runs once per series, so parameters are
                                        // cleared each time and every update carries only its own
                                        // six.
                                        comm.Parameters.Clear();
                                        comm.Parameters.AddWithValue( "@description", description ?? "" );
                                        comm.Parameters.AddWithValue( "@title", title ?? "" );
                                        comm.Parameters.AddWithValue( "@type", type ?? "" );
                                        comm.Parameters.AddWithValue( "@noSamples", noSamples );
                                        comm.Parameters.AddWithValue( "@keyword", keyword );
                                        comm.Parameters.AddWithValue( "@seriesid", sQuery );
                                        comm.ExecuteNonQuery();
                                        panel.setDescription( sQuery, gp.Series[i] );
                                        success = true;
                                    }
                                }
                            }
                            if( File.Exists( fileName ))
                                File.Delete( fileName );
                        }
                        // Only a failed id is recorded; a successful one leaves the query through
                        // its new description.
                        if( success ){
                            addMessage( "Retrieved " + sQuery );
                        } else if( !fails.ContainsKey( sQuery )) 
                            fails.Add( sQuery, null );
                    } catch( Exception ae ){
                        // Any other error waits two minutes and goes on. The id is added to fails,
                        // so a row that always throws is not picked again in this run.
                        if( ae is ThreadAbortException && currentState == States.Aborted )
                            return;
                        // toQuery is still null when the select itself threw, so no id is marked
                        // and the same pass repeats after the wait.
                        if( toQuery != null && !fails.ContainsKey( toQuery ))
                            fails.Add( toQuery, null );
                        addMessage( "Network Error -attempting automatic restart" );
                        addMessage( "Reason : " + ae.ToString() );
                        Thread.Sleep( 120000 );
                        continue;
                    }
                }
                // Reached when no untried row remains or after an abort breaks out; the connection
                // goes back to the pool before the state changes.
                DatabasePool.checkIn( conn );
                addMessage( "Finished description retrieval" );
                // An aborted run keeps its Aborted state instead of becoming Stopped.
                if( currentState == States.Aborted ){
                    return;
                }
                ChangeState( States.Stopped );
            } catch( Exception ae2 ){
                DatabasePool.checkIn( conn );
                if( ae2 is ThreadAbortException && currentState == States.Aborted )
                    return;
                addMessage( "Network Error" );
                ChangeState( States.Failed );
            }
        }
    }
}
