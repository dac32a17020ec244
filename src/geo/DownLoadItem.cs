/*
 * Persists download queue entries and name/value meta-information for an id in two SQL tables.
 * Each static method takes a connection from DatabasePool, runs parameterized commands, and checks
 * the connection back in both on the success path and in its catch block. Errors are swallowed:
 * boolean methods return false and lookups return null. A queue entry's DownLoadState is stored as
 * an integer code through the paired getDownLoadState overloads, which do not round-trip every
 * state.
 */
using System;
using System.Collections;

namespace com.elvanex.geo
{
	/// <summary>
	/// The stages a queued item goes through, and its end states.
	/// </summary>
	public enum DownLoadState { NONE, STARTED, DOWNLOADED, LOADED, COMPLETE, FAILED, PARSED, ABORTED, PAUSED, CONVERTED, RETRIEVING };

	/// <summary>
	/// One queue entry; only id, dstate, Priority, extraInfo and isPaused are read from or written
	/// to DownloadTable.
	/// </summary>
	public class DownLoadItem
	{
		public string id="";
		public DownLoadState dstate=DownLoadState.NONE;
		public int Priority=1;
		public string extraInfo="";
		/// <summary>
		/// Written as "Y" or "N"; on reading, any value other than exactly "Y" gives false.
		/// </summary>
		public bool isPaused=false;
		public GEOParser parsedObject=null;
		
		/// <summary>
		/// Adds one name/value row for id without checking for an existing row of that name; a null
		/// Key or Value throws inside the try, so the call returns false.
		/// </summary>
		public static bool setMetaInformation(string id,DictionaryEntry de)
		{
			System.Data.SqlClient.SqlConnection conn=null;
			try
			{
				conn = com.elvanex.util.DatabasePool.checkOut();
				// The insert lists no column names, so it depends on the table's columns being in
				// the order id, name, value.
				string sql="insert into GEOMetaInformation values (@id,@name,@value)";
				System.Data.SqlClient.SqlCommand command=new System.Data.SqlClient.SqlCommand(sql,conn);
				// A null id is sent as an empty string rather than a null parameter value; the
				// other methods do the same.
				command.Parameters.AddWithValue("@id",id ?? "");
				command.Parameters.AddWithValue("@name",de.Key.ToString());
				command.Parameters.AddWithValue("@value",de.Value.ToString());
				command.ExecuteNonQuery();
				com.elvanex.util.DatabasePool.checkIn(conn);
				return true;
			}
			catch(Exception ex)
			{
				com.elvanex.util.DatabasePool.checkIn(conn);
				return false;
			}
		}

		/// <summary>
		/// Deletes all meta rows for id and returns true even when none matched; false means the
		/// command threw.
		/// </summary>
		public static bool removeAllMetaInformation(string id)
		{
			System.Data.SqlClient.SqlConnection conn=null;
			try
			{
				conn = com.elvanex.util.DatabasePool.checkOut();

				string sql="delete from GEOMetaInformation where id= @id";
				System.Data.SqlClient.SqlCommand command=new System.Data.SqlClient.SqlCommand(sql,conn);
				command.Parameters.AddWithValue("@id",id ?? "");
				command.ExecuteNonQuery();
				com.elvanex.util.DatabasePool.checkIn(conn);
				return true;
			}
			catch(Exception ex)
			{
				com.elvanex.util.DatabasePool.checkIn(conn);
				return false;
			}
		}

		public static bool removeAllMetaInformation(string id,string name)
		{
			System.Data.SqlClient.SqlConnection conn=null;
			try
			{
				conn = com.elvanex.util.DatabasePool.checkOut();

				string sql="delete from GEOMetaInformation where id= @id and name=@name";
				System.Data.SqlClient.SqlCommand command=new System.Data.SqlClient.SqlCommand(sql,conn);
				command.Parameters.AddWithValue("@id",id ?? "");
				command.Parameters.AddWithValue("@name",name ?? "");
				command.ExecuteNonQuery();
				com.elvanex.util.DatabasePool.checkIn(conn);
				return true;
			}
			catch(Exception ex)
			{
				com.elvanex.util.DatabasePool.checkIn(conn);
				return false;
			}
		}

		/// <summary>
		/// Returns the pairs stored under id and name as DictionaryEntry objects with string key
		/// and value. No match gives an empty array, while any error, including a NULL column
		/// making GetString throw, gives null.
		/// </summary>
		public static DictionaryEntry[] getMetaInformation(string id,string name)
		{
			System.Data.SqlClient.SqlConnection conn=null;
			System.Data.SqlClient.SqlDataReader dr=null;
			try
			{
				conn=com.elvanex.util.DatabasePool.checkOut();
				string sql="select name,value from GEOMETAINFORMATION where id = @id and name=@name";
				System.Data.SqlClient.SqlCommand command=new System.Data.SqlClient.SqlCommand(sql,conn);
				command.Parameters.AddWithValue("@id",id ?? "");
				command.Parameters.AddWithValue("@name",name ?? "");
				dr=command.ExecuteReader();
				ArrayList al=new ArrayList();
				while(dr.Read())
				{
					al.Add(new DictionaryEntry(dr.GetString(0),dr.GetString(1)));
				}
				// The reader is closed before check-in because the connection cannot run another
				// command while a reader is open on it.
				dr.Close();
				com.elvanex.util.DatabasePool.checkIn(conn);
				DictionaryEntry[] des=new DictionaryEntry[al.Count];
				Array.Copy(al.ToArray(),0,des,0,des.Length);
				return des;
			}
			catch(Exception ex)
			{
				if(dr!=null)
				{
					dr.Close();
				}
				com.elvanex.util.DatabasePool.checkIn(conn);
				return null;
			}
		}

		public static DictionaryEntry[] getMetaInformation(string id)
		{
			System.Data.SqlClient.SqlConnection conn=null;
			System.Data.SqlClient.SqlDataReader dr=null;
			try
			{
				conn=com.elvanex.util.DatabasePool.checkOut();
				string sql="select name,value from GEOMETAINFORMATION where id = @id";
				System.Data.SqlClient.SqlCommand command=new System.Data.SqlClient.SqlCommand(sql,conn);
				command.Parameters.AddWithValue("@id",id ?? "");
				dr=command.ExecuteReader();
				ArrayList al=new ArrayList();
				while(dr.Read())
				{
					al.Add(new DictionaryEntry(dr.GetString(0),dr.GetString(1)));
				}
				dr.Close();
				com.elvanex.util.DatabasePool.checkIn(conn);
				DictionaryEntry[] des=new DictionaryEntry[al.Count];
				Array.Copy(al.ToArray(),0,des,0,des.Length);
				return des;
			}
			catch(Exception ex)
			{
				if(dr!=null)
				{
					dr.Close();
				}
				com.elvanex.util.DatabasePool.checkIn(conn);
				return null;
			}
		}

		/// <summary>
		/// Builds an item from the DownloadTable row for id, using only the first row read; no row
		/// and a failed query both return null.
		/// </summary>
		public static DownLoadItem getDownLoadItem(string id)
		{
			System.Data.SqlClient.SqlConnection conn=null;
			System.Data.SqlClient.SqlDataReader dr=null;
			try
			{
				conn=com.elvanex.util.DatabasePool.checkOut();
				string sql="select id,isPaused,state,priority,extrainfo from DownloadTable where id = @id" ;
				System.Data.SqlClient.SqlCommand command=new System.Data.SqlClient.SqlCommand(sql,conn);
				command.Parameters.AddWithValue("@id",id ?? "");
				dr=command.ExecuteReader();
				DownLoadItem ret=null;
				if(dr.Read())
				{
					ret=new DownLoadItem();
					ret.id=dr.GetString(0);
					ret.isPaused=dr.GetString(1).Equals("Y");
					// The stored code is mapped back through getDownLoadState(int), so a stored 8
					// comes back as NONE.
					ret.dstate=getDownLoadState(dr.GetInt32(2));
					ret.Priority=dr.GetInt32(3);
					ret.extraInfo=dr.GetString(4);
				}
				dr.Close();
				com.elvanex.util.DatabasePool.checkIn(conn);
				return ret;
			}
			catch(Exception ex)
			{
				if(dr!=null)
				{
					dr.Close();
				}
				com.elvanex.util.DatabasePool.checkIn(conn);
				return null;
			}
		}

		/// <summary>
		/// Deletes the row for id only when exactly one exists: a count of 0 or of 2 or more
		/// returns false and nothing is deleted.
		/// </summary>
		public static bool removeDownLoadItem(string id)
		{
			System.Data.SqlClient.SqlConnection conn=null;
			try
			{
				conn = com.elvanex.util.DatabasePool.checkOut();
				string selectc="select count(*) from DownLoadTable where id=@id";
				System.Data.SqlClient.SqlCommand command=new System.Data.SqlClient.SqlCommand(selectc,conn);
				command.Parameters.AddWithValue("@id",id ?? "");
				object ret=command.ExecuteScalar();
				if(((int) ret) !=1) 
				{
					com.elvanex.util.DatabasePool.checkIn(conn);
					return false;
				}
				string delete="delete from Downloadtable where id = @id";
				// The same command is reused, so the @id parameter added for the count still binds
				// to the delete.
				command.CommandText=delete;
				command.ExecuteNonQuery();
				com.elvanex.util.DatabasePool.checkIn(conn);
				return true;
			}
			catch(Exception ex)
			{
				com.elvanex.util.DatabasePool.checkIn(conn);
				return false;
			}
		}
		/// <summary>
		/// Inserts or updates the DownloadTable row keyed by the id argument; dli.id is not used. A
		/// count of 0 inserts, 1 updates, more than 1 returns false without writing.
		/// </summary>
		public static bool setDownLoadItem(string id,DownLoadItem dli)
		{
			System.Data.SqlClient.SqlConnection conn=null;
			try
			{
				conn = com.elvanex.util.DatabasePool.checkOut();
				string selectc="select count(*) from DownLoadTable where id=@id";
				System.Data.SqlClient.SqlCommand command=new System.Data.SqlClient.SqlCommand(selectc,conn);
				command.Parameters.AddWithValue("@id",id ?? "");
				object ret=command.ExecuteScalar();
				if(((int) ret) >1) 
				{
					com.elvanex.util.DatabasePool.checkIn(conn);
					return false;
				}
			
				string pause="N";
				if(dli.isPaused) 
				{
					pause="Y";
				}
				string update="update Downloadtable set priority=@priority, isPaused=@paused, state=@state,extrainfo=@extra where id = @id";
				// For a count of 0 the insert below names no columns, so it relies on the table
				// order id, isPaused, state, priority, extrainfo.
				if(((int) ret) ==0) 
				{
					// data set item is not there, need to insert
					update="insert into Downloadtable values(@id,@paused,@state,@priority,@extra)";
				}
				command.Parameters.AddWithValue("@paused",pause);
				command.Parameters.AddWithValue("@state",getDownLoadState(dli.dstate));
				command.Parameters.AddWithValue("@priority",dli.Priority);
				command.Parameters.AddWithValue("@extra",dli.extraInfo ?? "");
				Console.WriteLine(update);
				command.CommandText=update;
				command.ExecuteNonQuery();
				com.elvanex.util.DatabasePool.checkIn(conn);
				return true;
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex);
				com.elvanex.util.DatabasePool.checkIn(conn);
				return false;
			}
		}
		/// <summary>
		/// Maps a state to its stored code. STARTED, RETRIEVING and any other unlisted value fall
		/// through to 8, and code 9 is used for CONVERTED.
		/// </summary>
		public static int getDownLoadState(DownLoadState dstate)
		{
			if(dstate==DownLoadState.NONE) return 0;
			if(dstate==DownLoadState.DOWNLOADED) return 1;
			if(dstate==DownLoadState.LOADED) return 2;
			if(dstate==DownLoadState.COMPLETE) return 3;
			if(dstate==DownLoadState.FAILED) return 4;
			if(dstate==DownLoadState.PARSED) return 5;
			if(dstate==DownLoadState.ABORTED) return 6;
			if(dstate==DownLoadState.PAUSED) return 7;
			if(dstate==DownLoadState.CONVERTED) return 9;
			return 8;
		}
		/// <summary>
		/// The inverse of the mapping above, except that 8 (STARTED) or any unknown code reads back
		/// as NONE, so an interrupted download starts again.
		/// </summary>
		public static DownLoadState getDownLoadState(int no)
		{
			if(no==0) return DownLoadState.NONE;
			if(no==1) return DownLoadState.DOWNLOADED;
			if(no==2) return DownLoadState.LOADED;
			if(no==3) return DownLoadState.COMPLETE;
			if(no==4) return DownLoadState.FAILED;
			if(no==5) return DownLoadState.PARSED;
			if(no==6) return DownLoadState.ABORTED;
			if(no==7) return DownLoadState.PAUSED;
			if(no==9) return DownLoadState.CONVERTED;
			return DownLoadState.NONE; // (no==8) i.e unknown
		}
	}
}
