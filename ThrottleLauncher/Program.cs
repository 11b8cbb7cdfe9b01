/*
 * Starts the launcher. It attaches a debug trace log file next to the executable and reads the
 * main app's setup folder from the registry. It then runs the main form with a configuration name
 * taken from the first command-line argument, or "config" by default. Any startup failure is
 * logged, reported in a message box and rethrown.
 */
using System;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using ThrottleLibrary.Util;


namespace ThrottleLauncher
{
	/// <summary>
	/// Summary description for Class1.
	/// </summary>
	static class Program
	{
        
		[STAThread]
        static void Main(string[] args)
		{
			string path = Path.GetDirectoryName (System.Reflection.Assembly.GetExecutingAssembly().Location);
			ThrottleLibrary.Util.TextWriterTraceListener twt = new ThrottleLibrary.Util.TextWriterTraceListener(path+"\\throttlelauncher.txt");
			Debug.Listeners.Add(twt);
			try{
				string setupl = RegHelper.readKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\MainAppSetup").ToString();
				string xmlname = "config";
				// Only the first argument is used. For example, "night" makes MainForm load
				// night.xml from the setup folder.
				if (args.Length > 0) {
					xmlname = args[0];
				}
				ThrottleLibrary.MainForm mf = new ThrottleLibrary.MainForm(setupl,xmlname);
				Application.Run(mf);
			}catch(Exception e)
			{
				Debug.WriteLine("" +e,"Exception");
				MessageBox.Show ("Error while loading ThrottleLauncher. Please ensure you have installed themes and that they're properly assigned to the main app. Please visit http://www.themes.example to get the themes.");
				throw e;
			}
			
		}
	}
}
