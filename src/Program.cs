using System;
using System.IO;
using System.Windows.Forms;

namespace ChromePrivacyGuard
{
    class Program
    {
        static void Main(string[] args)
        {
            string strLocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            string chromePath = strLocalAppData + "\\Google\\Chrome";
            try
            {
                TextReader tr = new StreamReader(chromePath + "\\User Data\\Local State");
                string currentLine = "";
                string updatedContents = "";
                string tmpLine = "";
                while ((currentLine = tr.ReadLine()) != null)
                {
                    tmpLine = currentLine;

                    // This runs first so removed lines become empty and never reach the reporting
                    // prompt. Kept lines come back ending in "\n", which restores the break
                    // ReadLine strips.
                    tmpLine = checkClientId(tmpLine);

                    tmpLine = checkReportingEnabled(tmpLine);

                    // Only removed lines are empty here. A blank line in the file has become "\n"
                    // and is kept.
                    if (tmpLine.Length > 0)
                    {
                        updatedContents += tmpLine;
                    }
                }
                // The reader must close before the writer opens the same path, because
                // StreamWriter truncates the file on open.
                tr.Close();

                TextWriter tw = new StreamWriter(chromePath + "\\User Data\\Local State");

                tw.WriteLine(updatedContents);
                tw.Close();

                var chromeShortcut = new System.Diagnostics.Process();
                chromeShortcut.StartInfo.FileName = chromePath + "\\Application\\chrome.exe";
                chromeShortcut.Start();
            } catch(Exception)
            {
                Console.WriteLine("Google Chrome not found..");
            }
        }

        private static string checkReportingEnabled(string currentLine)
        {
            // A prompt appears for every line holding both words. The default button is No.
            if (currentLine.Contains("reporting_enabled") && currentLine.Contains("true"))
            {
                DialogResult result = MessageBox.Show("Chrome is configured to submit your personal data to Google. Do you wish to change this?", "Chrome Privacy", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (result == DialogResult.Yes)
                {
                    // Ends in "\n" because it replaces a line that already had its break added.
                    return "      \"reporting_enabled\": false,\n";
                }
            }
            return currentLine;
        }

        private static string checkClientId(string currentLine)
        {
            if (!currentLine.Contains("client_id") && !currentLine.Contains("ongoing_logs"))
            {
                return currentLine + "\n";
            }
            else
            {
                Console.WriteLine("Removed line " + currentLine);
                return "";
            }
        }
    }
}
