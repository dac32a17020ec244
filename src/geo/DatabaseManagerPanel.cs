/*
 * A Windows Forms panel that lists experiment series stored in the groups table and lets the user
 * rename, copy, edit or delete them. Each row stands for one group name with its description,
 * source, platform and sample count; the group name sits in the item's Tag, while the visible text
 * is the description. Every action checks a connection out of DatabasePool and checks it back in
 * on both the success and the failure path. Deletes and edits reload the list through initData and
 * raise DataChanged; a rename only raises DataChanged, and a copy only reloads. Deletion runs on
 * its own thread, so the controls it touches are reached through Invoke-based helpers, and the
 * panel stays disabled until deleteFinished restores it.
 */
using System.Windows.Forms;
using System;
using System.Text;
using System.Data.SqlClient;
using com.elvanex.util;
using com.elvanex.model;
using com.elvanex.dialogs;
using System.Collections;
using System.Threading;

namespace com.elvanex.geo
{
	public class DatabaseManagerPanel : UserControl, IDataChanged
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ListView groupList;
		private System.Windows.Forms.ColumnHeader sourceHeader;
		private System.Windows.Forms.ColumnHeader countHeader;
		private System.Windows.Forms.Button deleteButton;
		private System.Windows.Forms.Label MessageLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button copyButton;
		private System.Windows.Forms.Button editButton;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;

		/// <summary>
		/// Raised after a successful rename, after every delete run (whether or not any group was
		/// removed) and after an edit commits.
		/// </summary>
		public event EventHandler DataChanged;

		/// <summary>
		/// Chooses between deleteAllGroup (true) and deletePartialGroup (false). It is set from the
		/// confirm dialog before the delete thread starts and is read on that thread by
		/// deleteGroup.
		/// </summary>
		protected bool DeleteAll = false;
	
		public DatabaseManagerPanel()
		{
			InitializeComponent();
			initData();
		}

		/// <summary>
		/// Called from the delete thread as well as the UI thread. Invoke blocks the caller until
		/// the reload has finished on the UI thread.
		/// </summary>
		public void initData()
		{
			if (InvokeRequired)
			{
				Invoke(new voidDelegate(initDataInvoke),null);
				return;
			}
			initDataInvoke();
		}

		protected delegate void voidDelegate();

		protected void initDataInvoke()
		{
			// The enabled state is restored only if this call disabled the panel. During a delete
			// or copy the panel is already disabled, so the reload leaves it disabled and the
			// caller re-enables it.
			bool wasEnabled = false;

			if (Enabled)
			{
				wasEnabled = true;
				Enabled = false;
				this.Cursor = Cursors.WaitCursor;
			}

			SqlDataReader reader =null;
			groupList.BeginUpdate();
			groupList.Items.Clear();
			SqlConnection conn = null;
			try
			{
				conn = DatabasePool.checkOut();

				// Groups are stored as one row per linked library, so count(*) gives the number of
				// samples. For example, three rows for group7 with the same description, source
				// and platform become one item with Count 3. Rows of one group that differ in any
				// of these columns show up as separate items.
				string query="select groupname,description,count(*),source,iddbname"+
					" from groups group by groupname,description,source,iddbname";
				SqlCommand command = new SqlCommand(query,conn);
				reader=command.ExecuteReader();

				while (reader.Read())
				{
					string groupname = reader.GetString(0);
					string description=groupname;

					// GetString throws on a NULL description; the catch keeps the group name as
					// the fallback.
					try
					{
						description=reader.GetString(1);
					}
					catch (Exception){}

					int count=reader.GetInt32(2);
					if (description==null || description.Length==0)
					{
						description=groupname;
					}
					string source=reader.GetString(3);
					string platform=reader.GetString(4);

					// Subitems are added in the column order Description, Source, Platform, Count.
					// Tag carries the group name that rename, copy, edit and delete use to find
					// the rows.
					ListViewItem item=groupList.Items.Add(description);
					item.Tag=groupname;
					item.SubItems.Add(source);
					item.SubItems.Add(platform);
					item.SubItems.Add(count.ToString());
				}
				if (reader!=null)
				{
					reader.Close();
				}

				DatabasePool.checkIn(conn);
			}
			catch (Exception)
			{
				if (reader!=null)
				{
					reader.Close();
				}
				DatabasePool.checkIn(conn);
			}

			// Sits after the try/catch so that updating resumes even when the query fails. In that
			// case the list keeps only the rows read before the error, and nothing is reported.
			groupList.EndUpdate();

			if (wasEnabled)
			{
				this.Cursor = Cursors.Arrow;
				Enabled = true;
			}
		}


		/// <summary>
		/// Runs after an in-place label edit; a failed update cancels the edit so the list keeps
		/// the old text. A null label (the edit was cancelled or left unchanged) changes nothing.
		/// </summary>
		public void editDescription(object sender,LabelEditEventArgs args)
		{
			if (args.Label==null)
			{
				return;
			}

			// args.Item is the index of the edited item, and its Tag gives the group name.
			string name = (string)groupList.Items[args.Item].Tag;
			string newDesc = args.Label;

			SqlConnection conn = null;
			try
			{
				conn = DatabasePool.checkOut();

				// Description is stored on every row of the group, so this one update renames all
				// of them.
				string statement = "update groups set description = @description where groupname=@groupname";
				SqlCommand command = new SqlCommand(statement,conn);
				command.Parameters.AddWithValue("@description",newDesc);
				command.Parameters.AddWithValue("@groupname",name);
				command.ExecuteNonQuery();

				DatabasePool.checkIn(conn);
					MessageLabel.Text="Changed description";
					if (DataChanged!=null)
					{
						DataChanged(this,EventArgs.Empty);
					}
			}
			catch (Exception )
			{
				DatabasePool.checkIn(conn);
				args.CancelEdit=true;
				MessageLabel.Text="Unable to change description";
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupList = new System.Windows.Forms.ListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.sourceHeader = new System.Windows.Forms.ColumnHeader();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.countHeader = new System.Windows.Forms.ColumnHeader();
			this.deleteButton = new System.Windows.Forms.Button();
			this.copyButton = new System.Windows.Forms.Button();
			this.editButton = new System.Windows.Forms.Button();
			this.MessageLabel = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.groupBox1.Controls.Add(this.groupList);
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(344, 304);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Experiments";
			// 
			// groupList
			// 
			this.groupList.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.groupList.AutoArrange = false;
			this.groupList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.sourceHeader,
            this.columnHeader1,
            this.countHeader});
			this.groupList.FullRowSelect = true;
			this.groupList.GridLines = true;
			this.groupList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.groupList.LabelEdit = true;
			this.groupList.Location = new System.Drawing.Point(16, 24);
			this.groupList.Name = "groupList";
			this.groupList.Size = new System.Drawing.Size(312, 264);
			this.groupList.TabIndex = 0;
			this.groupList.View = System.Windows.Forms.View.Details;
			this.groupList.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.editDescription);
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Description";
			this.columnHeader2.Width = 120;
			// 
			// sourceHeader
			// 
			this.sourceHeader.Text = "Source";
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Platform";
			// 
			// countHeader
			// 
			this.countHeader.Text = "Count";
			this.countHeader.Width = 50;
			// 
			// deleteButton
			// 
			this.deleteButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.deleteButton.Location = new System.Drawing.Point(272, 320);
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.TabIndex = 1;
			this.deleteButton.Text = "Delete...";
			this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
			// 
			// copyButton
			// 
			this.copyButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			this.copyButton.Location = new System.Drawing.Point(16, 320);
			this.copyButton.Name = "copyButton";
			this.copyButton.TabIndex = 3;
			this.copyButton.Text = "Copy...";
			this.copyButton.Click += new System.EventHandler(this.copyButton_Click);
			// 
			// editButton
			// 
			this.editButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			this.editButton.Location = new System.Drawing.Point(104, 320);
			this.editButton.Name = "editButton";
			this.editButton.TabIndex = 4;
			this.editButton.Text = "Edit...";
			this.editButton.Click += new System.EventHandler(this.editButton_Click);
			// 
			// MessageLabel
			// 
			this.MessageLabel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			this.MessageLabel.Location = new System.Drawing.Point(8, 352);
			this.MessageLabel.Name = "MessageLabel";
			this.MessageLabel.Size = new System.Drawing.Size(352, 16);
			this.MessageLabel.TabIndex = 5;
			// 
			// DatabaseManagerPanel
			// 
			this.Controls.Add(this.MessageLabel);
			this.Controls.Add(this.editButton);
			this.Controls.Add(this.copyButton);
			this.Controls.Add(this.deleteButton);
			this.Controls.Add(this.groupBox1);
			this.Name = "DatabaseManagerPanel";
			this.Size = new System.Drawing.Size(368, 376);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Hosts the panel in a bare form as a standalone window.
		/// </summary>
		public static void aMain(string[] args)
		{
			System.Windows.Forms.Form form = new System.Windows.Forms.Form();
			form.Size = new System.Drawing.Size(440,340);

			DatabaseManagerPanel panel = new DatabaseManagerPanel();
			panel.Size = new System.Drawing.Size(400,300);
			panel.Location=new System.Drawing.Point(5,5);
			panel.Anchor = AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Bottom|AnchorStyles.Right;
			form.Controls.Add(panel);
			System.Windows.Forms.Application.Run(form);
		}

		/// <summary>
		/// Attempt to delete the group with the specificied name from the database.
		/// This method deletes all samples in the group. Call deletePartialGroup if
		/// you only wish to delete the links with the group, but not the actual samples.
		/// </summary>
		/// <param name="id">The name of the group to delete.</param>
		/// <returns>true if group was deleted successfully, false otherwise.</returns>
		public bool deleteAllGroup(string id)
		{
			SqlTransaction trans=null;
			SqlConnection conn=null;
			SqlDataReader reader=null;
			try
			{
				conn = DatabasePool.checkOut();

				// The library ids are gathered first because the deletes below key on library id
				// rather than on group name.
				ArrayList libraryIds=new ArrayList();
				SqlCommand command = new SqlCommand("select libraryid from Groups where groupname =@id",conn);
				command.Parameters.AddWithValue("@id",id);
				reader=command.ExecuteReader();



				while (reader.Read())
				{
					libraryIds.Add(reader.GetInt32(0));
				}
				
				reader.Close();
				reader=null;

				// A group with no rows has nothing to remove and counts as a success.
				if (libraryIds.Count==0)
				{
					DatabasePool.checkIn(conn);
					return true;
				}

				// Builds an IN list from the integer ids, for example (3,17,42).
				StringBuilder idList = new StringBuilder();
				idList.Append("(");

				for (int i=0;i<libraryIds.Count;i++)
				{
					if (i!=0)
					{
						idList.Append(",");
					}
					idList.Append(libraryIds[i].ToString());
				}
				idList.Append(")");

				string ids = idList.ToString();

				// Both statements remove the libraries and every Groups row that points at them,
				// so the samples also disappear from any other group that shares them.
				string libraryStatement = "delete from LibraryInfo where id in "+ids;
				string groupsStatement = "delete from Groups where libraryid in "+ids;


				// The transaction starts only after the reader is closed and wraps both deletes,
				// so they commit or roll back together.
				trans = conn.BeginTransaction();

				SqlCommand deleteCommand = new SqlCommand();
				deleteCommand.Connection=conn;
				// A timeout of 0 lets the deletes run without a time limit.
				deleteCommand.CommandTimeout=0;
				deleteCommand.Transaction=trans;

				deleteCommand.CommandText=libraryStatement;
				deleteCommand.ExecuteNonQuery();

				
				deleteCommand.CommandText=groupsStatement;
				deleteCommand.ExecuteNonQuery();

				trans.Commit();
				// Clearing trans keeps the catch from rolling back a transaction that has already
				// committed.
				trans=null;

				DatabasePool.checkIn(conn);
				return true;
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex);
				if (trans!=null)
				{
					trans.Rollback();
				}
				if (reader!=null)
				{
					reader.Close();
				}
				DatabasePool.checkIn(conn);
				return false;
			}

		}

		/// <summary>
		/// Attempt to partially delete the group with the specificied name from the database.
		/// This method deletes links with the group, but only deletes samples used exclusively
		/// in this group. Call deleteAllGroup if you wish to delete all of the samples as well.
		/// </summary>
		/// <param name="id">The name of the group to delete.</param>
		/// <returns>true if group was deleted successfully, false otherwise.</returns>
		public bool deletePartialGroup(string id)
		{
			SqlTransaction trans=null;
			SqlConnection conn=null;
			
			try
			{
				conn = DatabasePool.checkOut();

				// A library is deleted only if no other group references it. For example, if group
				// A holds libraries 1 and 2 and group B holds 2, only library 1 is deleted.
				string libraryStatement =
					"delete from LibraryInfo where id in "+
					"(select libraryid from groups where groupname = @id and "+
					"libraryid not in "+
					"(select libraryid from groups where groupname != @id))";

				// This runs after the library delete, because that delete reads this group's
				// membership rows before they are removed here.
				string groupsStatement = "delete from Groups where groupname = @id";


				trans = conn.BeginTransaction();

				SqlCommand deleteCommand = new SqlCommand();
				deleteCommand.Connection=conn;
				deleteCommand.CommandTimeout=0;
				deleteCommand.Transaction=trans;
				// The one @id parameter serves both statements, since only CommandText changes
				// between them.
				deleteCommand.Parameters.AddWithValue("@id",id);

				deleteCommand.CommandText=libraryStatement;
				deleteCommand.ExecuteNonQuery();

				deleteCommand.CommandText=groupsStatement;
				deleteCommand.ExecuteNonQuery();

				trans.Commit();
				trans=null;

				DatabasePool.checkIn(conn);
				return true;
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex);
				if (trans!=null)
				{
					trans.Rollback();
				}
				DatabasePool.checkIn(conn);
				return false;
			}
		}

		/// <summary>
		/// Sets the description for the object represented by the given id.
		/// </summary>
		/// <param name="id">The id for the given item.</param>
		/// <param name="newObj">The new object. Only a GEOSeries changes the description.</param>
		public void setDescription(string id,Object newObj)
		{
			try
			{
				// Stops at the first item whose Tag matches. Objects that are not a GEOSeries
				// leave the item unchanged, and any exception is swallowed.
				foreach (ListViewItem item in groupList.Items)
				{
					if (item.Tag.ToString().Equals(id))
					{
						if (newObj is GEOSeries)
						{
							GEOSeries series=(GEOSeries)newObj;
							item.SubItems[0].Text=series.Title;
						}

						return;
					}
				}
			}
			catch (Exception){}
		}

		/// <summary>
		/// Returns the result of whichever delete DeleteAll selects. The getPlatformId result is
		/// not used.
		/// </summary>
		public bool deleteGroup(string id)
		{
			bool success;
			DatabasePool.getPlatformId(id);

			if (DeleteAll)
			{
				success=deleteAllGroup(id);
			}
			else
			{
				success = deletePartialGroup(id);
			}

			return success;
		}

		/// <summary>
		/// Runs on the thread started by deleteButton_Click.
		/// </summary>
		public void deleteSelectedItems()
		{
			try 
			{
				// Names and ids are captured first so status messages still refer to the right
				// series while rows are deleted.
				// This runs on the delete thread, so the controls are read and set on the UI thread.
				ListViewItem[] selected=selectedGroups();
				string[] ids=new string[selected.Length];
				string[] names=new string[selected.Length];

				showMessage("Starting delete of experiment series");
				int i=0;
				foreach (ListViewItem item in selected)
				{
					names[i]=item.SubItems[0].Text;
					ids[i++]=(string)item.Tag;
				}
			
				int deleted=0;
				// Each group is deleted on its own, so one failure does not stop the rest.
				for (int j=0;j<ids.Length;j++)
				{
					try
					{
						if (deleteGroup(ids[j]))
						{
							showMessage("Deleted "+names[j]);
							deleted++;
						}
						else 
						{
							showMessage("Failed to delete "+names[j]);
						}
					}
					catch (Exception )
					{
						showMessage("Failed to delete "+names[j]);
					}
				}

				// Summary example: with 3 selected and 2 deleted, the label reads "Deleted 2 out
				// of 3 series".
				if (deleted==ids.Length)
				{
					if (deleted==1)
					{
						showMessage("Deleted the series");
					}
					else 
					{
						showMessage("Deleted all "+deleted+" series");
					}
				} 
				else 
				{
					if (ids.Length==1)
					{
						showMessage("Failed to delete the series");
					}
					else 
					{
						showMessage("Deleted "+deleted+" out of "+ids.Length+" series");
					}
				}
			}
			catch (Exception){}
			// The reload, the event and the re-enable run even if the outer try failed.
			// DataChanged handlers run on the delete thread.
			initData();

			if (DataChanged!=null)
			{
				DataChanged(this,EventArgs.Empty);
			}

			deleteFinished();
		}

		protected delegate void messageDelegate(string text);

		protected delegate ListViewItem[] itemsDelegate();

		protected void showMessage(string text)
		{
			if (InvokeRequired)
			{
				Invoke(new messageDelegate(showMessage),new object[] {text});
				return;
			}
			MessageLabel.Text=text;
		}

		/// <summary>
		/// Copies the selection into an array so the worker thread gets a snapshot it can read off
		/// the UI thread.
		/// </summary>
		protected ListViewItem[] selectedGroups()
		{
			if (InvokeRequired)
			{
				return (ListViewItem[])Invoke(new itemsDelegate(selectedGroups));
			}
			ListViewItem[] items=new ListViewItem[groupList.SelectedItems.Count];
			groupList.SelectedItems.CopyTo(items,0);
			return items;
		}

		/// <summary>
		/// Undoes the disabled state and wait cursor set in deleteButton_Click.
		/// </summary>
		protected void deleteFinished()
		{
			if (InvokeRequired)
			{
				Invoke(new voidDelegate(deleteFinished));
				return;
			}
			this.Cursor = Cursors.Arrow;
			Enabled=true;
		}


		private void deleteButton_Click(object sender, System.EventArgs e)
		{
			if ( groupList.SelectedItems.Count==0)
			{
				MessageBox.Show("No items selected for deletion","Error",MessageBoxButtons.OK);
				return;
			}

			// The checkbox decides DeleteAll, so checking it removes samples even when other
			// series share them.
			CheckBoxDialog dialog = new CheckBoxDialog("Are you sure you wish to delete from series?",
				"Confirm Delete","Delete samples that occur in other series");

			if (dialog.ShowDialog()==DialogResult.OK)
			{
				DeleteAll=false;
				Enabled=false;
				this.Cursor = Cursors.WaitCursor;
				DeleteAll=dialog.Checked;

				// The click handler returns at once while the delete runs in the background.
				ThreadStart method = new ThreadStart(this.deleteSelectedItems);
				Thread deleteThread =new Thread(method);

				deleteThread.Start();
			}
		}


		/// <summary>
		/// Writes the counter value for one name in the idcounter table.
		/// </summary>
		protected bool setMaxCount(int val,string name,SqlConnection connection)
		{
			string statement="update idcounter set idcount="+val+" where name=@name";
			SqlCommand command = new SqlCommand(statement,connection);
			command.Parameters.AddWithValue("@name",name);

			command.ExecuteNonQuery();

			return true;
		}

		/// <summary>
		/// Reads the counter for a name. If no row exists yet, it inserts one with the value 1 and
		/// returns 1.
		/// </summary>
		protected int getMaxCount(string name,SqlConnection connection)
		{
			string statement="select idcount from idcounter where name=@name";
			SqlCommand command = new SqlCommand(statement,connection);
			command.Parameters.AddWithValue("@name",name);

			Object obj = command.ExecuteScalar();

			if (obj!=null)
			{
				return (int)obj;
			}
			else 
			{
				// The insert lists no columns, so the values go in by column order: the count
				// first, then the name.
				string statement2="insert into idcounter values(1,@name)";
				command = new SqlCommand(statement2,connection);
				command.Parameters.AddWithValue("@name",name);
				
				command.ExecuteNonQuery();
				return 1;
			}
		}
		/// <summary>
		/// Runs synchronously on the UI thread, one connection per selected group.
		/// </summary>
		private void copyButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				Enabled = false;
				this.Cursor = Cursors.WaitCursor;
				string[] ids=new string[groupList.SelectedItems.Count];
				MessageLabel.Text="Starting copy of experiment series";

				int i=0;
				foreach (ListViewItem item in groupList.SelectedItems)
				{
					ids[i++]=(string)item.Tag;
				}
				int copied=0;

				for (int j=0; j<ids.Length; j++)
				{
					SqlConnection conn=null;
					try
					{
						conn=DatabasePool.checkOut();

						// Advances the counter to name the new group. For example, a counter at 41
						// is stored as 42 and the copy is named group42.
						int maxcount=getMaxCount("group",conn);
						maxcount++;
						setMaxCount(maxcount,"group",conn);

						string newname = "group"+maxcount;


						
						// Duplicates every row of the source group under the new name. The library
						// links, description, source and platform carry over, and the libraries
						// themselves are not copied.
						string statement="insert into groups select '"+newname+
							"', libraryid,description,source,iddbname from groups where groupname=@groupname";

						SqlCommand command = new SqlCommand(statement,conn);
						command.Parameters.AddWithValue("@groupname",ids[j]);
						command.ExecuteNonQuery();

						copied++;

						DatabasePool.checkIn(conn);
					}
					catch (Exception )
					{
						DatabasePool.checkIn(conn);
					}
				}

				if (copied==ids.Length)
				{
					if (copied==1)
					{
						MessageLabel.Text="Copied the series";
					}
					else 
					{
						MessageLabel.Text="Copied all "+copied+" series";
					}
				} 
				else  
				{
					if (ids.Length==1)
					{
						MessageLabel.Text="Failed to copy the series";
					}
					else 
					{
						MessageLabel.Text="Copied "+copied+" out of "+ids.Length+" series";
					}
				}
			}
			catch (Exception )
			{
			}
			// Reload and re-enable run even after a failure; a copy does not raise DataChanged.
			initData();
			this.Cursor = Cursors.Arrow;
			Enabled=true;
		}

		/// <summary>
		/// Only the first selected item is edited.
		/// </summary>
		private void editButton_Click(object sender, System.EventArgs e)
		{
			SqlConnection conn=null;
			SqlDataReader reader = null;
			try
			{
				if (groupList.SelectedItems.Count==0)
				{
					return;
				}
				string id = (string)groupList.SelectedItems[0].Tag;
				string description=groupList.SelectedItems[0].SubItems[0].Text;

				conn=DatabasePool.checkOut();

				// Loads the group's current samples. libraryname goes into description and measure
				// into name.
				string statement="select id, libraryname, l.iddbname,species,measure"+
					" from libraryinfo l, groups g where l.id=g.libraryid and g.groupname=@groupname";
				SqlCommand command = new SqlCommand(statement,conn);
				command.Parameters.AddWithValue("@groupname",id);
				ArrayList selected = new ArrayList();

				reader = command.ExecuteReader();
				while (reader.Read())
				{
					Library library = new Library();
					library.id=reader.GetInt32(0).ToString();
					library.description=reader.GetString(1);
					library.dbname = reader.GetString(2);
					library.species=reader.GetString(3);
					library.name = reader.GetString(4);

					selected.Add(library);
				}

				reader.Close();

				Library[] selectedSamples = new Library[selected.Count];
				Array.Copy(selected.ToArray(),0,selectedSamples,0,selectedSamples.Length);

				// An empty group has no species or platform to filter on, so the method returns
				// without showing the dialog.
				if (selectedSamples.Length==0)
				{
					DatabasePool.checkIn(conn);
					return;
				}

				// The first sample's species and platform limit which other samples can be
				// offered.
				String species= selectedSamples[0].species;
				String platform = selectedSamples[0].dbname;

				// Candidates are samples outside this group with the same species and platform;
				// the group by collapses duplicate rows.
				statement="select id, libraryname, l.iddbname,species,measure"+
					" from libraryinfo l where id not in (select libraryid from "+
					"groups where groupname=@groupname) and "+
					"l.species=@species and l.iddbname=@platform group by id,libraryname,l.iddbname,species,measure";

				// The command is reused, so @groupname from the first query still applies here.
				command.CommandText=statement;
				command.Parameters.AddWithValue("@species",species);
				command.Parameters.AddWithValue("@platform",platform);

				reader = command.ExecuteReader();
				selected = new ArrayList();

				while (reader.Read())
				{
					Library library = new Library();
					library.id=reader.GetInt32(0).ToString();
					library.description=reader.GetString(1);
					library.dbname = reader.GetString(2);
					library.species=reader.GetString(3);
					library.name = reader.GetString(4);

					selected.Add(library);
				}

				reader.Close();
				Library[] unselectedSamples = new Library[selected.Count];
				Array.Copy(selected.ToArray(),0,unselectedSamples,0,unselectedSamples.Length);

				LoadDialog dialog = new LoadDialog(unselectedSamples,selectedSamples);

				dialog.Text="Select Samples";

				if (dialog.ShowDialog()==DialogResult.OK)
				{
					SqlTransaction trans=null;
					try
					{
						// The group is rebuilt inside one transaction: it reads the source,
						// deletes all of the group's rows, then inserts one row per chosen sample.
						// If no samples are chosen, every row is deleted and the group vanishes
						// from the list.
						trans = conn.BeginTransaction();

						statement="select source from Groups where  groupname=@groupname";
						// The transaction is passed in because commands on a connection with a
						// pending transaction must be enlisted in it.
						command=new SqlCommand(statement,conn,trans);
						command.Parameters.AddWithValue("@groupname",id);

						string src = (string)command.ExecuteScalar();

						string delStatement = "delete from Groups where groupname=@groupname";

						command.CommandText=delStatement;
						command.ExecuteNonQuery();
						for (int i=0;i<dialog.Selected.Length;i++)
						{
							string statement2="insert into groups values (@groupname , "+
								"@libraryid,@description,@source,@dbname )";

							command.CommandText=statement2;
							// Parameters are cleared on each pass because the same command is
							// reused for every insert.
							command.Parameters.Clear();
							command.Parameters.AddWithValue("@groupname",id);
							command.Parameters.AddWithValue("@libraryid",dialog.Selected[i]);
							// Every new row takes the description shown in the list and the source
							// read above, but each sample's own platform.
							command.Parameters.AddWithValue("@description",description);
							command.Parameters.AddWithValue("@source",src);
							command.Parameters.AddWithValue("@dbname",((Library)dialog.SelectedObjects[i]).dbname);
							command.ExecuteNonQuery();
						}

						trans.Commit();
						DatabasePool.checkIn(conn);
						this.initData();
						if (DataChanged!=null)
						{
							DataChanged(this,EventArgs.Empty);
						}
					}
					catch (Exception)
					{
						if (trans!=null)
						{
							trans.Rollback();
						}
						if (reader!=null)
						{
							reader.Close();
						}
						DatabasePool.checkIn(conn);
						MessageLabel.Text="Failed to edit series";
					}
				}
				else
				{
					DatabasePool.checkIn(conn);
				}
			}
			catch (Exception )
			{
				if (reader!=null)
				{
					reader.Close();
				}
				DatabasePool.checkIn(conn);
				MessageLabel.Text="Failed to edit series";
			}
		}
	}
}
