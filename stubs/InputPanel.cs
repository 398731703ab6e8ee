// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the phone's soft keyboard, which a desktop
// has not got. It keeps only what the forms use: Enabled, EnabledChanged and VisibleDesktop.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
		// Height of the keyboard that a phone shows at the bottom of the screen.
		private const int KeyboardHeight = 80;
		private bool enabled;

		public event EventHandler EnabledChanged;

		public bool Enabled
		{
			get { return enabled; }
			set
			{
				if (enabled == value)
					return;
				enabled = value;
				if (EnabledChanged != null)
					EnabledChanged(this, EventArgs.Empty);
			}
		}

		// The screen's working area, less the keyboard while it is shown.
		public Rectangle VisibleDesktop
		{
			get
			{
				Rectangle area = Screen.PrimaryScreen.WorkingArea;
				if (enabled)
					area.Height -= KeyboardHeight;
				return area;
			}
		}
	}
}
