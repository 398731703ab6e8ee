using System.Windows.Forms;

namespace ZaldeNex
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class SMSSendFormSP : System.Windows.Forms.Form
	{
		/// <summary>
		/// An empty form whose constructor sets up nothing.
		/// </summary>
		public SMSSendFormSP()
		{
		}
	}
}
