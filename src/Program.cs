/*
 * Runs MainForm's message loop on a single-threaded apartment thread.
 */
using System;
using System.Windows.Forms;

namespace SimpleLogger{
	static class Program
	{
		[STAThread]
		static void Main(){
			Application.Run(new MainForm());
		}
	}
}
