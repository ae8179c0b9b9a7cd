/*
 * Runs an external command with no window and returns the text it wrote to standard output; any
 * failure is shown in an error message box instead of being thrown.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace ToolchainProvider
{
    class ProcessUtils
    {
        public static string ExecuteCommand(string command, string parameters, string workdir)
        {
            string strOutput = "";
            try
            {
                using (Process proc = new Process())
                {
                    proc.StartInfo.FileName = command;
                    proc.StartInfo.Arguments = parameters;
                    proc.StartInfo.UseShellExecute = false;
                    // Redirection is what makes StandardOutput readable; standard error is not
                    // redirected, so it is not captured.
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.WorkingDirectory = workdir;
                    // Output is read to the end before WaitForExit, so a child that fills the pipe
                    // buffer cannot block while this method waits for it.
                    proc.Start();

                    // Retrieve the results of the command.
                    strOutput = proc.StandardOutput.ReadToEnd();

                    // Wait for command to complete.
                    proc.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                // After any exception, such as an executable that cannot be started, the empty or
                // partial output gathered so far is returned.
                MessageBox.Show(ex.Message, "Error");
            }
            return strOutput;
        }
    }
}
