/*
 * Runs a background control loop that moves download items from the database through stages:
 * fetch, optional conversion, GEO parsing, data loading and completion. Each pass of
 * backgroundProcess picks one item, starts a worker process for its current stage, maps that
 * worker to the item id in idToProcessTable, and blocks by polling WaitForIt. Workers report back
 * through stateChanged, which records the item's new state, notifies downLoadHandler subscribers,
 * drops the worker from the table and clears WaitForIt so the loop can move on. checkIfDead also
 * clears WaitForIt when the worker has left the table or its thread has ended, and AbortItem asks
 * the worker for a given id to abort.
 */
namespace com.elvanex.process
{
	using System.Data.SqlClient;
	using System.Collections;
	using System.Runtime.CompilerServices;
	using System.Threading;
	using com.elvanex.util;
	using com.elvanex.geo;


	public class DataProcess: ProcessState {

        /// <summary>
        /// Each worker is registered here before it starts, except the ConvertFileProcess.
        /// </summary>
        private ThreadManager threadManager = null;
		/// <summary>
		/// When true, the four proxy fields below are copied onto each RetrieveFileProcess. They
		/// are not read otherwise.
		/// </summary>
		public bool UseProxy = false;
		public string proxyName = null;
		public int proxyPort = -1;
		public string proxyUser = null;
		public string proxyPass = null;
		/// <summary>
		/// Backing delegate for downLoadHandler. It is null while nobody is subscribed, which is
		/// why every raise checks it first.
		/// </summary>
		private DownLoadEventHandler downLoadListeners;

		/// <summary>
		/// Consumers added here reach each GEOParseProcess the loop creates, because
		/// IDataItemConsumerList is passed to its constructor.
		/// </summary>
		public void AddConsumer(IDataItemConsumer consumer){
			IDataItemConsumerList.Add(consumer);
		}

		public event DownLoadEventHandler downLoadHandler {
			// Synchronized takes a lock on the instance, so concurrent subscribe and unsubscribe
			// calls do not interleave. Raising the event reads the field without that lock.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				downLoadListeners += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				downLoadListeners -= value;
			}
		}

        /// <summary>
        /// Finds the first worker mapped to id by scanning the table and only requests its abort.
        /// The entry is removed later, when stateChanged sees the Aborted state. Returns false when
        /// no worker is mapped to id.
        /// </summary>
        public bool AbortItem(string id)
        {
            foreach(ProcessState ps in idToProcessTable.Keys)
            {
                if(idToProcessTable[ps].Equals(id))
                {
                    ps.RequestAbort();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps each running worker to the id of its item. The workers are the keys, so every
        /// lookup by id is a linear scan.
        /// </summary>
        private Hashtable idToProcessTable = new Hashtable();
        /// <summary>
        /// Set while backgroundProcess waits on a worker. The poll loops end only when stateChanged
        /// or checkIfDead sets it back to false.
        /// </summary>
        protected bool WaitForIt = false;
		public ArrayList IDataItemConsumerList = new ArrayList();
        /// <summary>
        /// The control thread is created and named here but not started.
        /// </summary>
        public DataProcess(ThreadManager tm) 
        {
			this.threadManager = tm;
            Id = "BACKGROUNDCONTROL";
            DisplayName = "Background control process";
            AssociatedThread = new Thread(new ThreadStart(this.backgroundProcess));
            AssociatedThread.Name = "BackgroundControlThread";
        }

        /// <summary>
        /// Started notifications are ignored, and so are senders no longer in the table, so a
        /// callback that arrives after removal changes nothing.
        /// </summary>
        public void stateChanged(ProcessState sender, StateChangedEventArgs args)
        {

            if (sender.currentState == States.Started)
            {
                //do nothing yet as it wll only confuse the display
                return;
            }
            

            if (!idToProcessTable.ContainsKey(sender))
                return;
  
            string id = (string)idToProcessTable[sender];
            DownLoadItem dli = DownLoadItem.getDownLoadItem(id);
            
            // Running promotes an item still in NONE to STARTED and returns without releasing the
            // wait, because the worker is still busy.
            if (sender.currentState == States.Running)
            {
         
                if (dli.dstate == DownLoadState.NONE)
                {
                    dli.dstate = DownLoadState.STARTED;
                    DownLoadItem.setDownLoadItem(id, dli);
                }

                if (downLoadListeners != null)
                    downLoadListeners(this, new DownLoadEventArg(dli, DownLoadEventArg.MODE.BOTH));

                return;
            }
            else if (sender.currentState == States.Aborted)
            {

                // Aborted and Failed do not return. The type checks below then run for the same
                // sender, so listeners can be told twice and Remove can be called on a key that is
                // already gone, which Hashtable ignores.
                if (dli.dstate != DownLoadState.ABORTED)
                {
                    dli.dstate = DownLoadState.ABORTED;
                    DownLoadItem.setDownLoadItem(id, dli);
                }

                idToProcessTable.Remove(sender);
                if (downLoadListeners != null)
                    downLoadListeners(this, new DownLoadEventArg(dli, DownLoadEventArg.MODE.BOTH));

                this.WaitForIt = false;
                sender.removeEvents();
                // With all set to false, only the header-keyed metadata call is made and the file
                // named by extraInfo is deleted.
                this.tidyUpResources(dli, false);
            }
            else if (sender.currentState == States.Failed)
            {
                // The file is removed while extraInfo still names it, before the message takes its place.
                this.tidyUpResources(dli, false);
                if (dli.dstate != DownLoadState.FAILED)
                {
                    dli.dstate = DownLoadState.FAILED;
                    dli.extraInfo = sender.getLastMessage();
                    DownLoadItem.setDownLoadItem(id, dli);
                }
                if (downLoadListeners != null)
                    downLoadListeners(this, new DownLoadEventArg(dli, DownLoadEventArg.MODE.BOTH));

                idToProcessTable.Remove(sender);
                this.WaitForIt = false;
                sender.removeEvents();
            }

            // From here the checks depend on the worker type. They run for every state except
            // Started and Running, and each one ends by releasing the wait in backgroundProcess.
            if (sender is RetrieveFileProcess)
            {
                if (sender.currentState == States.Stopped)
                {
                    if (dli.dstate != DownLoadState.DOWNLOADED)
                    {
                        dli.dstate = DownLoadState.DOWNLOADED;
                        dli.isPaused = false;
                        // extraInfo now carries the worker's fileName into the next stage, where
                        // backgroundProcess reads it.
                        dli.extraInfo = ((RetrieveFileProcess)sender).fileName;
                        DownLoadItem.setDownLoadItem(id, dli);
                    }
                }
                if (downLoadListeners != null)
                    downLoadListeners(this, new DownLoadEventArg(dli, DownLoadEventArg.MODE.BOTH));

                idToProcessTable.Remove(sender);
                sender.removeEvents();
                this.WaitForIt = false;
            }
            // No item state is set for the converter here; listeners are told and the wait is
            // released.
            if (sender is ConvertFileProcess)
            {
                if (downLoadListeners != null)
                    downLoadListeners(this, new DownLoadEventArg(dli, DownLoadEventArg.MODE.BOTH));

                idToProcessTable.Remove(sender);
                sender.removeEvents();
                this.WaitForIt = false;
            }
            if (sender is GEOParseProcess)
            {
                GEOParseProcess gpp = (GEOParseProcess)sender;
                // The parser is attached to the item on every callback that reaches this point,
                // including Aborted and Failed, before the state is checked.
                dli.parsedObject = gpp.geoParser;
                if (sender.currentState == States.Stopped)
                {
                  if (dli.dstate != DownLoadState.PARSED)
                  {
                      dli.dstate = DownLoadState.PARSED;
                      // The parsed file's name goes into extraInfo, where the DataLoaderProcess
                      // stage reads it.
                      dli.extraInfo = gpp.fileName;
                      DownLoadItem.setDownLoadItem(id, dli);
                  }
                }
                if (downLoadListeners != null)
                    downLoadListeners(this, new DownLoadEventArg(dli, DownLoadEventArg.MODE.BOTH));

                idToProcessTable.Remove(sender);
                sender.removeEvents();
                this.WaitForIt = false;
            }
            if (sender is DataLoaderProcess)
            {
                if (sender.currentState == States.Stopped)
                {
                    if (dli.dstate != DownLoadState.LOADED)
                    {
                        // extraInfo is left unchanged, so the later full tidy-up can still delete
                        // that file.
                        dli.dstate = DownLoadState.LOADED;
      
                        DownLoadItem.setDownLoadItem(id, dli);
                    }
                }
                if (downLoadListeners != null)
                    downLoadListeners(this, new DownLoadEventArg(dli, DownLoadEventArg.MODE.BOTH));

                idToProcessTable.Remove(sender);
                sender.removeEvents();

                this.WaitForIt = false;
            }



        }

        /// <summary>
        /// Releases the wait when the worker for id has already left the table or its thread is no
        /// longer alive. A dead worker is dropped from the table without any change to the item's
        /// state.
        /// </summary>
        public void checkIfDead(string id)
        {
            ProcessState running = null;
            foreach(ProcessState ps in idToProcessTable.Keys)
            {
                if(idToProcessTable[ps].Equals(id))
                {
                    running = ps;
                    break;
                }
            }
            if(running == null)
            {
                WaitForIt = false;
                return;
            }
            if(running.AssociatedThread.IsAlive)
                return;
            idToProcessTable.Remove(running);
            WaitForIt = false;
        }

        /// <summary>
        /// Each pass picks one item, advances it by at most one stage and then sleeps 10 seconds.
        /// No statement here sets keepGoing to false.
        /// </summary>
        public void backgroundProcess() 
		{

            if (currentState == States.Aborted)
            {
                return;
            }

            addMessage("Starting background control");

            SqlConnection conn = null;
            bool keepGoing = true;
            while (keepGoing)
            {
       
                WaitForIt = false;
                // A connection handed back by the last pass must not be handed back again.
                conn = null;
                try
                {
                    conn = DatabasePool.checkOut();


                    // ExecuteScalar returns only the first column of the first row, so each pass
                    // handles only the highest-priority unpaused item in one of the six listed
                    // states. FAILED, ABORTED and COMPLETE items are never selected.
                    string whichOne = "select id from Downloadtable where isPaused='N' AND (state="+DownLoadItem.getDownLoadState(DownLoadState.NONE)+" OR state="+DownLoadItem.getDownLoadState(DownLoadState.LOADED)+" OR state="+DownLoadItem.getDownLoadState(DownLoadState.STARTED)+" OR state="+DownLoadItem.getDownLoadState(DownLoadState.DOWNLOADED)+" OR state="+DownLoadItem.getDownLoadState(DownLoadState.CONVERTED)+" OR state="+DownLoadItem.getDownLoadState(DownLoadState.PARSED)+") order by priority desc";
            
					SqlCommand sqlc = new SqlCommand(whichOne, conn);

                    string id = (string)sqlc.ExecuteScalar();
                    
                    DownLoadItem dli = DownLoadItem.getDownLoadItem(id);
					// The url and type entries in this key/value list drive the early stages.
					DictionaryEntry[] metaInformation = 
						DownLoadItem.getMetaInformation(id);




                    if (dli != null)
                    {
                        // Listeners hear about the picked item on every pass, whatever its state.
                        // An item in STARTED gets only this notification, because no branch below
                        // matches that state.
                        if (downLoadListeners != null)
                            downLoadListeners(this, new DownLoadEventArg(dli, DownLoadEventArg.MODE.BOTH));

                        if (dli.dstate == DownLoadState.NONE )
                        {
                        
                            addMessage(id+" in start state");
                            dli.dstate = DownLoadState.STARTED;
                            DownLoadItem.setDownLoadItem(id, dli);

                            // Before a new download, header metadata is cleared and any file that
                            // extraInfo currently names is deleted.
                            this.tidyUpResources(dli, false);
                            string url = null;
                            if (metaInformation != null && metaInformation.Length > 0)
                            {
                                // There is no break, so if url appears more than once the last
                                // entry wins.
                                for (int i = 0; i < metaInformation.Length; i++)
                                {
                                    if (metaInformation[i].Key.Equals("url"))
                                    {
                                        url = metaInformation[i].Value.ToString();
                                    }
                                }
                            }
                            // An item without a url goes straight to FAILED, a state the query no
                            // longer selects.
                            if (url == null)
                            {
                                // not good as we can't get at the url
                                // tell someone that we can't get the url
                                dli.extraInfo = "location for " + dli.id + " unknown";
                                dli.dstate = DownLoadState.FAILED;
                                DownLoadItem.setDownLoadItem(id, dli);
                      
                                if (downLoadListeners != null)
                                    downLoadListeners(this, new DownLoadEventArg(dli, DownLoadEventArg.MODE.BOTH));
                            }

                            if (url != null)
                            {
                                // The target path comes from GEODEFAULTS.GetTempFile for the item
                                // id. On Stopped, stateChanged moves the item to DOWNLOADED with
                                // the worker's fileName in extraInfo.
                                RetrieveFileProcess rfp = new RetrieveFileProcess(url, GEODEFAULTS.GetTempFile(dli.id));
                                if (this.UseProxy)
                                {
                                    rfp.proxyName = this.proxyName;
                                    rfp.proxyPass = this.proxyPass;
                                    rfp.proxyPort = this.proxyPort;
                                    rfp.proxyUser = this.proxyUser;
                                }
                                threadManager.RegisterThread(rfp);
                                // The table entry and the handler are in place before
                                // RequestStart, so the worker's first state change can be matched
                                // to its id.
                                idToProcessTable.Add(rfp, id);
                                rfp.stateHandler += new StateChangedEventHandler(stateChanged);
                                rfp.RequestStart();

                                WaitForIt = true;
                                // Polls every 5 seconds until stateChanged or checkIfDead clears
                                // WaitForIt; the control thread does nothing else in the meantime.
                                while (WaitForIt == true)
                                {
                                    Thread.Sleep(0);
                                    // remove me out of the table if need be
                                    checkIfDead(id);
                                    Thread.Sleep(5000);
                                }



                            }
                        }
                        else if (dli.dstate == DownLoadState.DOWNLOADED)
                        {
                           




                            string type = null;

                            if (metaInformation != null && metaInformation.Length > 0)
                            {
                                for (int i = 0; i < metaInformation.Length; i++)
                                {
                                    // The last type entry wins here, while the LOADED branch stops
                                    // at the first one.
                                    if (metaInformation[i].Key.Equals("type"))
                                    {
                                        type = metaInformation[i].Value.ToString();

                                    }
                                }
                            }
                            if (type == null)
                            {
                                // urk should never happen
                                dli.dstate = DownLoadState.FAILED;
                                
                                DownLoadItem.setDownLoadItem(dli.id, dli);
                                if (downLoadListeners != null)
                                    downLoadListeners(this, new DownLoadEventArg(dli, DownLoadEventArg.MODE.BOTH));

                            }
                            else if (type.Equals("unknown"))
                            {

                                // The type unknown sends the downloaded file named by extraInfo
                                // through conversion first.
                                ConvertFileProcess cfp = new ConvertFileProcess(dli, dli.extraInfo);
                                cfp.stateHandler += new StateChangedEventHandler(stateChanged);
                                idToProcessTable.Add(cfp, id);
                                cfp.RequestStart();
                                WaitForIt = true;
                                while (WaitForIt == true)
                                {
                                    Thread.Sleep(5000);
                                    // remove me out of the table if need be
                                    checkIfDead(id);
                                }
                            }
                            else
                            {
                                // Any other type skips conversion and is marked CONVERTED
                                // directly, so a later pass parses it.
                                dli.dstate = DownLoadState.CONVERTED;

                                DownLoadItem.setDownLoadItem(dli.id, dli);
                                if (downLoadListeners != null)
                                    downLoadListeners(this, new DownLoadEventArg(dli, DownLoadEventArg.MODE.BOTH));

                            }
                        }
                        else if (dli.dstate == DownLoadState.CONVERTED )
                        {
                           
                           
                            addMessage(id+" in downloaded state");
                            // Parses the file named by extraInfo. On Stopped, stateChanged sets
                            // PARSED and stores the file name for loading.
                            GEOParseProcess gpp = new GEOParseProcess(dli, dli.extraInfo, this.IDataItemConsumerList);
                            threadManager.RegisterThread(gpp);
                            idToProcessTable.Add(gpp, id);
                            gpp.stateHandler += new StateChangedEventHandler(stateChanged);
                            gpp.RequestStart();

                            WaitForIt = true;
                            while (WaitForIt == true)
                            {
                                Thread.Sleep(5000);
                                // remove me out of the table if need be
                                checkIfDead(id);

                            }

                        }
                        else if (dli.dstate == DownLoadState.PARSED )
                        {
                            addMessage(id + " in parsed state");
                            // Loads using the id and the parsed file named by extraInfo. On
                            // Stopped, the item becomes LOADED.
                            DataLoaderProcess dproc = new DataLoaderProcess(id, dli.extraInfo);
                            threadManager.RegisterThread(dproc);
                            idToProcessTable.Add(dproc, id);
                            dproc.stateHandler += new StateChangedEventHandler(stateChanged);
                            dproc.RequestStart();

                            WaitForIt = true;
                            while (WaitForIt == true)
                            {
                                Thread.Sleep(5000);
                                // remove me out of the table if need be
                                checkIfDead(id);
                               
                            }
                        }
                        else if (dli.dstate == DownLoadState.LOADED )
                        {

                            addMessage(id+" in loaded state");

														
							// Defaults to unknown, so a missing type yields BOTH. For example,
							// platform gives PLATFORM, dataset or sample gives DATA, and anything
							// else gives BOTH.
							string type = "unknown";

							if (metaInformation != null && metaInformation.Length > 0)
							{
								for (int i = 0; i < metaInformation.Length; i++)
								{
									if (metaInformation[i].Key.Equals("type"))
									{
										type = metaInformation[i].Value.ToString();
										break;
									}
								}
							}
							DownLoadEventArg.MODE modeOfEvent = DownLoadEventArg.MODE.BOTH;
							if(type.Equals("platform"))
							{
								modeOfEvent = DownLoadEventArg.MODE.PLATFORM;
							}
							else if(type.Equals("dataset") || type.Equals("sample"))
							{
								modeOfEvent = DownLoadEventArg.MODE.DATA;
							}


                            // The full tidy-up removes all of the item's metadata and its file
                            // before it is marked COMPLETE, and the query no longer selects it
                            // after that.
                            tidyUpResources(dli, true);

                            dli.dstate = DownLoadState.COMPLETE;
                            DownLoadItem.setDownLoadItem(dli.id, dli);
                        
                            if (downLoadListeners != null)
                                downLoadListeners(this, new DownLoadEventArg(dli,modeOfEvent));
                        }
                        
                        
                    }

                    DatabasePool.checkIn(conn);
                }
                catch (System.Exception e)
                {
                    addMessage("Internal error " + e);
                    // Also runs when checkOut itself threw, in which case conn is still null.
                    DatabasePool.checkIn(conn);
                }

                // This pause also follows an error, so the same item is tried again no sooner than
                // 10 seconds later.
                System.Threading.Thread.Sleep(10000);
                
            }
        }

        /// <summary>
        /// all selects full metadata removal; otherwise the header-keyed overload is called. Errors
        /// from the metadata calls are swallowed, and a failed delete is only written to the
        /// console.
        /// </summary>
        public void tidyUpResources(DownLoadItem dli, bool all)
        {
            try
            {
                
                if (all)
                {
                    /* delete all the metainformation and the header */
                    DownLoadItem.removeAllMetaInformation(dli.id);
                }
                else
                {
                    DownLoadItem.removeAllMetaInformation(dli.id, "header");
                }

                try
                {
                    // extraInfo can hold a message instead of a path. File.Exists returns false
                    // for null or a missing file, so nothing is deleted in those cases.
                    if (System.IO.File.Exists(dli.extraInfo))
                        System.IO.File.Delete(dli.extraInfo);
                    

                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine("error deleting file " + dli.extraInfo + " as " + e);
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
