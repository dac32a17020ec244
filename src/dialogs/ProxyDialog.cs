/*
 * Maps proxy settings between the caller and the form's controls through paired properties. Each
 * setter turns null, or a port of zero or less, into an empty box, and each getter turns an empty
 * box back into null or -1. The caller sets the properties before ShowDialog and reads them after
 * OK. No handler checks input, so bad text only shows up as those defaults.
 */
using System;
using System.Windows.Forms;

namespace com.elvanex.dialogs
{
	/// <summary>
	/// Edits the proxy settings. Empty text reads back as null and an empty or invalid port as -1,
	/// the values the download code takes for "not set".
	/// </summary>
	public class ProxyDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.CheckBox useProxyCheckBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox hostTextBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox portTextBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox userTextBox;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.CheckBox savePassCheckBox;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ProxyDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Trims before testing, so a box holding only spaces reads as null, and host and user name
		/// come back trimmed.
		/// </summary>
		protected static string textOrNull(TextBox box)
		{
			string s = box.Text.Trim();
			return s.Length == 0 ? null : s;
		}

		public string Hostname
		{
			get { return textOrNull(hostTextBox); }
			set { hostTextBox.Text = value == null ? "" : value; }
		}

		public int PortNumber
		{
			get
			{
				try
				{
					// A parse failure (letters, empty text, a number beyond int range) or a value
					// of zero or less gives -1. For example, "8080" gives 8080 and "0" gives -1.
					int port = int.Parse(portTextBox.Text.Trim());
					return port > 0 ? port : -1;
				}
				catch (Exception)
				{
					return -1;
				}
			}
			set { portTextBox.Text = value > 0 ? value.ToString() : ""; }
		}

		public string UserName
		{
			get { return textOrNull(userTextBox); }
			set { userTextBox.Text = value == null ? "" : value; }
		}

		public string Password
		{
			// Unlike the other text getters, this one does not trim, so spaces stay part of the
			// password and a password of only spaces is not null.
			get { return passwordTextBox.Text.Length == 0 ? null : passwordTextBox.Text; }
			set { passwordTextBox.Text = value == null ? "" : value; }
		}

		public bool UseProxy
		{
			get { return useProxyCheckBox.Checked; }
			set { useProxyCheckBox.Checked = value; }
		}

		public bool SavePass
		{
			get { return savePassCheckBox.Checked; }
			set { savePassCheckBox.Checked = value; }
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
			this.useProxyCheckBox = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.hostTextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.portTextBox = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.userTextBox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.savePassCheckBox = new System.Windows.Forms.CheckBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// useProxyCheckBox
			// 
			this.useProxyCheckBox.Location = new System.Drawing.Point(16, 8);
			this.useProxyCheckBox.Name = "useProxyCheckBox";
			this.useProxyCheckBox.Size = new System.Drawing.Size(200, 24);
			this.useProxyCheckBox.TabIndex = 0;
			this.useProxyCheckBox.Text = "Use a proxy server";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 43);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "Host name:";
			// 
			// hostTextBox
			// 
			this.hostTextBox.Location = new System.Drawing.Point(104, 40);
			this.hostTextBox.Name = "hostTextBox";
			this.hostTextBox.Size = new System.Drawing.Size(200, 20);
			this.hostTextBox.TabIndex = 2;
			this.hostTextBox.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 75);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "Port:";
			// 
			// portTextBox
			// 
			this.portTextBox.Location = new System.Drawing.Point(104, 72);
			this.portTextBox.Name = "portTextBox";
			this.portTextBox.Size = new System.Drawing.Size(64, 20);
			this.portTextBox.TabIndex = 4;
			this.portTextBox.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 107);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(80, 16);
			this.label3.TabIndex = 5;
			this.label3.Text = "User name:";
			// 
			// userTextBox
			// 
			this.userTextBox.Location = new System.Drawing.Point(104, 104);
			this.userTextBox.Name = "userTextBox";
			this.userTextBox.Size = new System.Drawing.Size(200, 20);
			this.userTextBox.TabIndex = 6;
			this.userTextBox.Text = "";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 139);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(80, 16);
			this.label4.TabIndex = 7;
			this.label4.Text = "Password:";
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(104, 136);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new System.Drawing.Size(200, 20);
			this.passwordTextBox.TabIndex = 8;
			this.passwordTextBox.Text = "";
			// 
			// savePassCheckBox
			// 
			this.savePassCheckBox.Location = new System.Drawing.Point(104, 164);
			this.savePassCheckBox.Name = "savePassCheckBox";
			this.savePassCheckBox.Size = new System.Drawing.Size(200, 24);
			this.savePassCheckBox.TabIndex = 9;
			this.savePassCheckBox.Text = "Save password";
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.Location = new System.Drawing.Point(229, 200);
			this.button1.Name = "button1";
			this.button1.TabIndex = 11;
			this.button1.Text = "Cancel";
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button2.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button2.Location = new System.Drawing.Point(144, 200);
			this.button2.Name = "button2";
			this.button2.TabIndex = 10;
			this.button2.Text = "OK";
			// 
			// ProxyDialog
			// 
			this.AcceptButton = this.button2;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button1;
			this.ClientSize = new System.Drawing.Size(320, 232);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.savePassCheckBox);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.userTextBox);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.portTextBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.hostTextBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.useProxyCheckBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProxyDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Proxy Settings";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
