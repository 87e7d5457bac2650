/*
 * Runs the console's FormConsole window on an STA thread with visual styles enabled.
 */
using System;
using System.Windows.Forms;

namespace DalteVik.Console
{
	class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new FormConsole());
		}
	}
}
