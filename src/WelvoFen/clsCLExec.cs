/*
 * Runs an external program without a window and captures what it prints. Exec clears earlier
 * results, starts the process with both streams redirected and blocks until it exits. Handlers
 * append each line under one lock to stdout or stderr and to the combined Output, and echo it to
 * the log if one is set.
 */
#region Using directives

using System;
using System.Diagnostics;

#endregion

namespace WelvoFen
{
    public class clsCLExec
    {
        private clsLog _con;
        string _stdout = "";
        string _stderr = "";
        string _output = "";
        object _lock = new object();



        public clsCLExec(clsLog log)
        {
            _con = log;
        }

        public clsLog con
        {
            get { return _con; }
            set { _con = value; }
        }

        public String stdout
        {
            get { return _stdout; }
            set { _stdout = value; }
        }

        public String stderr
        {
            get { return _stderr; }
            set { _stderr = value; }
        }

        public String Output
        {
            get { return _output; }
            set { _output = value; }
        }

        public void Flush()
        {
            _stderr = "";
            _stdout = "";
            Output = "";
        }

        public void Exec(string cmd, string args)
        {
            // Each call discards the text captured by the previous call.
            Flush();

            if (_con != null)
            {
                con.WriteLine(cmd + " " + args, true);
            }
            using (Process myProcess = new Process())
            {
                myProcess.StartInfo.FileName = cmd;
                myProcess.StartInfo.Arguments = args;
                myProcess.StartInfo.UseShellExecute = false;
                myProcess.StartInfo.CreateNoWindow = true;
                myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                myProcess.StartInfo.RedirectStandardOutput = true;
                myProcess.StartInfo.RedirectStandardError = true;
                myProcess.Start();

                myProcess.OutputDataReceived += new DataReceivedEventHandler(pProcess_OutputDataReceived);
                myProcess.ErrorDataReceived += new DataReceivedEventHandler(pProcess_ErrorDataReceived);

                myProcess.BeginErrorReadLine();
                myProcess.BeginOutputReadLine();

                // With asynchronous reads, the parameterless WaitForExit also waits for both
                // streams to end, so the captured text is complete when Exec returns.
                myProcess.WaitForExit();
            }
        }

        private void pProcess_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Both handlers may run at once on different threads and both append to Output, hence
            // the shared lock. At end of stream e.Data is null and a bare newline is appended.
            lock (_lock)
            {
                _stderr = _stderr + e.Data + "\n";
                Output = Output + e.Data + "\n";
                if (con != null)
                {
                    con.WriteLine(e.Data, false);
                }
            }
        }

        private void pProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            lock (_lock)
            {
                _stdout = _stdout + e.Data + "\n";
                Output = Output + e.Data + "\n";
                if (con != null)
                {
                    con.WriteLine(e.Data, true);
                }
            }
        }
    }
}
