/*
 * Checks GEOParser and TempGEOParser against fixture files: a series family file with its platform
 * and samples, a dataset split into two sections with subsets, a metadata-only parse and a browse
 * page. Sample and dataset values are indexed [sample or column, row], so each assertion names a
 * cell in that layout.
 */
using System;
using System.IO;
using com.elvanex.geo;
using Xunit;

namespace com.elvanex.tests
{
	public class ParsingTests
	{
		public static string Data(string name)
		{
			// Fixtures are found in a "data" folder under the test run's base directory, not the
			// working directory.
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
		}

		[Fact]
		public void SeriesFamilyFileGivesSeriesPlatformAndSamples()
		{
			GEOParser p = new GEOParser(Data("GSE9001_family.soft"));
			Assert.Equal("GSE9001", p.Series[0].Id);
			Assert.Equal(new string[] {"GSM9001", "GSM9002"}, p.Series[0].SampleIds);
			Assert.Equal(2, p.Samples.Length);
			foreach (GEOSample s in p.Samples)
			{
				Assert.Equal("GSE9001", s.SeriesId);
				// Each sample refers to the very series object the parser holds.
				Assert.Same(p.Series[0], s.Series);
			}

			GEOPlatform gpl = p.Platforms[0];
			Assert.Equal("GPL9001", gpl.Id);
			Assert.Equal(new string[] {"ID", "GB_ACC", "Gene Symbol"}, gpl.Headers);
			// Column 1 has links split into a prefix and a suffix, and its description keeps a
			// trailing space; column 2 has no links.
			Assert.True(gpl.HasUrls[1]);
			Assert.Equal("http://www.ncbi.nlm.nih.gov/nuccore/", gpl.Preurls[1]);
			Assert.Equal("?report=genbank", gpl.Posturls[1]);
			Assert.Equal("GenBank Accession Number ", gpl.HeaderDescriptions[1]);
			Assert.False(gpl.HasUrls[2]);
			Assert.Equal("DEF2", gpl.Data[1, 2]);

			GEOSample first = p.Samples[0];
			Assert.Equal(new string[] {"p1", "p2"}, first.RowNames);
			Assert.Equal(12.5, first.data[0, 0]);
			Assert.Equal(3.0, first.data[0, 1]);
		}

		[Fact]
		public void NegativeAndLeadingPointValuesAreReadAndWordsAreNot()
		{
			GEOSample second = new GEOParser(Data("GSE9001_family.soft")).Samples[1];
			Assert.Equal(new string[] {"p1", "p2"}, second.RowNames);
			Assert.Equal(-0.53, second.data[0, 0]);
			Assert.Equal(0.5, second.data[0, 1]);
			// The data width equals the two row names.
			Assert.Equal(2, second.data.GetLength(1));
		}

		[Fact]
		public void DatasetInTwoSectionsIsMergedWithItsSubsets()
		{
			GEOParser p = new GEOParser(Data("GDS9001.soft"));
			// The two sections of one dataset yield a single merged GEODataset.
			Assert.Single(p.Datasets);
			GEODataset ds = p.Datasets[0];
			Assert.Equal("Test dataset", ds.Title);
			Assert.Equal("GPL9001", ds.PlatformId);
			Assert.Equal(2, ds.TotalSamples);
			// Headers list ID_REF and IDENTIFIER before the samples, but Data holds only samples:
			// [1,0] is GSM9002 for p1.
			Assert.Equal(new string[] {"ID_REF", "IDENTIFIER", "GSM9001", "GSM9002"}, ds.Headers);
			Assert.Equal(new string[] {"p1", "p2", "p3"}, ds.RowNames);
			Assert.Equal(new string[] {"ABC1", "DEF2", "GHI3"}, ds.Annotations);
			Assert.Equal(-0.53, ds.Data[1, 0]);
			Assert.Equal(0.0, ds.Data[1, 1]);
			Assert.Equal(7.0, ds.Data[0, 2]);

			Assert.Equal(2, p.Subsets.Length);
			Assert.Equal("GDS9001", p.Subsets[1].DatasetId);
			Assert.Equal("treated", p.Subsets[1].Title);
			Assert.Equal(new string[] {"GSM9002"}, p.Subsets[1].SampleIds);
		}

		[Fact]
		public void MetadataOnlyParseKeepsNoTableRows()
		{
			// Passing false skips table rows: samples keep no row names or data, and the platform
			// table has zero rows but keeps its headers.
			GEOParser p = new GEOParser(Data("GSE9001_family.soft"), false);
			Assert.Equal(2, p.Samples.Length);
			Assert.Empty(p.Samples[1].RowNames);
			Assert.Null(p.Samples[1].data);
			Assert.Equal(0, p.Platforms[0].Data.GetLength(0));
			Assert.Equal(3, p.Platforms[0].Headers.Length);
		}

		[Fact]
		public void BrowsePageGivesTitleDescriptionTypeAndSampleCount()
		{
			// Reads a saved HTML browse page into plain fields.
			TempGEOParser t = new TempGEOParser(Data("GDS9001_browse.html"));
			Assert.Equal("Test dataset title", t.title);
			Assert.Equal("Homo sapiens", t.organism);
			Assert.Equal("What the test dataset is about", t.description);
			Assert.Equal("gene expression array-based", t.experimentType);
			Assert.Equal(12, t.noSamples);
		}
	}
}
