using System.Windows.Forms;
using com.elvanex.dialogs;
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
			LoadDialog d = new LoadDialog(new object[] {liver, brain, "plain"}, null);
			ListBox unselected = Ui.Field<ListBox>(d, "UnselectedList");
			unselected.SelectedItems.Add(brain);
			unselected.SelectedItems.Add("plain");
			Ui.Click(d, "SelectButton");
			Ui.Click(d, "LDAcceptButton");
			Assert.Equal(new string[] {"13", "plain"}, d.Selected);
			Assert.Equal(DialogResult.OK, Ui.Field<Button>(d, "LDAcceptButton").DialogResult);
		}
	}
}
