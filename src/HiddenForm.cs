using System.Windows.Forms;

namespace ZaldeNex
{
	/// <summary>
	/// Summary description for HiddenForm.
	/// </summary>
	public class HiddenForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// An empty form whose constructor adds no controls.
		/// </summary>
		public HiddenForm()
		{

            
		}
	}
}
