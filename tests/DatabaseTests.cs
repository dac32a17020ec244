/*
 * Runs xUnit tests against the live database through DownLoadItem and DatabasePool, with the Db
 * helper running raw SQL for counts and single values. The tests cover queue items, meta
 * information, identifiers made from counters, complex path rows, platform deletion and a
 * rolled-back transaction. Each test sets up its own rows, and several empty complexpath first, so
 * counts reflect only what that test wrote.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using com.elvanex.geo;
using com.elvanex.util;
using Xunit;

namespace com.elvanex.tests
{
	/// <summary>
	/// xUnit runs the classes of one collection one after another, so these tests never interleave
	/// with GeoSyncTests, which works on the same tables.
	/// </summary>
	[Collection("database")]
	public class DatabaseTests
	{
		[Fact]
		public void QueueItemKeepsEachStoredState()
		{
			// STARTED is left out of this round trip because it does not come back as stored; it
			// is checked after the loop.
			DownLoadState[] states = {DownLoadState.NONE, DownLoadState.DOWNLOADED, DownLoadState.CONVERTED,
				DownLoadState.PARSED, DownLoadState.LOADED, DownLoadState.COMPLETE, DownLoadState.FAILED, DownLoadState.ABORTED};
			foreach (DownLoadState state in states)
			{
				DownLoadItem item = new DownLoadItem();
				// Each state gets its own id, and that row is removed within the same iteration,
				// so the iterations leave nothing behind.
				item.id = "GSE_STATE_" + state;
				item.dstate = state;
				item.Priority = 4;
				item.isPaused = true;
				item.extraInfo = "some file";
				Assert.True(DownLoadItem.setDownLoadItem(item.id, item));
				DownLoadItem back = DownLoadItem.getDownLoadItem(item.id);
				Assert.Equal(state, back.dstate);
				Assert.Equal(4, back.Priority);
				Assert.True(back.isPaused);
				Assert.Equal("some file", back.extraInfo);
				Assert.True(DownLoadItem.removeDownLoadItem(item.id));
				Assert.Null(DownLoadItem.getDownLoadItem(item.id));
			}
			// an interrupted download (stored STARTED) is queued again
			Assert.Equal(DownLoadState.NONE, DownLoadItem.getDownLoadState(DownLoadItem.getDownLoadState(DownLoadState.STARTED)));
		}

		[Fact]
		public void MetaInformationIsAddedAndRemoved()
		{
			string id = "GSE_META";
			// Entries under the same key are kept side by side, not replaced, so the two "header"
			// entries and "url" make three.
			Assert.True(DownLoadItem.setMetaInformation(id, new DictionaryEntry("url", "ftp://x/y")));
			Assert.True(DownLoadItem.setMetaInformation(id, new DictionaryEntry("header", "GSM1\tVALUE")));
			Assert.True(DownLoadItem.setMetaInformation(id, new DictionaryEntry("header", "GSM2\tVALUE")));
			Assert.Equal(3, DownLoadItem.getMetaInformation(id).Length);
			DictionaryEntry[] headers = DownLoadItem.getMetaInformation(id, "header");
			Assert.Equal(2, headers.Length);
			// The second header stored comes back second, so this relies on the entries keeping
			// their insertion order.
			Assert.Equal("GSM2\tVALUE", headers[1].Value);

			// With a key, only that key's entries are removed and "url" stays. Without a key,
			// every entry of the id goes.
			Assert.True(DownLoadItem.removeAllMetaInformation(id, "header"));
			DictionaryEntry[] left = DownLoadItem.getMetaInformation(id);
			Assert.Single(left);
			Assert.Equal("url", left[0].Key);
			Assert.True(DownLoadItem.removeAllMetaInformation(id));
			Assert.Empty(DownLoadItem.getMetaInformation(id));
		}

		[Fact]
		public void SpeciesAndDatabaseIdentifiersAreMadeFromCountersAndFoundByAlias()
		{
			// A new species gets the SPECIES counter's value after it is made, and lookup ignores
			// case. For example, if the counter becomes 7, mouse is "7" and rat is "8".
			string mouse = DatabasePool.getSpeciesIdentifier("Mus Testus");
			Assert.Equal(DatabasePool.getMaxCount("SPECIES").ToString(), mouse);
			Assert.Equal(mouse, DatabasePool.getSpeciesIdentifier("MUS TESTUS"));
			string rat = DatabasePool.getSpeciesIdentifier("Rattus testus");
			Assert.Equal((int.Parse(mouse) + 1).ToString(), rat);

			// A new database identifier is the lower-cased name, "_" and the species id, for
			// example "testbank_7", and lookup ignores case.
			string db = DatabasePool.getDatabaseIdentifier("TestBank", mouse);
			Assert.Equal("testbank_" + mouse, db);
			Assert.Equal(db, DatabasePool.getDatabaseIdentifier("TESTBANK", mouse));
			DatabasePool.setDatabaseIdentifier(db, "testbank", "TB Alias", mouse);
			// Once set, the alias finds the identifier in any case.
			Assert.Equal(db, DatabasePool.getDatabaseIdentifier("tb alias", mouse));
			Assert.True(DatabasePool.containsDatabase("TB ALIAS", mouse));

			// the same name for another species whose id is taken gets the next DBID
			DatabasePool.setDatabaseIdentifier("testbank_" + rat, "other", "other", "all");
			// Because "testbank_" + rat is already taken, the identifier becomes the next DBID
			// value, which is before + 1.
			int before = DatabasePool.getMaxCount("DBID");
			Assert.Equal((before + 1).ToString(), DatabasePool.getDatabaseIdentifier("TestBank", rat));
		}

		[Fact]
		public void SingleHopPathIsWrittenOnEmptyAndOnFilledTable()
		{
			// The table is emptied so the counts that follow cover only this test's rows.
			Db.Scalar("delete from complexpath");
			Assert.True(DatabasePool.setComplexPath("gpl_a", "db_b"));
			Assert.True(DatabasePool.setComplexPath("gpl_a", "db_c"));
			// Writing an existing pair again adds no row: the three calls leave two rows with two
			// ids.
			Assert.True(DatabasePool.setComplexPath("gpl_a", "db_b"));
			string[][] summary = DatabasePool.getRelationshipSummary();
			Assert.Equal(2, summary.Length);
			Assert.Equal(2, Db.Count("select count(*) from complexpath where db1='gpl_a'"));
			Assert.Equal(2, Db.Count("select count(distinct id) from complexpath"));
		}

		[Fact]
		public void RewrittenPathKeepsItsIdsAndChain()
		{
			Db.Scalar("delete from complexpath");
			string[][] hops = {new string[] {"gpl_a", "db_b", "1", "1"}, new string[] {"db_b", "db_c", "1", "1"},
				new string[] {"db_c", "db_d", "1", "1"}};
			// Written with no old ids, the two hops get fresh ids, which are read back by their
			// db1.
			Assert.True(DatabasePool.setComplexPath(new string[][] {hops[0], hops[1]}, new string[0]));
			string[] oldids = {Db.Scalar("select id from complexpath where db1='gpl_a'").ToString(),
				Db.Scalar("select id from complexpath where db1='db_b'").ToString()};
			// Passing the old ids reuses them for the first two hops, and the third gets a new
			// one, which gives three distinct ids. Each row's path holds the id of the next hop.
			Assert.True(DatabasePool.setComplexPath(hops, oldids));
			Assert.Equal(3, Db.Count("select count(distinct id) from complexpath"));
			Assert.Equal(oldids[1], Db.Scalar("select path from complexpath where db1='gpl_a'").ToString());
			Assert.Equal(Db.Scalar("select id from complexpath where db1='db_c'"), Db.Scalar("select path from complexpath where db1='db_b'"));
		}

		[Fact]
		public void DeletingPlatformRemovesItsDescriptionAliasesLinksAndPaths()
		{
			// The platform is registered in upper case and looked up in lower case from here on.
			DatabasePool.setDatabaseIdentifier("GPL7001", "GPL7001", "GPL7001", "all");
			DatabasePool.setUrlPreAndPost("gpl7001", new string[] {"http://pre/", "/post"});
			Assert.True(DatabasePool.setDefaultRelationship("gpl7001", "genbank", false));
			Assert.True(DatabasePool.setComplexPath("gpl7001", "genbank"));
			Assert.True(DatabasePool.containsDatabase("gpl7001"));

			// One call clears the description, URL parts, default relationship and path rows, as
			// checked below.
			Assert.True(DatabasePool.deletePlatformById("gpl7001"));
			Assert.False(DatabasePool.containsDatabase("gpl7001"));
			Assert.Equal(0, Db.Count("select count(*) from databasedescriptions where iddbname='gpl7001'"));
			Assert.Equal(0, Db.Count("select count(*) from urlref where dbname='gpl7001'"));
			Assert.Equal(0, Db.Count("select count(*) from relationshippath where db1='gpl7001'"));
			Assert.Equal(0, Db.Count("select count(*) from complexpath where db1='gpl7001'"));
		}

		[Fact]
		public void RolledBackTransactionLeavesNoRow()
		{
			// The transaction is rolled back before the connection goes back to the pool, so no
			// open transaction is handed on.
			SqlConnection c = DatabasePool.checkOut();
			SqlTransaction tr = c.BeginTransaction();
			SqlCommand cmd = new SqlCommand("insert into speciesdescriptions values(@id,@description)", c, tr);
			cmd.Parameters.AddWithValue("@id", "rolled");
			cmd.Parameters.AddWithValue("@description", "rolled back");
			cmd.ExecuteNonQuery();
			tr.Rollback();
			DatabasePool.checkIn(c);
			// The count runs through Db, not through the connection that made the insert.
			Assert.Equal(0, Db.Count("select count(*) from speciesdescriptions where speciesid='rolled'"));
		}
	}
}
