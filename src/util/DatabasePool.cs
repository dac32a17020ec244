/*
 * Maps database and species names to stored identifiers, keeps their descriptions, aliases, URL
 * parts, default links, multi-step link chains, group rows and rules, and hands out pooled SQL
 * Server connections. The database methods take a connection from checkOut, run parameterized
 * commands on it, and hand it back through checkIn on both the success and the failure path. Most
 * readers turn errors into a default value such as null, false, an empty array or "all".
 * getMaxCount, setMaxCount, setUrlRef, setDatabaseIdentifier, setSpeciesIdentifier and setDbrules
 * throw the error on instead. The lookup methods getDatabaseIdentifier and getSpeciesIdentifier
 * create missing rows, drawing new numeric ids from the idcounter table.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
namespace com.elvanex.util
{
	/// <summary>
	/// The program's SQL Server access: a small connection pool (checkOut/checkIn) and the reads and
	/// writes of database descriptions, aliases, species, paths, URL parts, groups and rules.
	/// </summary>
	public class DatabasePool
	{
		

		/// <summary>
		/// Same as mode 0: writes the description, species, aliases and URL parts, then the default
		/// link.
		/// </summary>
		public static void setDatabaseInformation(DatabaseInformation dd)
		{
			setDatabaseInformation(dd,0);
		}

		/// <summary>
		/// Mode 1 writes only the description, species, aliases and URL parts, mode 2 writes only
		/// the default link, and mode 0 writes both. Any other value writes nothing. Neither step
		/// reports failure to the caller.
		/// </summary>
		public static void setDatabaseInformation(DatabaseInformation dd,int mode)
		{
			if(mode == 1||mode == 0)
			{
				setAliasAndDescriptionInformation(dd);
			}
			if(mode == 2 || mode == 0)
			{
				setPathInformation(dd);
			}
		}

		/// <summary>
		/// A null value is sent as an empty string, so the column receives '' rather than SQL NULL.
		/// AddWithValue infers the SQL type from the runtime type of the value.
		/// </summary>
		protected static void addParameter(SqlCommand myCommand, string name, object val)
		{
			if(val == null)
			{
				val = "";
			}
			myCommand.Parameters.AddWithValue(name,val);
		}

		/// <summary>
		/// Runs the description update and the alias rewrite in one transaction, then commits and
		/// returns the connection before writing the URL parts on a separate connection. A failure
		/// in the transaction is rolled back and swallowed, and the URL write is then skipped. A
		/// false result from setUrlPreAndPost is ignored.
		/// </summary>
		protected static void setAliasAndDescriptionInformation(DatabaseInformation dd)
		{
			SqlConnection myConnection=null;
			SqlTransaction myTr = null;
			try
			{
				myConnection=checkOut();
				string sql1 = "update databasedescriptions set description=@description, speciesid=@species where iddbname=@id";
				string sql2 = "delete from databasealias where iddbname=@id";
				SqlCommand myCommand = new SqlCommand();
				myCommand.Connection = myConnection;
				addParameter(myCommand,"@description",dd.Description);
				addParameter(myCommand,"@species",dd.Species);
				addParameter(myCommand,"@id",dd.Id);
				// The alias parameter is created once here and only its Value changes inside the
				// loop below.
				addParameter(myCommand,"@alias","");
				myTr = myConnection.BeginTransaction();
				myCommand.Transaction=myTr;
				myCommand.CommandText=sql1;
				myCommand.ExecuteNonQuery();
				// Every alias of the database is removed first, so aliases missing from dd.Alias
				// disappear.
				myCommand.CommandText=sql2;
				myCommand.ExecuteNonQuery();
				// Aliases are stored in lower case. The delete before each insert means a name
				// listed twice, such as "abc" and "ABC", still leaves a single row. A null
				// dd.Alias throws, and the whole transaction rolls back.
				for(int i=0;i<dd.Alias.Length;i++)
				{
					myCommand.Parameters["@alias"].Value = dd.Alias[i].ToLower();
					myCommand.CommandText = "delete from databasealias where iddbname=@id and alias=@alias";
					myCommand.ExecuteNonQuery();
					myCommand.CommandText = "insert into databasealias values (@id,@alias)";
					myCommand.ExecuteNonQuery();
				}
				myTr.Commit();
				checkIn(myConnection);
				setUrlPreAndPost(dd.Id,dd.UrlParts);
			}
			catch(Exception e)
			{
				if(myTr!=null)
				{
					myTr.Rollback();
				}
				checkIn(myConnection);
			}
		}

		protected static void setPathInformation(DatabaseInformation dd)
		{
			setDefaultRelationship(dd.Id,dd.DefaultLink,false);
			
		}

		/// <summary>
		/// Keeps at most one type-1 row per db1 by deleting it before inserting the new one. The
		/// third column is '1' when useMetric is set and '0' otherwise, and the fourth is always
		/// '1'. The two statements run without a transaction, so a failing insert leaves db1 with
		/// no type-1 row and returns false.
		/// </summary>
		public static bool setDefaultRelationship(string db1,string db2,bool useMetric)
		{
			SqlConnection myConnection=null;
			try
			{
				myConnection=checkOut();
				string cmdStr = "delete from RelationshipPath where type=1 and db1=@db1";
				SqlCommand myCommand= new SqlCommand(cmdStr, myConnection);
				// The @db2 parameter is already attached while the delete runs. That statement
				// does not use it, and the inserts below do.
				addParameter(myCommand,"@db1",db1);
				addParameter(myCommand,"@db2",db2);
				myCommand.ExecuteNonQuery();
				if(useMetric)
				{
					cmdStr = "insert into RelationshipPath values(@db1, @db2, '1', '1')";
				}
				else
				{
					cmdStr = "insert into RelationshipPath values(@db1, @db2, '0', '1')";
				}
				myCommand.CommandText = cmdStr;
				myCommand.ExecuteNonQuery();
				checkIn(myConnection);
				return true;
			}
			catch(Exception e)
			{
				checkIn(myConnection);
				return false;
			}

		}
		/*
		 * gets two URL from the URLREF table. One is the prefix, the other is the suffix.
		 */
		public static string[] getUrlPreAndPost(string dbname)
		{
			SqlConnection myConnection = null;
			SqlDataReader myReader = null;
			try
			{
				myConnection = checkOut();
				string sql  = "select pre,post from urlref where dbname=@dbname";
				SqlCommand myCommand = new SqlCommand(sql,myConnection);
				addParameter(myCommand,"@dbname",dbname);
				myReader = myCommand.ExecuteReader();
				// When no row matches, Read returns false and GetString throws. The catch then
				// returns a two-element array of nulls rather than null, and a NULL column value
				// takes the same path.
				myReader.Read();
				string[] result = new string[2];
				result[0] = myReader.GetString(0);
				result[1] = myReader.GetString(1);
				myReader.Close();
				myReader = null;
				checkIn(myConnection);
				return result;
			}
			catch(Exception e)
			{
				if(myReader!=null)
				{
					myReader.Close();
				}
				checkIn(myConnection);
				return new string[2];
			}
		}

		/// <summary>
		/// Inserts the pre/post pair or updates it, depending on whether a row for dbname exists.
		/// preAndPost needs at least two elements; a null or shorter array throws inside the try
		/// and yields false.
		/// </summary>
		public static bool setUrlPreAndPost(string dbname,string[] preAndPost)
		{
			SqlConnection myConnection = null;
			try
			{
				myConnection = checkOut();
				// see if it already exists
				string cmdStr = "select count(*) from urlref where dbname=@dbname";
				SqlCommand myCommand = new SqlCommand(cmdStr,myConnection);
				addParameter(myCommand,"@dbname",dbname);
				// The count runs before @pre and @post are attached. The select ignores parameters
				// it does not reference.
				int count = (int) myCommand.ExecuteScalar();
				addParameter(myCommand,"@pre",preAndPost[0]);
				addParameter(myCommand,"@post",preAndPost[1]);
				if(count == 0)
				{
					cmdStr = "insert into urlref values(@dbname, @pre, @post)";
				}
				else
				{
					cmdStr = "update urlref set pre=@pre, post=@post where dbname=@dbname";
				}
				myCommand.CommandText = cmdStr;
				myCommand.ExecuteNonQuery();
				checkIn(myConnection);
				return true;
			}
			catch(Exception e)
			{
				checkIn(myConnection);
				return false;
			}

		}

		/// <summary>
		/// Reads the type-1 row written by setDefaultRelationship. With no row, ExecuteScalar
		/// returns null and ToString throws, so the catch returns null.
		/// </summary>
		public static string getDefaultRelationship(string db)
		{
			SqlConnection myConnection=null;
			try
			{
				myConnection=checkOut();
				string cmdStr = "select db2 from RelationshipPath where type=1 and db1=@db";
				SqlCommand myCommand= new SqlCommand(cmdStr, myConnection);
				addParameter(myCommand,"@db",db);
				string link = myCommand.ExecuteScalar().ToString();
				checkIn(myConnection);
				return link;
			}
			catch(Exception e)
			{
				checkIn(myConnection);
				return null;
			}
		}

		public static DatabaseInformation getDatabaseInformation(string id)
		{
			string cmd1 = "select iddbname,description,speciesid from databasedescriptions where iddbname=@id";
			string cmd2 = "select alias from databasealias where iddbname=@id";
			string cmd3 = "select db2 from relationshippath where db1=@id";
			string cmd4 = "select db2 from complexpath where  db1=@id and type=0";

			SqlConnection myConnection = null;
			SqlDataReader dr = null;
			DatabaseInformation result = new DatabaseInformation();
			try
			{
				myConnection = checkOut();
				SqlCommand myCommand = new SqlCommand();
				myCommand.Connection = myConnection;
				addParameter(myCommand,"@id",id);

				myCommand.CommandText = cmd1;
				dr = myCommand.ExecuteReader();
				// If id is not found, Id, Description and Species are left as the
				// DatabaseInformation defaults.
				if(dr.Read())
				{
					result.Id = dr.GetString(0);
					result.Description = dr.GetString(1);
					result.Species = dr.GetString(2);
				}
				dr.Close();

				myCommand.CommandText = cmd2;
				ArrayList ar = new ArrayList();
				dr = myCommand.ExecuteReader();
				while(dr.Read())
				{
					ar.Add(dr.GetString(0));
				}
				result.Alias = new string[ar.Count];
				Array.Copy(ar.ToArray(),0,result.Alias,0,result.Alias.Length);
				dr.Close();

				// cmd3 reads any relationship row for the id regardless of type, and DefaultLink
				// takes the first one returned.
				myCommand.CommandText = cmd3;
				dr = myCommand.ExecuteReader();
				if(dr.Read())
				{
					result.DefaultLink = dr.GetString(0);
				}
				dr.Close();

				ar = new ArrayList();
				myCommand.CommandText = cmd4;
				dr = myCommand.ExecuteReader();
				while(dr.Read())
				{
					ar.Add(dr.GetString(0));
				}
				result.Links = new string[ar.Count];
				Array.Copy(ar.ToArray(),0,result.Links,0,result.Links.Length);
				dr.Close();
				dr = null;
				// The connection goes back before the two calls below, which check out their own
				// connections. getDefaultRelationship then overwrites DefaultLink with the type-1
				// row only, or with null if there is none.
				checkIn(myConnection);
				result.UrlParts = getUrlPreAndPost(result.Id);
				result.DefaultLink = getDefaultRelationship(result.Id);
				return result;

			}
			catch(Exception e)
			{
				if(dr!=null)
				{
					dr.Close();
				}
				checkIn(myConnection);
				return result;
			}

		}


		/// <summary>
		/// Returns an empty array when the table is empty and null when the query fails.
		/// </summary>
		public static string[] getAllMappingNames()
		{
			SqlConnection myConnection = null;
			SqlDataReader dr = null;
			try
			{
				myConnection = checkOut();
				string cmdStr = "select iddbname from DatabaseDescriptions";
				SqlCommand myCommand = new SqlCommand(cmdStr, myConnection);
				dr = myCommand.ExecuteReader();
				ArrayList ar = new ArrayList();
				while(dr.Read())
				{
					ar.Add(dr.GetString(0));
				}
				dr.Close();

				dr = null;
				string[] result = new string[ar.Count];
				Array.Copy(ar.ToArray(),0,result, 0,result.Length);
				checkIn(myConnection);
				return result;
			}
			catch(Exception e)
			{
				if(dr!=null)
				{
					dr.Close();
				}
				checkIn(myConnection);
				return null;
			}


		}

			
		/// <summary>
		/// Keys each ComplexPath row by its id as a string, with all six columns converted to
		/// strings in select order. A repeated id makes Hashtable.Add throw, and the method then
		/// returns null.
		/// </summary>
		public static Hashtable getComplexPaths()
		{
			SqlConnection myConnection = null;
			SqlDataReader dr = null;
			try
			{
				myConnection = checkOut();
				string cmdStr = "select id,db1,db2,type,forwardnav,path from ComplexPath";
				SqlCommand myCommand = new SqlCommand(cmdStr,myConnection);
				dr = myCommand.ExecuteReader();
				Hashtable result = new Hashtable();
				while(dr.Read())
				{
					string[] vals = new string[6];
					for(int i=0;i<vals.Length;i++)
					{
						vals[i]= dr.GetSqlValue(i).ToString();
					}
					result.Add(vals[0],vals);
				}
				dr.Close();
				dr = null;
				checkIn(myConnection);
				return result;
				}
			catch(Exception e)
			{
				if(dr!=null)
				{
					dr.Close();
				}
				checkIn(myConnection);
				return null;
			}


		}



		/// <summary>
		/// Lists the single-hop links that setComplexPath(from, to) writes, which are the rows with
		/// type 0 and path -1, as pairs of [db1, db2]. Returns an empty array when none exist and
		/// null when the query fails.
		/// </summary>
		public static string[][] getRelationshipSummary()
		{
			SqlConnection myConnection = null;
			SqlDataReader dr = null;
			try
			{
				myConnection = checkOut();
				string[][] result = null;
				string sql ="select db1,db2  from ComplexPath where type=0 and path=-1";
				SqlCommand myCommand = new SqlCommand(sql,myConnection);
				dr = myCommand.ExecuteReader();
				ArrayList ar1 = new ArrayList();
				ArrayList ar2 = new ArrayList();
				while(dr.Read())
				{
					ar1.Add(dr.GetString(0));
					ar2.Add(dr.GetString(1));
				}
				result = new string[ar1.Count][];
				for(int i=0;i<result.Length;i++)
				{
					result[i] = new string[2];
					result[i][0] = (string)ar1[i];
					result[i][1] = (string)ar2[i];
				}
				dr.Close();
				checkIn(myConnection);
				return result;
			}
			catch(Exception e)
			{
				if(dr!=null)
				{
					dr.Close();
				}
				checkIn(myConnection);
				return null;
			}

		}

		/// <summary>
		/// Rewrites a chain of ComplexPath rows. Each nvs row supplies db1, db2, type and forward,
		/// path holds the id of the next row in the chain or -1 at the end, and the last column
		/// holds the id of the first row. Rows reuse the ids in oldids in order, and any further
		/// rows take new ids above the current maximum. The statements run without a transaction,
		/// so a failure partway leaves the deletes and any inserts already done, and the method
		/// returns false.
		/// </summary>
		public static bool setComplexPath(string[][] nvs,string[] oldids)
		{
			SqlConnection myConnection = null;
			try
			{
				myConnection = checkOut();

				SqlCommand myCommand = new SqlCommand();
				myCommand.Connection = myConnection;

				// remove the old link
				for(int i=0;i<oldids.Length;i++)
				{
					string cmdStr = "delete from ComplexPath where id=@id";
					// Parameters are cleared before every statement because each statement adds
					// its own @id.
					myCommand.Parameters.Clear();
					addParameter(myCommand,"@id",oldids[i]);
					myCommand.CommandText=cmdStr;
					myCommand.ExecuteNonQuery();
				}
				// find the max id -> we know we have path at least
				string sql = "select max(id) from ComplexPath";
				myCommand.Parameters.Clear();
				myCommand.CommandText = sql;
				int max = 1;
				try
				{
					// ExecuteScalar on an empty table returns DBNull, the cast throws, and max
					// stays 1.
					max = (int) myCommand.ExecuteScalar();
				}
				catch(Exception e)
				{
				}
				// The reused ids were just deleted, so the maximum may lie below them.
				foreach(string old in oldids)
					max = Math.Max(max, int.Parse(old));
				// now make new links
				string firstID = null;
				// notVeryFirst starts true and is cleared on the first row, so firstID keeps the
				// id of row 0 for every row's last column.
				bool notVeryFirst = true;
				// Example: oldids {"7","8"}, four nvs rows, and max 8 after the adjustment above.
				// Row 0 gets id 7 and next 8. Row 1 gets id 8 and next 9, which is max+1. Row 2
				// gets next 10 (max+2) and id 9. Row 3 gets id 10 and next -1. All four rows hold
				// 7 as their first id. An empty nvs inserts nothing and returns true.
				for(int i=0;i<nvs.Length;i++)
				{
					string idval="";
					string nextval="";
					// The last row always ends the chain with -1, even when it reuses an old id.
					if(i+1==nvs.Length)
					{
						nextval="-1";
					}
					else if(i+1<oldids.Length)
					{
						nextval = oldids[i+1];
					}
					else
					{
						// Computed before idval takes ++max. A row that reuses an old id points to
						// max + 1, the first new id; a new row becomes max + 1 and points to max + 2.
						nextval = (i<oldids.Length ? max+1 : max+2).ToString();
					}

					if(i<oldids.Length)
					{
						idval = oldids[i];
					}
					else
					{
						idval=(++max).ToString();
					}
					if(notVeryFirst)
					{
						notVeryFirst = false;
						firstID = idval;
					}
					string cmd2 = "insert into ComplexPath values(@id,@db1, @db2, @type, @forward, @next, @first)";
					myCommand.Parameters.Clear();
					addParameter(myCommand,"@id",idval);
					addParameter(myCommand,"@db1",nvs[i][0]);
					addParameter(myCommand,"@db2",nvs[i][1]);
					addParameter(myCommand,"@type",nvs[i][2]);
					addParameter(myCommand,"@forward",nvs[i][3]);
					addParameter(myCommand,"@next",nextval);
					addParameter(myCommand,"@first",firstID);
					myCommand.CommandText = cmd2;
					myCommand.ExecuteNonQuery();
				}
				checkIn(myConnection);

				return true;
			}
			catch(Exception e)
			{
				checkIn(myConnection);
				return false;
			}
		}

		/// <summary>
		/// Replaces a one-hop link from "from" to "to" with a single row of type 0 and forward 1.
		/// Its path is -1 and its last column is its own id. The delete and the insert share one
		/// transaction, so a failed insert leaves the old link in place.
		/// </summary>
		public static bool setComplexPath(string from,string to)
		{
			SqlConnection myConnection = null;
			SqlTransaction myTr = null;
			try
			{
				myConnection=checkOut();
				myTr = myConnection.BeginTransaction();

				// remove whatever already exists
				string cmd = "delete from complexpath where type=0 and path=-1 and db1=@from and db2=@to";
				SqlCommand myCommand = new SqlCommand(cmd,myConnection);
				addParameter(myCommand,"@from",from);
				addParameter(myCommand,"@to",to);
				myCommand.Transaction=myTr;
				myCommand.ExecuteNonQuery();
				// find the max id -> we know we have path at least
				myCommand.CommandText = "select max(id) from complexpath";
				// When the table is empty, max(id) is DBNull, the cast throws, and id stays 1, as
				// in setComplexPath(string[][], string[]).
				int id = 1;
				try {id = (int) myCommand.ExecuteScalar();} catch(Exception e) {}
				// The new id is one above the current maximum. For example, a maximum of 12 gives
				// row id 13, and an empty table gives id 2.
				id++;
				// @id is added after the delete has run and is used twice in the insert: once as
				// the row id and once as the first id.
				addParameter(myCommand,"@id",id);
				myCommand.CommandText = "insert into complexpath values(@id, @from, @to, 0, 1, -1, @id)";
				myCommand.ExecuteNonQuery();
				myTr.Commit();
				myTr=null;
				checkIn(myConnection);
				return true;
			}
			catch(Exception e)
			{
				if(myTr!=null)
				{
					myTr.Rollback();
				}
				checkIn(myConnection);
				return false;
			}
		}

		/// <summary>
		/// Returns the distinct iddbname values found in phenotyperelationships. A failure returns
		/// an empty array, not null.
		/// </summary>
		public static String[] getDatabases()
		{
			SqlConnection myConnection=null;
			SqlDataReader myReader=null;
			try
			{
				myConnection=checkOut();
				SqlCommand myCommand = new SqlCommand("select distinct(iddbname) from phenotyperelationships",myConnection);
				myReader = myCommand.ExecuteReader();
				ArrayList ar = new ArrayList();
				while(myReader.Read())
				{
					ar.Add(myReader.GetString(0));
				}
				myReader.Close();
				myReader=null;
				String[] result = new String[ar.Count];
				Array.Copy(ar.ToArray(),0,result,0,result.Length);
				checkIn(myConnection);
				return result;
			}
			catch(Exception e)
			{
				if(myReader!=null)
				{
					myReader.Close();
				}
				checkIn(myConnection);
				return new String[0];
			}
		}

		/// <summary>
		/// Groups every description under its speciesid and turns each group into a string array in
		/// read order. For example, rows (3,"a") and (3,"b") become key "3" with {"a","b"}. Returns
		/// null on failure.
		/// </summary>
		public static Hashtable getSpeciesTable()
		{
			SqlConnection myConnection = null;
			SqlDataReader dr = null;
			try
			{
				myConnection = checkOut();
				string cmdStr = "select speciesid,description from speciesdescriptions";
				SqlCommand myCommand = new SqlCommand(cmdStr,myConnection);
				dr = myCommand.ExecuteReader();
				Hashtable temp = new Hashtable();
				while(dr.Read())
				{
					string id = dr.GetString(0);
					string val = dr.GetString(1);
					// The first description seen for an id creates that id's list, and later rows
					// for the same id append to it.
					if(!temp.ContainsKey(id))
					{
						temp.Add(id,new ArrayList());
					}
					((ArrayList)temp[id]).Add(val);
				}
				dr.Close();
				dr = null;
				Hashtable ret = new Hashtable();
				foreach(String s in temp.Keys)
				{
					ArrayList ar = (ArrayList)temp[s];
					String[] sarray = new String[ar.Count];
					Array.Copy(ar.ToArray(),0,sarray,0,sarray.Length);
					ret.Add(s,sarray);
				}
				checkIn(myConnection);
				return ret;

			}
			catch(Exception e)
			{
				if(dr!=null)
				{
					dr.Close();
				}
				checkIn(myConnection);
				return null;
			}
		}

		/// <summary>
		/// Returns the iddbname of the first Groups row with this group name. With no row, ToString
		/// on the null scalar throws and the method returns null.
		/// </summary>
		public static string getPlatformId(string groupid)
		{
			SqlConnection conn=null;
			try
			{
				conn = checkOut();
				string cmdStr="select iddbname from Groups where groupname=@groupid";
				SqlCommand myCommand = new SqlCommand(cmdStr,conn);
				addParameter(myCommand,"@groupid",groupid);
				string result = myCommand.ExecuteScalar().ToString();
				checkIn(conn);
				return result;
			}
			catch(Exception e)
			{
				checkIn(conn);
				return null;
			}
		}
		/// <summary>
		/// True when any Groups row refers to the platform. A failed query also reports true, so on
		/// error the platform is treated as in use.
		/// </summary>
		public static bool isPlatformUsed(string platformId)
		{
			SqlConnection conn = null;
			try
			{
				conn=checkOut();
				string cmdStr = "select groupname from Groups where iddbname=@platformId";
				SqlCommand myCommand = new SqlCommand(cmdStr,conn);
				addParameter(myCommand,"@platformId",platformId);
				object obj = myCommand.ExecuteScalar();
				bool result = false;
				if(obj!=null)
				{
						result = true;
				}
				checkIn(conn);
				return result;
			}
			catch(Exception e)
			{
				checkIn(conn);
				return true;
			}
		}

		/*
		 * name must be either SPECIES, DBID or all. 
		 */
		public static void setMaxCount(int val, string name)
		{
			SqlConnection myConnection = null;
			try
			{
				myConnection = checkOut();
				string cmdStr = "update idcounter set idcount=@val where name=@name";
				SqlCommand myCommand = new SqlCommand(cmdStr,myConnection);
				addParameter(myCommand,"@val",val);
				addParameter(myCommand,"@name",name);
				myCommand.ExecuteNonQuery();
				checkIn(myConnection);
			}
			catch(Exception e)
			{
				checkIn(myConnection);
				throw e;
			}
		}

		/// <summary>
		/// Checks whether a urlref row exists for name, then updates it if found or inserts one if
		/// not. Unlike setUrlPreAndPost, errors are thrown to the caller.
		/// </summary>
		public static void setUrlRef(string name, string pre, string post)
		{
			SqlConnection myConnection = null;
			try
			{
				myConnection = checkOut();
				string cmdStr = "select dbname from urlref where dbname=@name";
				string cmdStr2 = "insert into urlref values (@name,@pre,@post)";
				SqlCommand myCommand = new SqlCommand(cmdStr,myConnection);
				addParameter(myCommand,"@name",name);
				addParameter(myCommand,"@pre",pre);
				addParameter(myCommand,"@post",post);
				object result = myCommand.ExecuteScalar();
				if(result!=null)
				{
					cmdStr2 = "update urlref set pre=@pre,post=@post where dbname=@name";
				}
				myCommand.CommandText = cmdStr2;
				myCommand.ExecuteNonQuery();
				checkIn(myConnection);
			}
			catch(Exception e)
			{
				checkIn(myConnection);
				throw e;
			}
		}

		/// <summary>
		/// Removes the platform's relationship rows on either side, its description, its aliases
		/// and its URL row in one transaction. CommandTimeout 0 lets these deletes run with no time
		/// limit. After the commit, deleteComplexPaths runs on its own connection, and its errors
		/// are swallowed there.
		/// </summary>
		public static bool deletePlatformById(string id)
		{
			SqlTransaction myTr=null;
			SqlConnection myConnection = null;
			try
			{
				myConnection = checkOut();
				string cmd1 = "delete from relationshippath where db1=@id OR db2=@id";
				string cmd2 = "delete from DatabaseDescriptions where iddbname=@id";
				string cmd3 = "delete from databasealias where iddbname=@id";
				string cmd6 = "delete from urlref where dbname=@id";
				myTr = myConnection.BeginTransaction();
				SqlCommand myCommand = new SqlCommand();
				myCommand.Connection = myConnection;
				myCommand.CommandTimeout=0;
				myCommand.Transaction=myTr;
				addParameter(myCommand,"@id",id);
				myCommand.CommandText=cmd1;
				myCommand.ExecuteNonQuery();
				myCommand.CommandText=cmd2;
				myCommand.ExecuteNonQuery();
				myCommand.CommandText=cmd3;
				myCommand.ExecuteNonQuery();
				myCommand.CommandText = cmd6;
				myCommand.ExecuteNonQuery();
				myTr.Commit();
				deleteComplexPaths(id);
				myTr=null;
				checkIn(myConnection);
				return true;
			}
			catch(Exception e)
			{
				Console.WriteLine(e);
				if(myTr!=null)
				{
					myTr.Rollback();
				}
				checkIn(myConnection);
				return false;
			}

		}

		/// <summary>
		/// Finds every pathgroup that has a row touching id as db1 or db2, then deletes those whole
		/// groups in the same transaction, including rows that do not mention id. The group numbers
		/// come from GetInt32, so the IN list holds only integers.
		/// </summary>
		public static void deleteComplexPaths(string id)
		{
			SqlConnection myConnection = null;
			SqlDataReader myReader=null;
			SqlTransaction myTr=null;
			try
			{
				myConnection = checkOut();
				myTr = myConnection.BeginTransaction();
				string cmdStr = "select distinct(pathgroup) from complexpath where db1=@id or db2=@id";
				SqlCommand myCommand = new SqlCommand(cmdStr,myConnection,myTr);
				addParameter(myCommand,"@id",id);
				myReader = myCommand.ExecuteReader();
				ArrayList pathgroups = new ArrayList();
				while(myReader.Read())
				{
					pathgroups.Add(myReader.GetInt32(0));
				}
				myReader.Close();
				myReader = null;

				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append("delete from complexpath where pathgroup in (");
				for(int i=0;i<pathgroups.Count;i++)
				{
					if(i!=0)
					{
						sb.Append(", ");
					}
					sb.Append(pathgroups[i].ToString());
				}
				// With no matching groups the statement reads "in ()", which SQL Server rejects.
				// The catch rolls back and returns without error, so nothing is deleted either
				// way.
				sb.Append(")");
				myCommand.CommandText = sb.ToString();
				myCommand.ExecuteNonQuery();
				myTr.Commit();
				checkIn(myConnection);
			}
			catch(Exception e)
			{
				if(myReader!=null)
				{
					myReader.Close();
				}
				if(myTr!=null)
				{
					myTr.Rollback();
				}
				checkIn(myConnection);
			}
		}

		/// <summary>
		/// Collects the library ids of Groups rows whose source is id, then deletes the LibraryInfo
		/// rows and the Groups rows for those ids in one transaction. With no match it returns true
		/// without opening a transaction.
		/// </summary>
		public static bool deleteAllGroupBySeries(string id)
		{
			SqlTransaction myTr=null;
			SqlDataReader myReader=null;
			SqlConnection myConnection = null;
			try
			{
				myConnection = checkOut();
				ArrayList ar = new ArrayList();
				SqlCommand myCommand = new SqlCommand("select libraryid from Groups where source =@id",myConnection);
				addParameter(myCommand,"@id",id);
				myReader = myCommand.ExecuteReader();
				while(myReader.Read())
				{
					ar.Add(myReader.GetInt32(0));
				}
				myReader.Close();
				myReader = null;

				if(ar.Count == 0)
				{
					checkIn(myConnection);
					return true;
				}

				// Builds a literal list from the integer ids; for example, ids 4 and 9 give
				// "(4,9)".
				System.Text.StringBuilder bld = new System.Text.StringBuilder();
				bld.Append("(");
				for(int i=0;i<ar.Count;i++)
				{
					if(i!=0)
					{
						bld.Append(",");
					}
					bld.Append(ar[i].ToString());
				}
				bld.Append(")");
				string idstr = bld.ToString();
				string del2 = "delete from LibraryInfo where id in "+idstr;
				string del3 = "delete from Groups where libraryid in "+idstr;
				myTr = myConnection.BeginTransaction();
				myCommand = new SqlCommand();
				myCommand.Connection = myConnection;
				myCommand.CommandTimeout=0;
				myCommand.Transaction=myTr;
				myCommand.CommandText=del2;
				myCommand.ExecuteNonQuery();
				myCommand.CommandText = del3;
				myCommand.ExecuteNonQuery();
				myTr.Commit();
				myTr=null;
				checkIn(myConnection);
				return true;
			}
			catch(Exception e)
			{
				Console.WriteLine(e);
				if(myTr!=null)
				{
					myTr.Rollback();
				}
				if(myReader!=null)
				{
					myReader.Close();
				}
				checkIn(myConnection);
				return false;
			}
		}

		/// <summary>
		/// Deletes the group's LibraryInfo rows only for libraries that no other group name refers
		/// to, then deletes all of the group's Groups rows. del2 must run first because it reads
		/// the Groups rows that del3 removes.
		/// </summary>
		public static bool deletePartialGroup(string id)
		{
			SqlTransaction myTr=null;
			SqlConnection myConnection = null;
			try
			{
				myConnection = checkOut();
				string del2 = "delete from LibraryInfo where id in (select libraryid "+
					"from groups where groupname = @id and " +
					"libraryid not in (select libraryid from groups where groupname != "+
					"@id))";
				string del3 = "delete from Groups where groupname = @id";
				myTr = myConnection.BeginTransaction();
				SqlCommand myCommand = new SqlCommand();
				myCommand.Connection = myConnection;
				myCommand.CommandTimeout=0;
				myCommand.Transaction=myTr;
				addParameter(myCommand,"@id",id);
				myCommand.CommandText=del2;
				myCommand.ExecuteNonQuery();
				myCommand.CommandText = del3;
				myCommand.ExecuteNonQuery();
				myTr.Commit();
				myTr=null;
				checkIn(myConnection);
				return true;
			}
			catch(Exception e)
			{
				Console.WriteLine(e);
				if(myTr!=null)
				{
					myTr.Rollback();
				}
				checkIn(myConnection);
				return false;
			}
		}

		/// <summary>
		/// Lower-cases id and altid, inserts the description row or updates only its description,
		/// and then adds altid as an alias. An update leaves speciesid unchanged. A null id or
		/// altid throws and is thrown on.
		/// </summary>
		public static void setDatabaseIdentifier(string id, string description, string altid, string species)
		{
			SqlConnection myConnection=null;
			try
			{
				id = id.ToLower();
				altid = altid.ToLower();
				
				myConnection = checkOut();
				string cmdStr = "select count(*) from databasedescriptions where iddbname=@id";
				SqlCommand myCommand = new SqlCommand(cmdStr,myConnection);
				addParameter(myCommand,"@id",id);
				int count = (int) myCommand.ExecuteScalar();
				string s1 = "insert into databasedescriptions values(@id,@description,@species)";
				if(count != 0)
				{
					s1 = "update databasedescriptions set description=@description where iddbname=@id";
				}
				myCommand = new SqlCommand(s1,myConnection);
				addParameter(myCommand,"@id",id);
				addParameter(myCommand,"@description",description);
				addParameter(myCommand,"@species",species);
				addParameter(myCommand,"@altid",altid);
				myCommand.ExecuteNonQuery();
				// The alias delete and insert have their own catch, so a failure here does not
				// undo the description write and is not reported.
				try
				{
					string s2 = "delete from databasealias where iddbname=@id and alias=@altid";
					myCommand.CommandText = s2;
					myCommand.ExecuteNonQuery();
					s1 = "insert into databasealias values(@id,@altid)";
					myCommand.CommandText=s1;
					myCommand.ExecuteNonQuery();
				}
				catch(Exception e)
				{
					// is okay if it already exists
				}
				checkIn(myConnection);
			}
			catch(Exception e)
			{
				checkIn(myConnection);
				throw;
			}
		}

		/// <summary>
		/// Checks only the species value "all".
		/// </summary>
		public static bool containsDatabase(string id)
		{
			return containsDatabase(id,"all");
		}
		/// <summary>
		/// The join requires the description to have at least one alias row. The lower-cased id may
		/// match either the iddbname or an alias, and the species must match exactly. Errors yield
		/// false.
		/// </summary>
		public static bool containsDatabase(string id, string species)
		{
			SqlConnection myConnection=null;
			try
			{
				id = id.ToLower();
				myConnection = checkOut();
				string sql = "select databasedescriptions.iddbname from databasedescriptions,databasealias where databasedescriptions.iddbname=databasealias.iddbname and (databasedescriptions.iddbname=@id OR databasealias.alias=@id)and (speciesid=@species)";
				SqlCommand myCommand = new SqlCommand(sql, myConnection);
				addParameter(myCommand,"@id",id);
				addParameter(myCommand,"@species",species);

				object obj =myCommand.ExecuteScalar();
				checkIn(myConnection);
				if(obj!= null)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch(Exception)
			{
				checkIn(myConnection);
				return false;
			}
		}

		/// <summary>
		/// Resolves a name or alias to an iddbname. It tries the given species first, then species
		/// 'all', and registers a new identifier when both lookups fail. Returns null on any error.
		/// </summary>
		public static string getDatabaseIdentifier(string des, string species)
		{
			SqlConnection myConnection=null;
			try
			{
				// normalize the string
				string stemp= des.ToLower();
				
				myConnection = checkOut();
				string sql = "select databasedescriptions.iddbname from databasedescriptions,databasealias where databasedescriptions.iddbname=databasealias.iddbname and (databasedescriptions.iddbname=@stemp OR databasealias.alias=@stemp)and (speciesid=@species)";
				SqlCommand myCommand = new SqlCommand(sql, myConnection);
				addParameter(myCommand,"@stemp",stemp);
				addParameter(myCommand,"@species",species);

				object obj =myCommand.ExecuteScalar();
				String result = null;
				if(obj!= null)
				{
					result = obj.ToString();
				}
				else
				{
					sql = "select databasedescriptions.iddbname from databasedescriptions,databasealias where databasedescriptions.iddbname=databasealias.iddbname and (databasedescriptions.iddbname=@stemp OR databasealias.alias=@stemp)and (speciesid='all')";
					myCommand = new SqlCommand(sql, myConnection);
					addParameter(myCommand,"@stemp",stemp);

					obj =myCommand.ExecuteScalar();
					if(obj!=null)
					{
						result = obj.ToString();
					}
				}
				if(result == null)
				{
					// Example: des "Foo" with species "2" proposes "foo_2". A null, empty or "all"
					// species uses "foo" alone. A name starting with GPL in any case also uses the
					// lower-cased name alone.
					des = des.ToLower();
					string id = des+"_"+species;
					if(species == null || species.Length == 0 || species.Equals("all"))
					{
						id=des;
					}
					if(des.ToUpper().StartsWith("GPL"))
					{
						id = des;
					}
					string cmdStr = "select count(*) from databasedescriptions where iddbname=@id";
					myCommand.Parameters.Clear();
					addParameter(myCommand,"@id",id);
					myCommand.CommandText = cmdStr;
					int count = (int) myCommand.ExecuteScalar();
					result = id;
					// When the proposed id is already taken, the DBID counter supplies the next
					// number. For example, a counter of 41 gives identifier "42" and stores 42
					// back.
					if(count != 0)
					{
						int next = getMaxCount("DBID");
						next++;
						setMaxCount(next,"DBID");
						result = next.ToString();
					}
					// Registers the lower-cased des as both the description and an alias of the
					// new identifier, so the next lookup with this name finds it. Each of these
					// nested calls checks out its own connection while this one is still held.
					setDatabaseIdentifier(result,des,des,species);
				}
				checkIn(myConnection);
				return result;
			}
			catch(Exception e)
			{
				checkIn(myConnection);
				return null;
			}

		}

		/// <summary>
		/// Inserts a new species with its description lower-cased. A duplicate or failed insert is
		/// thrown to the caller.
		/// </summary>
		public static void setSpeciesIdentifier(string id, string description)
		{
			SqlConnection myConnection=null;
			try
			{
				myConnection=checkOut();
				string cmdStr = "insert into speciesdescriptions values(@id,@description)";
				SqlCommand myCommand = new SqlCommand(cmdStr,myConnection);
				addParameter(myCommand,"@id",id);
				addParameter(myCommand,"@description",description.ToLower());
				myCommand.ExecuteNonQuery();
				checkIn(myConnection);
			}
			catch(Exception e)
			{
				checkIn(myConnection);
				throw;
			}
		}

		/*
		 * returns "all" if none
		 */
		public static string getSpeciesForDatabase(string iddbname)
		{
			
			if(iddbname == null || iddbname.Length == 0)
			{
				return "all";
			}
			SqlConnection myConnection=null;
			try
			{	
				// normalize the string

				string stemp= iddbname.ToLower();
				
				myConnection = checkOut();
				string cmdStr = "select sd.description from databasedescriptions dd,speciesdescriptions sd where sd.speciesid=dd.speciesid and (iddbname=@stemp OR iddbname in (select iddbname from databasealias where alias=@stemp))";
				SqlCommand myCommand = new SqlCommand(cmdStr,myConnection);
				addParameter(myCommand,"@stemp",stemp);
				object obj = myCommand.ExecuteScalar();
				string result = "all";
				if(obj!=null)
				{
					result = obj.ToString();
				}
				checkIn(myConnection);
				return result;
			}
			catch(Exception e)
			{
				checkIn(myConnection);
				return "all";
			}

		}

		/// <summary>
		/// The reverse lookup: a species description gives its speciesid. A description not yet
		/// stored is registered under the next SPECIES counter value. Returns null on error.
		/// </summary>
		public static string getSpeciesIdentifier(string des)
		{
			// normalize the string
			if(des == null || des.Length == 0 || des.Equals("all"))
			{
				return "all";
			}
			SqlConnection myConnection=null;
			try
			{
				string stemp= des.ToLower();
				
				myConnection = checkOut();
				string cmdStr = "select speciesid from speciesdescriptions where description=@stemp";
				SqlCommand myCommand = new SqlCommand(cmdStr,myConnection);
				addParameter(myCommand,"@stemp",stemp);
				object obj = myCommand.ExecuteScalar();
				string result = null;
				if(obj!=null)
				{
					result = obj.ToString();
				}
				else
				{
					// The species row is inserted before the counter is advanced, so a failed
					// insert leaves the counter unchanged and the method returns null. For
					// example, a counter of 7 creates species "8".
					int next = getMaxCount("SPECIES");
					next++;
					setSpeciesIdentifier(next.ToString(),stemp);
					setMaxCount(next,"SPECIES");
					result = next.ToString();
				}
				checkIn(myConnection);
				return result;
			}
			catch(Exception e)
			{
				checkIn(myConnection);
				return null;
			}

		}

		/*
		// max count returns 0 if 'DBID' or 'SPECIES' is not present
		 * */
		public static int getMaxCount(string name)
		{
			SqlConnection myConnection = null;
			try
			{
				myConnection = checkOut();
				string cmdStr = "select idcount from idcounter where name=@name";
				SqlCommand myCommand = new SqlCommand(cmdStr, myConnection);
				addParameter(myCommand,"@name",name);
				object obj = myCommand.ExecuteScalar();
				if(obj==null)
				{
					myCommand.CommandText="insert into idcounter values("+0+",@name)";
					myCommand.ExecuteNonQuery();
					checkIn(myConnection);
					return 0;
				}
				else
				{
					checkIn(myConnection);
					return (int) obj;
				}				
			}
			catch(Exception e)
			{
				checkIn(myConnection);
				throw e;
			}

		}
		/// <summary>
		/// Connections currently checked out. Both this list and notused are guarded by locking
		/// notused.
		/// </summary>
		protected static ArrayList used = new ArrayList();
		/// <summary>
		/// Idle open connections waiting for the next checkOut.
		/// </summary>
		protected static ArrayList notused=new ArrayList();
		/// <summary>
		/// The limit on idle plus checked-out connections, applied only when a connection is
		/// checked in. checkOut can still open more than this.
		/// </summary>
		protected static int MaxNoConnections = 10;
		/// <summary>
		/// Used as the server part of the instance name and as the workstation id in the connection
		/// string.
		/// </summary>
		public static string machineName = Environment.MachineName;

		/// <summary>
		/// Hands out an idle connection if one is open, and otherwise opens a new one. Either way
		/// the connection is recorded in used. Callers must pass it back to checkIn. When more than
		/// 50 connections are out, the method blocks, pruning closed or broken ones every 5 seconds
		/// until the count drops.
		/// </summary>
		public static SqlConnection checkOut()
		{
			// The scan and the removal run inside the lock on notused, which guards used
			// everywhere; the sleep runs outside it, so other threads can check in meanwhile.
			while(used.Count>50)
			{
				lock(notused)
				{
					ArrayList ar = new ArrayList();
					foreach(SqlConnection conn in used)
					{
						if(conn.State == System.Data.ConnectionState.Broken)
						{
							ar.Add(conn);
						}
						else if (conn.State!=System.Data.ConnectionState.Open)
						{
							ar.Add(conn);
						}
					}
					foreach(SqlConnection conn in ar)
					{
						used.Remove(conn);
						conn.Close();
						conn.Dispose();
					}
				}
				System.Threading.Thread.Sleep(5000);
			}

			lock(notused)
			{
				if(notused.Count==0)
				{
					SqlConnection myConnection=null;
					myConnection=new SqlConnection();
					string myInstance = machineName+"\\SAGEDB";
					string connStr = "data source="+myInstance+";Database=sagedb;persist security info=False;user id=sage;password=<password>;workstation id="+machineName+";packet size=4096";
					myConnection.ConnectionString = connStr;
					// An Open failure is thrown to the caller. The database methods then call
					// checkIn with null, which returns at once.
					myConnection.Open();
					used.Add(myConnection);
					return myConnection;	
				}
				else
				{
					SqlConnection conn = (SqlConnection) notused[0];
					notused.Remove(conn);
					// An idle connection that is no longer open is disposed, and checkOut calls
					// itself again. The lock is re-entrant for the same thread, so the nested call
					// can take it again.
					if(conn.State==System.Data.ConnectionState.Open)
					{
						used.Add(conn);
						return conn;
					}
					else
					{
						try
						{
							conn.Dispose();
						}
						catch(Exception e)
						{
						}
						return checkOut();
					}
				}
			}
		}

		/// <summary>
		/// Replaces the rule row by deleting and inserting in one transaction. IsNumeric is
		/// stored as 't' or 'f'. On error the existing rules stay and the error is thrown on.
		/// </summary>
		public static void setDbrules(string dbname, DBRULES rules)
		{
			SqlConnection myConnection=null;
			SqlTransaction myTr = null;
			try
			{
				// The delete and the insert share the @dbname parameter and run in one
				// transaction. Null strings in rules are stored as '' through addParameter.
				myConnection = checkOut();
				myTr = myConnection.BeginTransaction();
				string cmdStr = "delete from dbrules where dbname=@dbname";
				SqlCommand myCommand = new SqlCommand(cmdStr,myConnection);
				myCommand.Transaction=myTr;
				addParameter(myCommand,"@dbname",dbname);
				myCommand.ExecuteNonQuery();
				string isnum="f";
				if(rules.IsNumeric)
				{
					isnum="t";
				}
				cmdStr = "insert into dbrules values(@dbname,@removePrefix,@addPrefix,@removePostfix,@addPostfix,@isnum,@maxLength)";
				addParameter(myCommand,"@removePrefix",rules.RemovePrefix);
				addParameter(myCommand,"@addPrefix",rules.AddPrefix);
				addParameter(myCommand,"@removePostfix",rules.RemovePostfix);
				addParameter(myCommand,"@addPostfix",rules.AddPostfix);
				addParameter(myCommand,"@isnum",isnum);
				addParameter(myCommand,"@maxLength",rules.MaxLength);
				myCommand.CommandText = cmdStr;
				myCommand.ExecuteNonQuery();
				myTr.Commit();
				myTr=null;
				checkIn(myConnection);
			}
			catch(Exception e)
			{
				if(myTr!=null)
				{
					myTr.Rollback();
				}
				checkIn(myConnection);
				throw;
			}
		}

		/// <summary>
		/// A missing row, or any failure, returns the DBRULES object as constructed or as far as it
		/// was filled. The columns are read in a different order from the one setDbrules writes
		/// them in, and only the value "t" reads as numeric.
		/// </summary>
		public static DBRULES getDbrules(string dbname)
		{
			SqlConnection myConnection = null;
			SqlDataReader dr = null;
			DBRULES result;
			result = new DBRULES();
			try
			{
				myConnection = checkOut();
				string cmdStr ="select addpostfix,addprefix,removepostfix,removeprefix,isnumeric,maxlength from dbrules where dbname=@dbname";
				SqlCommand myCommand = new SqlCommand(cmdStr,myConnection);
				addParameter(myCommand,"@dbname",dbname);
				dr = myCommand.ExecuteReader();
				if(dr.Read())
				{
					result.AddPostfix = dr.GetString(0);
					result.AddPrefix = dr.GetString(1);
					result.RemovePostfix = dr.GetString(2);
					result.RemovePrefix = dr.GetString(3);
					result.IsNumeric = dr.GetString(4).Equals("t");
					result.MaxLength = dr.GetInt32(5);
				}
				dr.Close();
				checkIn(myConnection);
				return result;
			}
			catch(Exception e)
			{
				if (dr!=null)
				{
					dr.Close();
				}
				checkIn(myConnection);
				return result;
			}

		}

		/// <summary>
		/// A null connection is ignored. A connection that is broken or still connecting, executing
		/// or fetching is removed from used and closed instead of being reused. Any other state,
		/// including Closed, goes back to the idle list while the total stays within
		/// MaxNoConnections.
		/// </summary>
		public static void checkIn(SqlConnection dbConnection)
		{
			if(dbConnection== null)
			{
				return;
			}
			if(dbConnection.State==System.Data.ConnectionState.Broken ||
				dbConnection.State==System.Data.ConnectionState.Connecting ||
				dbConnection.State==System.Data.ConnectionState.Executing ||
				dbConnection.State==System.Data.ConnectionState.Fetching)
			{
				try
				{
					lock(notused)
					{
						used.Remove(dbConnection);
					}
				}
				catch(Exception e)
				{
				}
				dbConnection.Close();
				dbConnection.Dispose();
				return;
			}



			lock(notused)
			{
				used.Remove(dbConnection);
				// The count excludes this connection, which has just been removed. For example,
				// with 9 in use and 1 idle the total is 10, which is not over the limit, so the
				// connection is kept. With 2 idle the total is 11, and it is closed.
				if(notused.Count+used.Count <= MaxNoConnections)
				{
					notused.Add(dbConnection);
				}
				else
				{

					dbConnection.Close();
					dbConnection.Dispose();
					// toss it
				}
			}
		}

		/// <summary>
		/// Disposes every idle and checked-out connection and starts with empty lists. This runs
		/// without taking the lock. Because checkOut and checkIn lock on notused itself, locks
		/// taken later are on the new list.
		/// </summary>
		public static void FlushPool()
		{
			foreach(SqlConnection conn in notused)
			{
				try
				{
					conn.Dispose();
				}
				catch(Exception shouldNeverHappen)
				{
				}
			}

			foreach(SqlConnection conn in used)
			{
				try
				{
					conn.Dispose();
				}
				catch(Exception e)
				{
				}
			}
			notused = new ArrayList();
			used = new ArrayList();
		}
	}
}
