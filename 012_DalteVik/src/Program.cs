using System;
using System.Windows.Forms;

namespace DalteVik.Console
{
	class Program
	{
		[System.STAThreadAttribute()]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new FormConsole());
		}
	}
}
