/*
 * Starts the Windows Forms message loop with FormCSOA as the main window, returning when it
 * closes.
 */
using System;
using System.Windows.Forms;
using DalteVik.SharedCSOA;

namespace DalteVik.CSOATest
{
	class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new FormCSOA());
		}
	}
}
