/*
 * Starts the app by running MainForm's message loop until it closes.
 */
using System;
using System.Windows.Forms;

namespace ZaldeNex
{
	public static class Program
	{
		[STAThread]
		public static void Main()
		{
			Application.Run(new MainForm());
		}
	}
}
