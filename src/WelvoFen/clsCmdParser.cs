/*
 * Splits arguments into named commands. An argument starting with '-' or '/' opens a command named
 * by the rest of it, and the arguments that follow become its parameters; arguments before the
 * first command are dropped. GetCommamd returns 0 when the name exists and 1 otherwise.
 */
using System;
using System.Collections;

namespace WelvoFen
{
	public class clsCmdParser
	{
		private Hashtable commands = new Hashtable();

		public clsCmdParser(ref string[] args){
            Parse(ref args);
		}

		private void Parse(ref string[] args){
			
			bool bInCmd = false;
			string sCurCmd = "";
			ArrayList parms = new ArrayList();

			foreach(string arg in args){
				if( arg.StartsWith("-" ) || arg.StartsWith("/") ){
					if( bInCmd ){
						AddCommand(sCurCmd, parms.ToArray());
					}
					bInCmd = true;
					sCurCmd = arg.Substring(1);
					parms.Clear();
				}else{
					parms.Add(arg);
				}
			}
			if( bInCmd )
				AddCommand(sCurCmd, parms.ToArray());
		}

		/// <summary>
		/// Keeps the first parameters for a name; a repeated name is dropped without error.
		/// </summary>
		public void AddCommand( string cmd, Array parms ){
			try{
				commands.Add(cmd,parms);
			}
			catch{}
		}

        public int GetCommamd(string cmd, out Array parms)
        {
            parms = (Array)commands[cmd];
            if( parms == null )
                return 1;
            return 0;
        }
	}
}
