/*
 * Declares an empty Windows Forms form with no controls and a constructor that does nothing.
 */
using System.Windows.Forms;

namespace ZaldeNex {
	public class FileTransferFormSP : Form
	{
		

		public FileTransferFormSP()
		{
		}
	}

}
