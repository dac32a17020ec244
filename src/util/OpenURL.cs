/*
 * ToURL hands a URL to Process.Start, which opens it through the shell. getIE separately caches in
 * ieCommand the open command of the first registry class whose Content Type is text/html, with
 * quotes and the %1 placeholder stripped.
 */
using System;
using Microsoft.Win32;
using System.Diagnostics;

namespace com.elvanex.util
{
	public class OpenURL
	{
		static String ieCommand;
		public static void aMain (String [] args) {
			getIE();
			ToURL("http://www.google.com");
		}
		public static void ToURL(String url) {
			getProcess(url);				
		}

		private static void getIE() {
			// Returns immediately once a command has been cached.
			if (ieCommand != null) {

				return;
			}
			RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\CLASSES");
			String [] subkeys = rk.GetSubKeyNames();
			for (int i = 0; i < subkeys.Length; i++) {
				RegistryKey key = rk.OpenSubKey(subkeys [i]);
				Object content = key.GetValue("Content Type");
				if ("text/html".Equals(content)) {
					try {
						RegistryKey command = key.OpenSubKey("shell\\open\\command");
						if (command != null) {
							ieCommand = command.GetValue("").ToString();
							ieCommand = ieCommand.Replace("\"", "");
							ieCommand = ieCommand.Replace("%1", "");
							// Setting i past the end stops the loop after the first match.
							i = subkeys.Length;
						}
					} catch (Exception) {
						{/* ignore */}
					}					
				}
			}
		}
		private static void getProcess(String url) {
			Process.Start(url);
		}
		public OpenURL()
		{
		}
	}
}
