/*
 * Integration tests that start background processes through Run and wait for them to end, then
 * check database rows with Rows, Cell, Db and Ids. The static constructor sends GEODEFAULTS
 * temporary files to a fresh folder. Fixture rows use distinct ids, such as 961001 or GDS9101, so
 * they sit beside existing data, and each test checks only its own rows. The osql test puts a
 * wrapper first on PATH and restores PATH afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using com.elvanex.geo;
using com.elvanex.process;
using com.elvanex.util;
using Xunit;

namespace com.elvanex.tests
{
	/// <summary>
	/// The background processes DownLoadForm starts: the GEO cache sweep, the description lookup and the database
	/// maintenance. They work on whole tables, so they share the database collection.
	/// </summary>
	[Collection("database")]
	public class GeoSyncTests
	{
		/// <summary>Stands in for GroupEditPanel: keeps what RetrieveDescriptionProcess hands it.</summary>
		class Recorder : IDataChanged
		{
			/// <summary>
			/// Descriptions keyed by series or dataset id. Writes take a lock because the process
			/// may call in from a thread other than the test's.
			/// </summary>
			public Dictionary<string, object> given = new Dictionary<string, object>();

			public void setDescription(string id, object newObj)
			{
				lock (given)
					given[id] = newObj;
			}
		}

		static GeoSyncTests()
		{
			// The "N" format gives 32 hex digits with no dashes, so each load of this class gets
			// its own folder.
			GEODEFAULTS.setTempDir(Path.Combine(Path.GetTempPath(), "geosync" + Guid.NewGuid().ToString("N")));
		}

		/// <summary>
		/// Starts the process as DownLoadForm does and waits for the state change that ends it (aborting it after the
		/// given time).
		/// </summary>
		static States Run(ProcessState p, int seconds)
		{
			ManualResetEvent ended = new ManualResetEvent(false);
			p.stateHandler += (s, a) =>
			{
				// Only Stopped and Failed release the wait. Aborted does not, so an aborted
				// process runs until the timeout.
				if (s.currentState == States.Stopped || s.currentState == States.Failed)
					ended.Set();
			};
			p.RequestStart();
			// On timeout, abort is only requested and the state is read at once, so it may still
			// be Running.
			if (!ended.WaitOne(seconds * 1000))
				p.RequestAbort();
			return p.currentState;
		}

		static void Counter(string name, int value)
		{
			DatabasePool.getMaxCount(name);
			DatabasePool.setMaxCount(value, name);
		}

		static int Rows(string id, string reltype)
		{
			// Counts only rows where the id is both seriesid and acc and the kind matches. @id is
			// used twice with one value.
			return Db.Count("select count(*) from GEOSeriesLogCache where seriesid=@id and acc=@id and reltype=@t", "@id", id, "@t", reltype);
		}

		static string Cell(string column, string id)
		{
			return Db.Scalar("select " + column + " from GEOSeriesLogCache where seriesid=@id", "@id", id).ToString();
		}

		[Fact]
		public void SweepAddsWhatTheListingsOfferOnceAndFlagsItNew()
		{
			// The first element of each array is the reltype, and the rest are the ids the
			// listings are expected to offer.
			string[][] listed = {
				new string[] {"series", "GSE1001", "GSE1002", "GSE1003", "GSE1004"},
				new string[] {"platform", "GPL101", "GPL102", "GPL103"},
				new string[] {"dataset", "GDS2001", "GDS2002"}};
			// an earlier series row, and a listed series and platform that are surely not cached yet (the platform
			// is listed twice, as GPL103 and GPL103_old)
			Db.Scalar("delete from GEOSeriesLogCache where seriesid in ('GSE1004', 'GPL103', 'GSE_OLD')");
			// No listing offers GSE_OLD, so after the sweep it must have newflag "f".
			Db.Scalar("insert into GEOSeriesLogCache values('GSE_OLD','series','GSE_OLD','t','f','f','old','old',0,'','')");
			// fresh is taken before the sweep: the listed ids that have no row yet.
			List<string> fresh = new List<string>();
			foreach (string[] kind in listed)
				for (int i = 1; i < kind.Length; i++)
					if (Rows(kind[i], kind[0]) == 0)
						fresh.Add(kind[i]);
			// Each kind has an UPDATE counter and a FREQ counter. UPDATE 0 with FREQ 1 makes every
			// sweep due, and afterwards UPDATE holds today's day of the year.
			string[] counters = {"GEOSERIESUPDATE", "GEOPLATUPDATE", "GEODATAUPDATE"};
			foreach (string c in counters)
			{
				Counter(c, 0);
				Counter(c.Replace("UPDATE", "FREQ"), 1);
			}

			GEOBrowserProcess first = new GEOBrowserProcess();
			Assert.Equal(States.Stopped, Run(first, 60));
			Assert.True(first.updateSeries && first.updatePlat && first.updateData);
			foreach (string[] kind in listed)
				for (int i = 1; i < kind.Length; i++)
				{
					// Every listed id ends with exactly one row, even the platform listed under
					// two names.
					Assert.Equal(1, Rows(kind[i], kind[0]));
					if (fresh.Contains(kind[i]))
						Assert.Equal("t", Cell("newflag", kind[i]));
				}
			Assert.Equal("f", Cell("newflag", "GSE_OLD"));
			foreach (string c in counters)
				Assert.Equal(DateTime.Now.DayOfYear, DatabasePool.getMaxCount(c));

			// started again the same day nothing is due
			GEOBrowserProcess again = new GEOBrowserProcess();
			// UPDATE now equals today and FREQ is 1, so the sweep reads nothing.
			Assert.Equal(States.Stopped, Run(again, 60));
			Assert.False(again.updateSeries || again.updatePlat || again.updateData);

			// two days on every listing is read again and adds nothing
			int rows = Db.Count("select count(*) from GEOSeriesLogCache");
			foreach (string c in counters)
				Counter(c, DateTime.Now.DayOfYear - 2);
			GEOBrowserProcess later = new GEOBrowserProcess();
			Assert.Equal(States.Stopped, Run(later, 60));
			Assert.True(later.updateSeries && later.updatePlat && later.updateData);
			// Reading the listings again adds no row, and rows that were new keep their flag.
			Assert.Equal(rows, Db.Count("select count(*) from GEOSeriesLogCache"));
			foreach (string id in fresh)
				Assert.Equal("t", Cell("newflag", id));
		}

		[Fact]
		public void DescriptionsOfASeriesAndADatasetAreFilledAndHandedToThePanel()
		{
			// Each row starts with an empty title and description for the process to fill.
			foreach (string[] row in new string[][] {new string[] {"GSE1002", "series"}, new string[] {"GDS2001", "dataset"}})
			{
				Db.Scalar("delete from GEOSeriesLogCache where seriesid=@id", "@id", row[0]);
				Db.Scalar("insert into GEOSeriesLogCache values(@id,@t,@id,'t','f','f','','',0,'','')", "@id", row[0], "@t", row[1]);
			}
			Recorder panel = new Recorder();
			Assert.Equal(States.Stopped, Run(new RetrieveDescriptionProcess("series", panel), 300));

			Assert.Equal("Serum stimulation of stand-in mouse fibroblasts", Cell("title", "GSE1002"));
			Assert.Equal("Quiescent fibroblasts were given 10% serum and harvested at 0 h and 1 h.", Cell("description", "GSE1002"));
			Assert.Equal("time course", Cell("type", "GSE1002"));
			Assert.Equal("2", Cell("noSamples", "GSE1002"));
			Assert.Equal("serum response,fibroblast", Cell("keyword", "GSE1002"));
			// The panel receives the parsed object itself, a GEOSeries for a series and a
			// GEODataset for a dataset.
			GEOSeries series = (GEOSeries) panel.given["GSE1002"];
			Assert.Equal("GSE1002", series.Id);
			Assert.Equal("time course", series.Type);

			Assert.Equal("Heat shock effect on a cultured stand-in cell line", Cell("title", "GDS2001"));
			Assert.StartsWith("Analysis of cultured cells heat shocked", Cell("description", "GDS2001"));
			Assert.Equal("single channel", Cell("type", "GDS2001"));
			Assert.Equal("3", Cell("noSamples", "GDS2001"));
			Assert.Equal("Homo sapiens", Cell("keyword", "GDS2001"));
			GEODataset dataset = (GEODataset) panel.given["GDS2001"];
			Assert.Equal("Heat shock effect on a cultured stand-in cell line", dataset.Title);
			Assert.Equal(3, dataset.TotalSamples);
			Assert.Equal(SampleType.SINGLE_CHANNEL, dataset.ArrayType);
		}

		[Fact]
		public void PreStartCleanUpDropsLibrariesWithoutResultsAndGroupsWithoutLibraries()
		{
			// 961001 has a result row and 961002 has none. Group C points at 961003, which has no
			// LibraryInfo row.
			Db.Scalar("insert into LibraryInfo (id, libraryname) values (961001, 'kept'), (961002, 'empty')");
			Db.Scalar("insert into result values ('t1', 961001, 1.5)");
			Db.Scalar("insert into Groups (groupname, libraryid) values ('PRESTART_A', 961001), ('PRESTART_B', 961002), ('PRESTART_C', 961003)");

			// osql, found first on PATH, notes how it is called before it runs the stand-in
			string real = null, path = Environment.GetEnvironmentVariable("PATH");
			// PATH is split on ':', the Unix separator, and the first folder holding osql wins.
			foreach (string dir in path.Split(':'))
				if (real == null && File.Exists(Path.Combine(dir, "osql")))
					real = Path.Combine(dir, "osql");
			string bin = DownloadTests.TempFile(), calls = Path.Combine(bin, "calls");
			Directory.CreateDirectory(bin);
			// The wrapper appends its arguments and OSQLPASSWORD to the calls file, then runs the
			// real osql with the same arguments.
			File.WriteAllText(Path.Combine(bin, "osql"), "#!/bin/sh\necho \"$* password:$OSQLPASSWORD\" >> " + calls + "\nexec " + real + " \"$@\"\n");
			System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "osql")).WaitForExit();
			// bin goes first, so the wrapper is found before the real osql. The finally block
			// restores PATH even if maintenance throws.
			Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
			try
			{
				Assert.True(new DbMaintanceProcess().PreStartMaintance());
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
			}
			// the passwords go in osql's environment, not on its command line where any user sees them
			string[] called = File.ReadAllLines(calls);
			// The pre-start pass runs osql three times.
			Assert.Equal(3, called.Length);
			foreach (string line in called)
			{
				Assert.DoesNotContain(" -P ", line);
				// A line ending right after "password:" would mean the variable did not reach
				// osql.
				Assert.DoesNotMatch("password:$", line);
			}

			// Only library 961001, which has results, and group A, whose library survives, remain.
			Assert.Equal(1, Db.Count("select count(*) from LibraryInfo where id in (961001, 961002)"));
			Assert.Equal(1, Db.Count("select count(*) from LibraryInfo where id=961001"));
			Assert.Equal(1, Db.Count("select count(*) from Groups where groupname like 'PRESTART_%'"));
			Assert.Equal(1, Db.Count("select count(*) from Groups where groupname='PRESTART_A'"));
		}

		[Fact]
		public void MaintenancePassRemovesOrphanedResultsAndAnnotations()
		{
			// 962001 is grouped, 962002 is not, and 962003 has no LibraryInfo row. Only 962001's
			// result survives, and only the phenotype row whose two databases both exist is kept.
			Db.Scalar("insert into LibraryInfo (id, libraryname) values (962001, 'grouped'), (962002, 'ungrouped')");
			Db.Scalar("insert into Groups (groupname, libraryid) values ('MAINT_A', 962001)");
			Db.Scalar("insert into result values ('t1', 962001, 1), ('t1', 962002, 2), ('t1', 962003, 3), ('t2', 962003, 4)");
			Db.Scalar("insert into databasedescriptions values ('maintdb_a', 'a', 'all'), ('maintdb_b', 'b', 'all')");
			Db.Scalar("insert into phenotyperelationships values ('maint_p1', 'maintdb_b', 'x', 'maintdb_a', 1), " +
				"('maint_p2', 'maintdb_b', 'x', 'maintdb_gone', 1), ('maint_p3', 'maintdb_gone', 'x', 'maintdb_a', 1)");

			DbMaintanceProcess p = new DbMaintanceProcess();
			p.RequestStart();
			// Polls every 100 ms for up to three minutes, watching for the completion message. The
			// process is then aborted instead of being waited on to stop.
			for (int i = 0; i < 1800 && (p.getLastMessage() == null || !p.getLastMessage().StartsWith("maintance complete")); i++)
				Thread.Sleep(100);
			p.RequestAbort();

			Assert.Contains("deleted results", p.getLog().ToArray());
			Assert.Contains("deleted annotations", p.getLog().ToArray());
			Assert.Equal(new object[] {962001}, Ids("select libraryid from result where libraryid between 962001 and 962003"));
			Assert.Equal(1, Db.Count("select count(*) from LibraryInfo where id between 962001 and 962002"));
			Assert.Equal(new object[] {"maint_p1"}, Ids("select id from phenotyperelationships where id like 'maint_p%'"));
		}

		[Fact]
		public void ConvertingAnItemOfAKnownTypeStoresItConvertedWithoutReadingTheFileAgain()
		{
			DownLoadItem dli = new DownLoadItem();
			dli.id = "CONVERT_KNOWN";
			dli.dstate = DownLoadState.DOWNLOADED;
			// extraInfo names a file that is not a SOFT file.
			dli.extraInfo = QueueFixture.NoSoftFile;
			DownLoadItem.removeAllMetaInformation(dli.id);
			Assert.True(DownLoadItem.setDownLoadItem(dli.id, dli));
			// The type is stored before conversion, which lets the process skip reading the file.
			DownLoadItem.setMetaInformation(dli.id, new DictionaryEntry("type", "sample"));

			ConvertFileProcess p = new ConvertFileProcess(dli, dli.extraInfo);
			Assert.Equal(States.Stopped, Run(p, 60));

			// a file that is no SOFT file would pause the item for the import wizard, were it read
			Assert.Equal(new object[] {"complete"}, p.getLog().ToArray());
			DownLoadItem back = DownLoadItem.getDownLoadItem(dli.id);
			// The item ends CONVERTED and not paused, and its type entry stays as it was.
			Assert.Equal(DownLoadState.CONVERTED, back.dstate);
			Assert.False(back.isPaused);
			Assert.Equal("sample", DownLoadItem.getMetaInformation(dli.id, "type")[0].Value);
			DownLoadItem.removeAllMetaInformation(dli.id);
			DownLoadItem.removeDownLoadItem(dli.id);
		}

		/// <summary>Loads the dataset GDS9101 from the given SOFT text as the queue's loader does, with the chosen
		/// columns as its header entries.</summary>
		static DataLoaderProcess Load(string soft, string file, params string[] headers)
		{
			// Old meta entries are cleared so that header entries from an earlier Load do not add
			// up.
			DownLoadItem.removeAllMetaInformation("GDS9101");
			DownLoadItem.setMetaInformation("GDS9101", new DictionaryEntry("type", "dataset"));
			foreach (string h in headers)
				DownLoadItem.setMetaInformation("GDS9101", new DictionaryEntry("header", h));
			File.WriteAllText(file, soft);
			// The end state is read by the caller from the returned process.
			DataLoaderProcess p = new DataLoaderProcess("GDS9101", file);
			Run(p, 60);
			return p;
		}

		[Fact]
		public void DatasetLoadGroupsTheChosenColumnsAndFailsKeepingItsFileOnInputItCannotLoad()
		{
			// One dataset with one subset listing GSM9102 and GSM9103, and a table with three
			// sample columns. Row p1 holds 1, 2 and 3.
			string soft = "^DATASET = GDS9101\n!dataset_title = Loader cases\n!dataset_organism = Homo sapiens\n!dataset_platform = GPL9101\n"
				+ "^SUBSET = GDS9101_1\n!subset_dataset_id = GDS9101\n!subset_description = pair\n!subset_sample_id = GSM9102,GSM9103\n"
				+ "^DATASET = GDS9101\n#ID_REF = id\n#IDENTIFIER = name\n#GSM9101 = a\n#GSM9102 = b\n#GSM9103 = c\n!dataset_table_begin\n"
				+ "ID_REF\tIDENTIFIER\tGSM9101\tGSM9102\tGSM9103\np1\tA\t1\t2\t3\np2\tB\t4\t5\t6\n!dataset_table_end\n";
			string file = DownloadTests.TempFile(), libraries = "select count(*) from LibraryInfo where libraryname='GDS9101'";

			// two columns chosen in another order: the subset's group holds the library of the one it lists
			Assert.Equal(States.Stopped, Load(soft, file, "GSM9103", "GSM9101").currentState);
			// A successful load deletes its source file.
			Assert.False(File.Exists(file));
			// Each chosen column becomes one library named after the dataset, giving two here.
			Assert.Equal(2, Db.Count(libraries));
			// The group name is the subset id, "-" and the platform. Of the chosen columns, only
			// GSM9103 is in the subset.
			Assert.Equal("GSM9103", Db.Scalar("select measure from LibraryInfo where id in (select libraryid from Groups where groupname='GDS9101_1-GPL9101')"));
			// p1's value in column GSM9103 is 3.
			Assert.Equal(3.0, (double)Db.Scalar("select value from result where tagid='p1' and libraryid in (select id from LibraryInfo where measure='GSM9103' and libraryname='GDS9101')"));

			// a chosen column the file lacks, a subset without its sample list, and a repeated row id that
			// the result table refuses: each load fails, keeps its file, and the first two leave the loaded rows
			DataLoaderProcess missing = Load(soft, file, "GSM9104");
			Assert.Equal(States.Failed, missing.currentState);
			// The failure message names the missing column.
			Assert.Contains("GSM9104", missing.getLastMessage());
			// Removing the sample list line leaves the subset with no samples.
			Assert.Equal(States.Failed, Load(soft.Replace("!subset_sample_id = GSM9102,GSM9103\n", ""), file).currentState);
			Assert.True(File.Exists(file));
			// The library count is still 2, so the failed loads left the earlier loaded rows in
			// place.
			Assert.Equal(2, Db.Count(libraries));
			// Renaming p2 to p1 gives two rows the same tag id.
			Assert.Equal(States.Failed, Load(soft.Replace("p2\tB", "p1\tB"), file).currentState);
			Assert.True(File.Exists(file));
			File.Delete(file);
		}

		/// <summary>
		/// Returns the first column of every row. The connection goes back to the pool in finally,
		/// even when the query throws.
		/// </summary>
		static object[] Ids(string sql)
		{
			List<object> ids = new List<object>();
			System.Data.SqlClient.SqlConnection c = DatabasePool.checkOut();
			try
			{
				using (System.Data.SqlClient.SqlDataReader r = new System.Data.SqlClient.SqlCommand(sql, c).ExecuteReader())
					while (r.Read())
						ids.Add(r.GetValue(0));
			}
			finally
			{
				DatabasePool.checkIn(c);
			}
			return ids.ToArray();
		}
	}
}
