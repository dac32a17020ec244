/*
 * Drives the import wizard end to end on one UI thread. Each test writes its input to a fresh temp
 * directory, then Run opens ImportForm modally while a WinForms timer on the same thread plays a
 * list of steps. A step returns false until the form it waits for is visible, then posts the
 * simulated user action with BeginInvoke. Exceptions thrown inside posted actions are kept in the
 * thread-static field and raised again after ShowDialog returns. Run then asserts that every step
 * ran and returns the wizard's last form, whose results each test checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using com.elvanex.dialogs;
using com.elvanex.geo;
using com.elvanex.import;
using Xunit;

namespace com.elvanex.tests
{
	/// <summary>
	/// The import wizard as DownloadPanel runs it: ImportForm.ShowDialog, the user clicking through the chained
	/// modal steps, then the EnsureOKForm found as LastForm.
	/// </summary>
	public class ImportWizardTests
	{
		static string Input(string name, string text)
		{
			// A new directory per call keeps each test's input and temp files apart; the "N"
			// format gives the GUID as 32 hex digits with no dashes.
			string dir = Path.Combine(Path.GetTempPath(), "wizard" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// The library's temp directory is moved under this input's directory, so runs never
			// share it.
			GEODEFAULTS.setTempDir(Path.Combine(dir, "temp"));
			string file = Path.Combine(dir, name);
			File.WriteAllText(file, text);
			return file;
		}

		static T Visible<T>() where T : Form
		{
			T found = null;
			// The last matching form in OpenForms order wins when several visible forms of type T
			// are open; null means none is visible yet.
			foreach (Form f in OpenForms())
				if (f is T && f.Visible)
					found = (T) f;
			return found;
		}

		/// <summary>The first failure inside a posted step, raised again once the wizard has closed.</summary>
		[ThreadStatic] static Exception failure;

		/// <summary>A step: once a visible T is open, posts the user's action on it and moves on.</summary>
		static Func<bool> On<T>(Action<T> act) where T : Form
		{
			// Run's timer polls this step each tick, and false keeps it waiting on the same step.
			return () =>
			{
				T f = Visible<T>();
				if (f == null)
					return false;
				// The action is queued rather than called, so the tick returns first; an action
				// that opens a modal dialog blocks in that dialog's loop while the timer keeps
				// ticking and plays the next step.
				f.BeginInvoke(new MethodInvoker(() =>
				{
					try
					{
						act(f);
					}
					catch (Exception e)
					{
						// Only the first exception is kept, so the reported cause is the earliest
						// failing step.
						if (failure == null)
							failure = e;
					}
				}));
				return true;
			};
		}

		/// <summary>A step: closes the message box that is showing and keeps its text.</summary>
		static Func<bool> MessageBoxSays(List<string> said)
		{
			return () =>
			{
				foreach (Form f in OpenForms())
					if (f.GetType().Name.Contains("MessageBox") && f.Visible)
					{
						// The box's text is read through the Ui helper before Close, recording
						// what the user would have seen.
						said.Add(Ui.Field<string>(f, "msgbox_text"));
						f.Close();
						return true;
					}
				return false;
			};
		}

		static void Press(Button b)
		{
			// Click is raised by invoking the protected OnClick through reflection, which also
			// reaches buttons built at run time, such as those in headerPanel.
			typeof(Button).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(b, new object[] {EventArgs.Empty});
		}

		static void Next(Form f)
		{
			// On each step form, "button1" moves the wizard forward.
			Ui.Click(f, "button1");
		}

		static void Roles(HeaderForm h, params string[] roles)
		{
			// There is one combo box per column of the file, so the length check catches a preview
			// that split the columns differently; roles are assigned in column order.
			ComboBox[] cbs = Ui.Field<ComboBox[]>(h, "cbs");
			Assert.Equal(roles.Length, cbs.Length);
			for (int i = 0; i < roles.Length; i++)
				cbs[i].Text = roles[i];
		}

		/// <summary>
		/// Opens the wizard on the file as DownloadPanel does and plays the steps from a timer on this thread; gives
		/// the last form.
		/// </summary>
		static EnsureOKForm Run(string file, params Func<bool>[] steps)
		{
			ImportForm f = new ImportForm();
			f.FileName = file;
			// next indexes the awaited step, and ticks counts ticks without progress; at 50 ms
			// each, 200 such ticks give up after about 10 s.
			int next = 0, ticks = 0;
			// The field is thread-static and shared by every run on this thread, so it is cleared
			// first.
			failure = null;
			Timer t = new Timer();
			t.Interval = 50;
			t.Tick += (s, e) =>
			{
				if (next < steps.Length && failure == null && steps[next]())
					next++;
				else if (++ticks > 200 || failure != null)
				{
					// Hiding the wizard's forms, dialogs and message boxes ends their modal loops,
					// so ShowDialog returns and a stall or failure is reported instead of hanging.
					t.Stop();
					foreach (Form open in OpenForms())
						if (open is WizardMainForm || open is TextBoxDialog || open.GetType().Name.Contains("MessageBox"))
							open.Visible = false;
				}
			};
			t.Start();
			// The modal loop also pumps the timer's ticks, so the steps play while the wizard is
			// open.
			f.ShowDialog();
			t.Stop();
			if (failure != null)
				throw new Exception("wizard step failed", failure);
			// A step that never became ready leaves next short of the step count.
			Assert.Equal(steps.Length, next);
			return (EnsureOKForm) f.LastForm;
		}

		/// <summary>A copy of the forms open on this thread (other test classes may open forms on theirs meanwhile).</summary>
		static List<Form> OpenForms()
		{
			// Enumerating Application.OpenForms throws InvalidOperationException when a form opens
			// or closes meanwhile; the loop retries with a fresh list until one pass completes.
			for (;;)
			{
				try
				{
					List<Form> forms = new List<Form>();
					// Forms that need Invoke belong to another thread and are skipped.
					foreach (Form f in Application.OpenForms)
						if (!f.InvokeRequired)
							forms.Add(f);
					return forms;
				}
				catch (InvalidOperationException)
				{
				}
			}
		}

		[Fact]
		public void TabFileWithEmptyFirstHeaderBecomesDatasetAndPlatformFiles()
		{
			// The first header cell is empty, and rows g1 to g3 carry two numeric sample columns
			// and one text column.
			string file = Input("expr.txt", "\tS1\tS2\tGene\ng1\t1.5\t2\tABC\ng2\t-0.5\t3\tDEF\ng3\t7\t8\tGHI\n");
			// The empty header must be named first: pressing the first header button opens a text
			// dialog, "button2" confirms the name, and the roles Id, Data, Data, Mapping then
			// split the columns into dataset values and platform annotations.
			EnsureOKForm done = Run(file,
				On<ImportForm>(Next),
				On<SeperatorForm>(Next),
				On<HeaderForm>(h => Press((Button) Ui.Field<Panel>(h, "headerPanel").Controls[0])),
				On<TextBoxDialog>(d => { d.LabelText = "GPL9901"; Ui.Click(d, "button2"); }),
				// the header form stays visible behind the dialog: wait until the dialog's text is its header
				() => Ui.Field<Panel>(Visible<HeaderForm>(), "headerPanel").Controls[0].Text == "GPL9901",
				On<HeaderForm>(h => { Roles(h, "Id", "Data", "Data", "Mapping"); Next(h); }),
				On<EnsureOKForm>(Next));

			Assert.Equal(DialogResult.OK, done.DialogResult);
			Assert.True(done.RegisterDataset);
			Assert.True(done.RegisterPlatform);
			Assert.Equal(file, done.DataSetFile);
			Assert.Equal(new string[] {"S1", "S2"}, done.DataSetHeaders);
			Assert.Equal(new string[] {"Gene"}, done.PlatformHeaders);
			Assert.Equal("GPL9901", done.platformIdName);

			// The dataset Id is the file name without its extension; Data is indexed [sample,
			// row], so [0,1] is S1 of g2 (-0.5) and [1,2] is S2 of g3 (8).
			GEODataset ds = new GEOParser(done.DataSetFile).Datasets[0];
			Assert.Equal("expr", ds.Id);
			Assert.Equal("GPL9901", ds.PlatformId);
			Assert.Equal(new string[] {"g1", "g2", "g3"}, ds.RowNames);
			Assert.Equal(-0.5, ds.Data[0, 1]);
			Assert.Equal(8.0, ds.Data[1, 2]);

			// An "ID" column precedes the mapping column, so [1,1] is the Gene of the second row,
			// "DEF".
			GEOPlatform gpl = new GEOParser(done.PlatformFile).Platforms[0];
			Assert.Equal("GPL9901", gpl.Id);
			Assert.Equal(new string[] {"ID", "Gene"}, gpl.Headers);
			Assert.Equal("DEF", gpl.Data[1, 1]);
		}

		[Fact]
		public void CommaFileOfAnnotationsBecomesPlatformFile()
		{
			// The first header cell already holds the platform id, so no naming dialog opens;
			// csvCheck selects comma separation.
			string file = Input("annot.csv", "GPL9902,Symbol,Note\np1,ABC1,first probe\np2,DEF2,second probe\n");
			EnsureOKForm done = Run(file,
				On<ImportForm>(f => { Ui.Field<RadioButton>(f, "csvCheck").Checked = true; Next(f); }),
				On<SeperatorForm>(Next),
				On<HeaderForm>(h => { Roles(h, "Id", "Mapping", "Description"); Next(h); }),
				On<EnsureOKForm>(Next));

			Assert.Equal(DialogResult.OK, done.DialogResult);
			Assert.False(done.RegisterDataset);
			Assert.True(done.RegisterPlatform);
			Assert.Equal(file, done.PlatformFile);
			Assert.Equal(new string[] {"Symbol"}, done.PlatformHeaders);
			GEOPlatform gpl = new GEOParser(done.PlatformFile).Platforms[0];
			Assert.Equal("GPL9902", gpl.Id);
			// The Description column is stored as DESC ahead of the mapping column, so row 2's
			// note is at [1,1] and row 1's symbol at [0,2].
			Assert.Equal(new string[] {"ID", "DESC", "Symbol"}, gpl.Headers);
			Assert.Equal("second probe", gpl.Data[1, 1]);
			Assert.Equal("ABC1", gpl.Data[0, 2]);
		}

		[Fact]
		public void FileWithoutDataRowsIsReportedAtThePreview()
		{
			// Only a header line, with no data rows.
			string text = "id\tS1\tS2\n";
			string file = Input("head.txt", text);
			List<string> said = new List<string>();
			// After the message box is closed, "button3" on the separator form ends the run; the
			// unchanged file text is checked afterwards.
			Run(file, On<ImportForm>(Next), MessageBoxSays(said), On<SeperatorForm>(s => Ui.Click(s, "button3")));

			Assert.Equal(new string[] {"File read error, possible a unix text file. Do you wish to try and convert?"}, said);
			Assert.Equal(text, File.ReadAllText(file));
		}

		[Fact]
		public void RolesNeedOneIdAndAtMostOneDescriptionAndIdsMustBeUnique()
		{
			string text = "id\tS1\tS2\ng1\t1\t2\ng2\t3\t4\ng1\t5\t6\n";
			string file = Input("dup.txt", text);
			List<string> said = new List<string>();
			string status = null;
			// Each invalid role choice gives one message box and leaves the header form open for
			// another try; the valid choice reaches the last form, whose status text after Next
			// reports the duplicate, and "button3" then closes it with Cancel.
			EnsureOKForm done = Run(file,
				On<ImportForm>(Next),
				On<SeperatorForm>(Next),
				On<HeaderForm>(h => { Roles(h, "Ignore", "Data", "Data"); Next(h); }),
				MessageBoxSays(said),
				On<HeaderForm>(h => { Roles(h, "Id", "Ignore", "Ignore"); Next(h); }),
				MessageBoxSays(said),
				On<HeaderForm>(h => { Roles(h, "Id", "Id", "Data"); Next(h); }),
				MessageBoxSays(said),
				On<HeaderForm>(h => { Roles(h, "Id", "Description", "Description"); Next(h); }),
				MessageBoxSays(said),
				On<HeaderForm>(h => { Roles(h, "Id", "Data", "Data"); Next(h); }),
				On<EnsureOKForm>(e => { Next(e); status = Ui.Field<TextBox>(e, "textBox1").Text; Ui.Click(e, "button3"); }));

			Assert.Equal(new string[] {"You need to specify an id column", "You need to specify a mapping, description or data column",
				"You can only specify one id column", "You can only specify one descriptionCount column"}, said);
			Assert.Contains("Duplicate Id entry at line 4", status);
			Assert.Equal(DialogResult.Cancel, done.DialogResult);
			Assert.False(done.RegisterDataset);
			Assert.Equal(text, File.ReadAllText(file));
		}

		[Fact]
		public void WindowBehindIsEnabledAfterFinishAndAfterBackThenFinish()
		{
			string text = "GPL9903\tSymbol\tNote\np1\tABC1\tfirst probe\np2\tDEF2\tsecond probe\n";
			// This visible form stands for the main window behind the modal wizard, which must be
			// enabled again after each run.
			Form main = new Form();
			main.Show();
			try
			{
				Action<HeaderForm> roles = h => { Roles(h, "Id", "Mapping", "Description"); Next(h); };
				Assert.Equal(DialogResult.OK, Run(Input("a.txt", text), On<ImportForm>(Next), On<SeperatorForm>(Next), On<HeaderForm>(roles),
					On<EnsureOKForm>(Next)).DialogResult);
				Assert.True(main.Enabled);

				// Here "button2" goes back from the header form, and the separator form must be
				// enabled on return before the wizard finishes.
				Assert.Equal(DialogResult.OK, Run(Input("b.txt", text), On<ImportForm>(Next), On<SeperatorForm>(Next),
					On<HeaderForm>(h => Ui.Click(h, "button2")),
					On<SeperatorForm>(f => { Assert.True(f.Enabled); Next(f); }),
					On<HeaderForm>(roles), On<EnsureOKForm>(Next)).DialogResult);
				Assert.True(main.Enabled);
			}
			finally
			{
				main.Close();
			}
		}
	}
}
