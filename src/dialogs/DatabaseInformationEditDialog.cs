/*
 * Loads a DatabaseInformation into text boxes and a species drop-down, and on OK builds a fresh
 * object from them. Both property setters refill the drop-down through fillSpecies, so they can be
 * called in either order. The OK handler replaces only the stored reference, so after Cancel the
 * getter returns the object that was passed in.
 */
using System;
using System.Collections;

using com.elvanex.util;

namespace com.elvanex.dialogs
{
	/// <summary>
	/// Edits a database's description, species, aliases (one a line) and URL prefix and
	/// postfix. OK builds a new DatabaseInformation, which DatabaseInformation then returns; the
	/// caller saves only when its fields differ from the one it set. Id, Links and
	/// DefaultLink are copied unchanged.
	/// </summary>
	public class DatabaseInformationEditDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label idLabel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox descriptionTextBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox speciesComboBox;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox aliasTextBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox prefixTextBox;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox postfixTextBox;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		protected Hashtable speciesInfoTable = null;
		/// <summary>
		/// The record being edited. The setter and button2_Click both dereference it, so
		/// DatabaseInformation must be set to a non-null value before the dialog is shown.
		/// </summary>
		protected DatabaseInformation info = null;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DatabaseInformationEditDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Species id to its descriptions (string[]), as DatabasePool.getSpeciesTable gives it;
		/// may be null.
		/// </summary>
		public Hashtable SpeciesInfoTable
		{
			get { return speciesInfoTable; }
			set
			{
				speciesInfoTable = value;
				fillSpecies();
			}
		}

		public DatabaseInformation DatabaseInformation
		{
			get { return info; }
			set
			{
				info = value;
				idLabel.Text = info.Id;
				descriptionTextBox.Text = info.Description == null ? "" : info.Description;
				// Aliases are joined with CRLF so each sits on its own line of the multiline box.
				// A missing UrlParts array counts as two empty parts.
				aliasTextBox.Text = info.Alias == null ? "" : String.Join("\r\n", info.Alias);
				string[] url = info.UrlParts == null ? new string[2] : info.UrlParts;
				// Each index is checked against the array length, so a one-element UrlParts array
				// leaves the postfix box blank.
				prefixTextBox.Text = url.Length > 0 && url[0] != null ? url[0] : "";
				postfixTextBox.Text = url.Length > 1 && url[1] != null ? url[1] : "";
				fillSpecies();
			}
		}

		/// <summary>
		/// One entry per species id, shown with its descriptions.
		/// </summary>
		protected class SpeciesItem
		{
			public string Id;
			public string Text;
			public SpeciesItem(string id, string[] descriptions)
			{
				Id = id;
				// An id with no descriptions shows bare. For example, "hs" with {"human", "man"}
				// shows "hs (human, man)".
				Text = descriptions == null || descriptions.Length == 0 ? id : id + " (" + String.Join(", ", descriptions) + ")";
			}
			public override string ToString()
			{
				return Text;
			}
		}

		protected void fillSpecies()
		{
			speciesComboBox.Items.Clear();
			ArrayList ids = new ArrayList();
			if (speciesInfoTable != null)
				ids.AddRange(speciesInfoTable.Keys);
			ids.Sort();
			string current = info == null ? null : info.Species;
			SpeciesItem selected = null;
			foreach (string id in ids)
			{
				SpeciesItem item = new SpeciesItem(id, (string[]) speciesInfoTable[id]);
				speciesComboBox.Items.Add(item);
				// The match ignores case, so a record species "HS" selects the table entry "hs",
				// and OK then stores the table's spelling "hs".
				if (current != null && String.Compare(id, current, true) == 0)
					selected = item;
			}
			// A species that is not in the table is added as an extra item without descriptions,
			// so it stays selected and is saved back unchanged. An empty or null species leaves
			// nothing selected.
			if (selected == null && current != null && current.Length > 0)
			{
				selected = new SpeciesItem(current, null);
				speciesComboBox.Items.Add(selected);
			}
			// Null clears the selection, which button2_Click reads as keeping the record's
			// existing species.
			speciesComboBox.SelectedItem = selected;
		}

		/// <summary>
		/// Runs before the form closes with OK. It builds a new record and never writes to the
		/// object the caller passed in.
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e)
		{
			DatabaseInformation result = new DatabaseInformation();
			result.Id = info.Id;
			result.Links = info.Links;
			result.DefaultLink = info.DefaultLink;
			result.Description = descriptionTextBox.Text.Trim();
			SpeciesItem species = (SpeciesItem) speciesComboBox.SelectedItem;
			result.Species = species == null ? info.Species : species.Id;
			ArrayList aliases = new ArrayList();
			// Each line is trimmed and blank lines are dropped, so "  a \r\n\r\nb" gives {"a",
			// "b"}. An empty box gives an empty array, not null.
			foreach (string line in aliasTextBox.Lines)
			{
				string alias = line.Trim();
				if (alias.Length > 0)
					aliases.Add(alias);
			}
			result.Alias = (string[]) aliases.ToArray(typeof(string));
			// After OK, UrlParts always has exactly two entries, with empty strings where a box
			// was blank.
			result.UrlParts = new string[] {prefixTextBox.Text.Trim(), postfixTextBox.Text.Trim()};
			info = result;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.idLabel = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.descriptionTextBox = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.speciesComboBox = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.aliasTextBox = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.prefixTextBox = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.postfixTextBox = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Id:";
			// 
			// idLabel
			// 
			this.idLabel.Location = new System.Drawing.Point(112, 16);
			this.idLabel.Name = "idLabel";
			this.idLabel.Size = new System.Drawing.Size(280, 16);
			this.idLabel.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 43);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Description:";
			// 
			// descriptionTextBox
			// 
			this.descriptionTextBox.Location = new System.Drawing.Point(112, 40);
			this.descriptionTextBox.Name = "descriptionTextBox";
			this.descriptionTextBox.Size = new System.Drawing.Size(280, 20);
			this.descriptionTextBox.TabIndex = 3;
			this.descriptionTextBox.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 75);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(88, 16);
			this.label3.TabIndex = 4;
			this.label3.Text = "Species:";
			// 
			// speciesComboBox
			// 
			this.speciesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.speciesComboBox.Location = new System.Drawing.Point(112, 72);
			this.speciesComboBox.Name = "speciesComboBox";
			this.speciesComboBox.Size = new System.Drawing.Size(280, 21);
			this.speciesComboBox.TabIndex = 5;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 107);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(88, 32);
			this.label4.TabIndex = 6;
			this.label4.Text = "Aliases (one a line):";
			// 
			// aliasTextBox
			// 
			this.aliasTextBox.AcceptsReturn = true;
			this.aliasTextBox.Location = new System.Drawing.Point(112, 104);
			this.aliasTextBox.Multiline = true;
			this.aliasTextBox.Name = "aliasTextBox";
			this.aliasTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.aliasTextBox.Size = new System.Drawing.Size(280, 80);
			this.aliasTextBox.TabIndex = 7;
			this.aliasTextBox.Text = "";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(16, 203);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(88, 16);
			this.label5.TabIndex = 8;
			this.label5.Text = "URL prefix:";
			// 
			// prefixTextBox
			// 
			this.prefixTextBox.Location = new System.Drawing.Point(112, 200);
			this.prefixTextBox.Name = "prefixTextBox";
			this.prefixTextBox.Size = new System.Drawing.Size(280, 20);
			this.prefixTextBox.TabIndex = 9;
			this.prefixTextBox.Text = "";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(16, 235);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(88, 16);
			this.label6.TabIndex = 10;
			this.label6.Text = "URL postfix:";
			// 
			// postfixTextBox
			// 
			this.postfixTextBox.Location = new System.Drawing.Point(112, 232);
			this.postfixTextBox.Name = "postfixTextBox";
			this.postfixTextBox.Size = new System.Drawing.Size(280, 20);
			this.postfixTextBox.TabIndex = 11;
			this.postfixTextBox.Text = "";
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.Location = new System.Drawing.Point(317, 272);
			this.button1.Name = "button1";
			this.button1.TabIndex = 13;
			this.button1.Text = "Cancel";
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button2.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button2.Location = new System.Drawing.Point(232, 272);
			this.button2.Name = "button2";
			this.button2.TabIndex = 12;
			this.button2.Text = "OK";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// DatabaseInformationEditDialog
			// 
			this.AcceptButton = this.button2;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button1;
			this.ClientSize = new System.Drawing.Size(408, 304);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.postfixTextBox);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.prefixTextBox);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.aliasTextBox);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.speciesComboBox);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.descriptionTextBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.idLabel);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DatabaseInformationEditDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Edit Database Information";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
