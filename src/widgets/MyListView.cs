/*
 * List view that takes keyboard focus whenever a horizontal or vertical scroll message arrives,
 * then lets the base class process the message so scrolling still happens.
 */
using System.Windows.Forms;

namespace com.elvanex.widgets
{
	public class MyListView : ListView
	{
		/// <summary>
		/// Standard Win32 message codes for scroll-bar actions.
		/// </summary>
		private const int WM_HSCROLL = 0x114;
		private const int WM_VSCROLL = 0x115;
		private System.ComponentModel.Container components = null;

		public MyListView()
		{
			InitializeComponent();
		}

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
	
		private void InitializeComponent()
		{
		}



		protected override void WndProc(ref Message msg) {		
			if (msg.Msg == WM_VSCROLL || msg.Msg == WM_HSCROLL) {
				this.Focus();
			}
			base.WndProc(ref msg);
		}	
	}
}
