/*
 * Runs the main form as the application's message loop, handing it the command-line arguments.
 */
using System;
using System.Windows.Forms;

namespace bcpgui
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.Run(new MainForm(args));
		}
	}
}
