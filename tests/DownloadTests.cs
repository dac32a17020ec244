/*
 * Checks RetrieveFileProcess against real FTP and HTTP servers and a local file. Retrieve starts a
 * process and polls it until it leaves Running or Started. The tests then read the resulting file
 * or the final state. TempFile also serves other test classes as a source of unique unused paths.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using com.elvanex.geo;
using com.elvanex.process;
using com.elvanex.util;
using Xunit;

namespace com.elvanex.tests
{
	public class DownloadTests
	{
		/// <summary>
		/// GetTempFileName creates an empty file. Deleting it leaves a unique path that nothing
		/// occupies, so a test can see whether the process creates the file.
		/// </summary>
		public static string TempFile()
		{
			string f = Path.GetTempFileName();
			File.Delete(f);
			return f;
		}

		/// <summary>
		/// A null proxyName downloads directly. proxyPort is always 1, so any named proxy points at
		/// port 1.
		/// </summary>
		public static States Retrieve(string url, string fileName, string method, string proxyName = null)
		{
			RetrieveFileProcess rfp = new RetrieveFileProcess(url, fileName);
			rfp.METHOD = method;
			rfp.proxyName = proxyName;
			rfp.proxyPort = 1;
			rfp.RequestStart();
			// The loop polls every 100 ms for up to 300 rounds, about 30 seconds. After that the
			// current state is returned even if it is still Running.
			for (int i = 0; i < 300 && (rfp.currentState == States.Running || rfp.currentState == States.Started); i++)
				Thread.Sleep(100);
			return rfp.currentState;
		}

		[Fact]
		public void SeriesFamilyFileIsFetchedOverFtpAndInflated()
		{
			string f = TempFile();
			Assert.Equal(States.Stopped, Retrieve(GEODEFAULTS.GetUrl("GSE1001"), f, "get"));
			// Only the inflated file remains, because the .gz download is removed after inflating.
			Assert.False(File.Exists(f + ".gz"));
			Assert.Equal(3, new GEOParser(f, false).Samples.Length);
		}

		[Fact]
		public void PlatformIsFetchedOverHttpDirectlyOnceTheProxyIsCleared()
		{
			string url = GEODEFAULTS.GetUrl("gpl101");
			// nothing listens on the proxy's port, so the download through it fails
			Assert.Equal(States.Failed, Retrieve(url, TempFile(), "get", "127.0.0.1"));
			string f = TempFile();
			Assert.Equal(States.Stopped, Retrieve(url, f, "get"));
			Assert.Equal("GPL101", new GEOParser(f, false).Platforms[0].Id);
			// Checks that the failed proxy did not stay set as the default proxy for later
			// requests.
			Assert.NotEqual(new Uri("http://127.0.0.1:1/"), WebRequest.DefaultWebProxy.GetProxy(new Uri(url)));
		}

		[Fact]
		public void LocalFileIsCopied()
		{
			string f = TempFile();
			Assert.Equal(States.Stopped, Retrieve("file://" + ParsingTests.Data("GDS9001.soft"), f, "get"));
			Assert.Equal(File.ReadAllText(ParsingTests.Data("GDS9001.soft")), File.ReadAllText(f));
		}

		[Fact]
		public void FolderIsListed()
		{
			string f = TempFile();
			// The "dir" method writes the folder listing into the target file.
			Assert.Equal(States.Stopped, Retrieve("ftp://ftp.ncbi.nih.gov/pub/geo/data/geo/by_series/", f, "dir"));
			string listing = File.ReadAllText(f);
			Assert.Contains("GSE1001", listing);
			Assert.Contains("GSE1004", listing);
		}

		[Fact]
		public void MissingAccessionFails()
		{
			// Two accessions with no file behind them, and a page that is no data file, all end
			// Failed.
			Assert.Equal(States.Failed, Retrieve(GEODEFAULTS.GetUrl("GSE1003"), TempFile(), "get"));
			Assert.Equal(States.Failed, Retrieve(GEODEFAULTS.GetUrl("GPL103"), TempFile(), "get"));
			Assert.Equal(States.Failed, Retrieve("https://www.ncbi.nlm.nih.gov/geo/", TempFile(), "get"));
		}
	}
}
