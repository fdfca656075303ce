using System;
using System.IO;

namespace WelvoFen
{
	public class clsLog 
	{
		private bool silent = false;		//Don't print to STDOUT
		private bool verbose = false;		//Show verbose messages
		private string logfilename;
		private TextWriter logfile;		//LOGFILE TextWriter
		
		~clsLog()
		{
			CloseLog();
		}

		public clsLog(bool bIsSilentMode, bool bIsVerboseMode)
		{
			silent = bIsSilentMode;
			verbose = bIsVerboseMode;
		}

		public clsLog(string filename, bool bAppend, bool bIsVerboseMode)
		{
			silent = false;
			verbose = bIsVerboseMode;
			OpenLog(filename, bAppend);
		}

		public void OpenLog(string filename, bool bAppend)
		{
			logfilename = filename;
			try 
			{
				logfile = new StreamWriter(filename, bAppend);
			}
			catch (Exception e)
			{
				Exception m = new Exception("ERROR: [" + e.Message + "] Cannot open " + filename);
				throw m;
			}
		}

		public void CloseLog()
		{
			try 
			{
				logfile.Flush();
				logfile.Close();
			}
			catch {}
			logfile = null;
		}

		//------------------------------------------------
		//!Write message to LOGFILE and STDOUT
		//------------------------------------------------
		public void WriteLine(string sMsg, bool bIsVerboseMsg = false)
		{
			DateTime dt = DateTime.Now;
			if (sMsg==null || "" == sMsg.Trim()) return;

			if (silent == true) return;

			if (verbose == false) {
				if (bIsVerboseMsg == true) return;
			}

			sMsg = dt.ToString()  + " " + sMsg;
			Console.WriteLine(sMsg);
			if (logfile != null)
				logfile.WriteLine(sMsg);
		}

		//	Don't add a \n at the end or call logfile.Flush, so we can use both Write
		//	and WriteLine to write lines built with multiple calls
		public void Write(string sMsg, bool bIsVerboseMsg)
		{
			if (silent == true) return;

			if (verbose == false) {
				if (bIsVerboseMsg == true) return;
			}

			Console.Write(sMsg);
			if (logfile != null)
				logfile.Write(sMsg);
		}
	}
}
