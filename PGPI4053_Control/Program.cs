/*
 * Starts the Windows Forms application with Form1 as its main window.
 */
using System;
using System.Windows.Forms;

namespace PGPI4053_Control
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new Form1());
		}
	}
}
