/*
 * Drives two dialogs without showing them, using Ui to read private fields by name and to click
 * named buttons.
 */
using System.Windows.Forms;
using com.elvanex.dialogs;
using com.elvanex.geo;
using com.elvanex.model;
using Xunit;

namespace com.elvanex.tests
{
	public class DialogTests
	{
		[Fact]
		public void LoadDialogHandsBackLibraryIdsOfTheChosenItems()
		{
			Library liver = new Library();
			liver.id = "12";
			liver.description = "Liver";
			Library brain = new Library();
			brain.id = "13";
			brain.description = "Brain";
			// Library items are handed back as their ids and plain strings as they are. Here brain
			// gives "13" and "plain" stays "plain", while liver is never selected and is not
			// returned.
			LoadDialog d = new LoadDialog(new object[] {liver, brain, "plain"}, null);
			ListBox unselected = Ui.Field<ListBox>(d, "UnselectedList");
			unselected.SelectedItems.Add(brain);
			unselected.SelectedItems.Add("plain");
			Ui.Click(d, "SelectButton");
			Ui.Click(d, "LDAcceptButton");
			Assert.Equal(new string[] {"13", "plain"}, d.Selected);
			Assert.Equal(DialogResult.OK, Ui.Field<Button>(d, "LDAcceptButton").DialogResult);
		}

		[Fact]
		public void SeriesColumnChoiceLeavesTheParsedHeadersAlone()
		{
			// Both dialog checks use the SOFT file GSE9001_family.soft from the test data.
			GEOParser p = new GEOParser(ParsingTests.Data("GSE9001_family.soft"), false);
			SeriesSelectionDialog d = new SeriesSelectionDialog();
			d.setParsed(p);
			// VALUE, common to both samples, comes checked under each
			Assert.Equal(new string[] {"VALUE"}, (string[])d.getHeaders()["GSM9002"]);
			// After the dialog chooses its columns, the parser's own header array still has both
			// columns in their order.
			Assert.Equal(new string[] {"ID_REF", "VALUE"}, p.Samples[0].Headers);
		}
	}
}
