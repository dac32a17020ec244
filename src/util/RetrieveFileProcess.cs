using System;
using System.IO;
using System.Net;
using System.Threading;
using ICSharpCode.SharpZipLib.GZip;
using com.elvanex.process;

namespace com.elvanex.util{
    public class RetrieveFileProcess : ProcessState{
        public string remoteLocation; // file on server to load
        public string fileName; // local cache file
        public System.Threading.ThreadStart th;

        /// <summary>
        /// Optional proxy settings, read when retrieveSoftFile starts; a null proxyName means no
        /// explicit proxy.
        /// </summary>
        public string proxyName;
        public int proxyPort;
        public string proxyUser;
        public string proxyPass;
        
        /// <summary>
        /// request, respstream and webClient are filled during a download and used by RequestAbort;
        /// each stays null until its branch runs.
        /// </summary>
        private System.Net.WebRequest request;
        private Stream respstream;
        /// <summary>
        /// Passed unchanged as the FTP request's method.
        /// </summary>
        public string METHOD = "get";
        private System.Net.WebClient webClient;

        public RetrieveFileProcess( String url, String fn ){
            Id = "RETRIEVESERIESSOFT";
            DisplayName = "Retrieve Soft File";
            th = new ThreadStart( retrieveSoftFile );
            AssociatedThread = new Thread( th );
            AssociatedThread.Name = "RetrieveSoftThread";	
            remoteLocation = url;
            fileName = fn;
        }

        /// <summary>
        /// Calls the base abort first, then closes each transfer object; each close has its own try
        /// so a null or already closed object doesn't stop the rest.
        /// </summary>
        public override void RequestAbort(){
            addMessage( "aborting thread" );
            base.RequestAbort();
            try{
                request.Abort();
            } catch( Exception ){
            }
            try{
                respstream.Close();
            } catch( Exception ){
            }
            try{
                webClient.Dispose();
            } catch( Exception ){
            }
        }

        public void retrieveSoftFile(){
            String zippedFile = null;
            try{
                addMessage( "started retrieve" );
                // Abort checks sit between the blocking steps, so an abort requested before this
                // point returns without touching the network.
                if( currentState == States.Aborted ){
                    return;
                }
                addMessage( "searching for " + remoteLocation );
                WebProxy proxy = null;
                // Setting a proxy changes GlobalProxySelection for the whole process, not only for
                // this request; without one it is put back to the system's default proxy.
                if( proxyName != null){
                    proxy = new WebProxy(proxyName, proxyPort);
                    proxy.BypassProxyOnLocal = true;
                    if( proxyUser != null ){
                        proxy.Credentials = new NetworkCredential( proxyUser, proxyPass );
                    } else{
                        proxy.Credentials = CredentialCache.DefaultCredentials;
                    }
                    GlobalProxySelection.Select = proxy;
                    addMessage( "connecting via proxy" );
                } else{
                    GlobalProxySelection.Select = WebRequest.GetSystemWebProxy();
                }
                
                if( remoteLocation.StartsWith( "ftp://" )){
                    addMessage( "using ftp" );
                    
                    WebRequest.RegisterPrefix("ftp://", new FtpRequestCreator());
                    
                    request=WebRequest.Create( remoteLocation );
                
                    // proxy is null here when no proxyName was set.
                    request.Proxy=proxy;
                                
                    Console.WriteLine( METHOD + "\t" + remoteLocation );
                    request.Method=METHOD;
                    request.Credentials=new NetworkCredential( "anonymous","guest@example.com" );
                
                    if( currentState == States.Aborted ){
                        return;
                    }		
                    System.Net.WebResponse response = null;    
                    try{
                        // If GetResponse throws, response stays null, and the GetResponseStream
                        // call below fails into the outer catch, which marks the process Failed.
                        response=request.GetResponse();
                    } catch( Exception ){
                    }
                    if( currentState == States.Aborted ){
                        return;
                    }		
                    addMessage( "got response" );
                                
                    respstream = response.GetResponseStream();
                    if( currentState == States.Aborted ){
                        return;
                    }		
                    addMessage( "file retrieved" );
                    // A .gz source is saved next to the target with an extra suffix: fileName
                    // a.txt downloads as a.txt.gz and is inflated into a.txt further down.
                    string downloadName = fileName;
                    if( remoteLocation.EndsWith( ".gz" )){
                        zippedFile = fileName + ".gz";
                        downloadName = fileName + ".gz";
                    }
                    if( respstream.CanRead ){
                        Stream writestream = File.Create( downloadName );
                        byte[] buf = new byte[2048];
                        // The copy loop checks for an abort after each 2048-byte block.
                        do {
                            int read=respstream.Read( buf,0,buf.Length );
                            if( read <= 0 )
                                break;
                            writestream.Write( buf, 0,read );
                        } while( currentState != States.Aborted );
                        if( currentState == States.Aborted ){
                            // On abort the partly written file stays on disk and only the write
                            // stream is closed.
                            writestream.Close();
                            return;
                        }		
                        writestream.Flush();
                        writestream.Close();
                        addMessage( "file written to local cache" );
                    }
                    response.Close();
                } else if( remoteLocation.StartsWith( "http://" )){
                    addMessage( "using http" );
                    // DownloadFile blocks until the transfer ends; RequestAbort can dispose this
                    // client from another thread.
                    webClient = new WebClient();
                    if( remoteLocation.EndsWith( ".gz" )){
                        zippedFile = fileName + ".gz";
                        webClient.DownloadFile( remoteLocation, zippedFile );
                    } else{
                        webClient.DownloadFile( remoteLocation, fileName );
                    }
                    addMessage( "file written to local cache" );
                } else if( remoteLocation.StartsWith( "file://" )){
                    addMessage( "using local" );
                    string copyFrom = remoteLocation.Substring( 7 );
                    File.Copy( copyFrom, fileName );
                    addMessage( "file written to local cache" );
                } else{
                    ChangeState( States.Failed );
                    addMessage( "No data available from location" );
                }
                
                if( zippedFile != null ){
                    Stream inStream = File.OpenRead( zippedFile );
                    Stream unzippedStream = null;
                    if( inStream.CanRead ){
                        if( zippedFile.EndsWith( ".gz" )){
                            // SharpZipLib's GZipInputStream inflates the saved bytes as they are
                            // read.
                            unzippedStream = new GZipInputStream( inStream );
                        } 
                        if( unzippedStream != null ){
                            addMessage( "inflatting file" );
                            FileStream writestream = File.Create( fileName );
                            byte[] buf = new byte[2048];
                            do {
                                int read=unzippedStream.Read( buf,0,buf.Length );
                                if( read <= 0 )
                                    break;
                                writestream.Write( buf, 0,read );
                            } while( currentState != States.Aborted );
                            if( currentState == States.Aborted ){
                                writestream.Close();
                                unzippedStream.Close();
                                return;
                            }		
                            writestream.Close();
                            unzippedStream.Close();
                            // The compressed copy is deleted only after a complete, non-aborted
                            // inflate.
                            File.Delete( zippedFile );
                            addMessage( "file decompressed" );
                        }
                        else {
                            ChangeState( States.Failed );
                            addMessage( "Unable to decompress remote file" );
                        }
                    } else{
                        ChangeState( States.Failed );
                        addMessage( "No data available from location" );
                    }
                }
                // Stopped means success to callers such as RetrieveDescriptionProcess, so a
                // branch above that already set Failed keeps it.
                if( currentState == States.Aborted || currentState == States.Failed ){
                    return;
                }		
                ChangeState( States.Stopped );
            } catch( Exception ae ){
                // An abort that interrupts the thread arrives as ThreadAbortException and returns
                // quietly; any other exception, even after an abort request, changes the state to
                // Failed.
                if( ae is ThreadAbortException && currentState == States.Aborted )
                    return;
                addMessage( "Network Error" );
                ChangeState( States.Failed );
            }
        }
        public static void aMain( String[] args ){
            RetrieveFileProcess process = new RetrieveFileProcess( "ftp://ftp.ncbi.nih.gov/pub/geo/data/geo/by_series/GSE100_family.soft.gz", 
                    "GSE100.txt" );
            process.RequestStart();
            while( true ){
                Thread.Sleep( 1000 );
            };
        }
    }
}
