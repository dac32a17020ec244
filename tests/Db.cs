using System;
using System.Collections;
using System.Reflection;
using System.Data.SqlClient;
using com.elvanex.util;

namespace com.elvanex.tests
{
	/// <summary>
	/// Test helper: runs SQL through the program's own connection pool against the database stand-in.
	/// </summary>
	public static class Db
	{
		public static object Scalar(string sql, params object[] nameValues)
		{
			SqlConnection c = DatabasePool.checkOut();
			try
			{
				SqlCommand cmd = new SqlCommand(sql, c);
				for (int i = 0; i + 1 < nameValues.Length; i += 2)
					cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
				return cmd.ExecuteScalar();
			}
			finally
			{
				DatabasePool.checkIn(c);
			}
		}

		public static int Count(string sql, params object[] nameValues)
		{
			return (int)Scalar(sql, nameValues);
		}

		/// <summary>The pool's checked-out connections (DatabasePool spins once more than 50 are out).</summary>
		public static int ConnectionsInUse()
		{
			return ((ArrayList)typeof(DatabasePool).GetField("used", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Count;
		}
	}
}
