/*
 * Starts a process and, if any files are listed, deletes them on a separate thread once the
 * process has exited. The caller must set proc.StartInfo and fill Files before calling Start.
 * DoWait waits for the exit, then tries the deletion every 10 seconds until one full pass
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Utils
{
	internal sealed class FileStarter
	{
		public Process proc = new Process();

		public List<string> Files = new List<string>();

		public void Start()
		{
			proc.Start();
			if (Files.Count > 0)
			{
				// A new Thread is a foreground thread by default, so it can keep the application
				// running until the deletion succeeds.
				Thread thread = new Thread(DoWait);
				thread.Start();
			}
		}

		public void DoWait()
		{
			bool weiterVersuchen;
			try
			{
				proc.WaitForExit();
				proc.Close();
			}
			catch (Exception ex)
			{
				Console.WriteLine("WaitForExit-Exception: {0}", ex.Message);
			}
			weiterVersuchen = true;
			while (weiterVersuchen)
			{
				try
				{
					// The first pause comes before the first attempt, giving the started program
					// time to release its files.
					Thread.Sleep(10000);
				}
				catch (Exception ex2)
				{
					Console.WriteLine("Thread.Sleep-Exception: {0}", ex2.Message);
				}
				try
				{
					// If any delete throws, the whole list is tried again on the next pass.
					// File.Delete does not throw for a file that is already gone, so files deleted
					// earlier do not block a later pass.
					foreach (string file in Files)
					{
						File.Delete(file);
					}
					weiterVersuchen = false;
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
