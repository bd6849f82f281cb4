/*
 * Rewrites Chrome's Local State file line by line, then launches chrome.exe. Each line passes
 * through checkClientId and then checkReportingEnabled, and the results are joined and written
 * back over the file. The static openBrackets counter carries state from one line to the next, so
 * lines must be processed in file order. Any exception, including a missing file, ends in one
 * console message.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ChromePrivacyGuard
{
    class Program
    {
        // A tracking member: its key holds client_id or ongoing_logs; an array value may run on past its line.
        const string trackingMember = "\"[^\"]*(client_id|ongoing_logs)[^\"]*\"\\s*:\\s*(\\[[^\\]]*\\]?|\\{[^{}]*\\}|\"[^\"]*\"|[^,}\\]]*)";
        const string reportingEnabled = "(\"reporting_enabled\"\\s*:\\s*)true";
        /// <summary>
        /// The number of '[' characters removed but not yet closed. While it is above zero,
        /// checkClientId drops whole lines that lie inside an array opened by a removed member.
        /// </summary>
        static int openBrackets;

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

                    tmpLine = checkClientId(tmpLine);

                    tmpLine = checkReportingEnabled(tmpLine);

                    if (tmpLine.Length > 0)
                    {
                        // Kept lines already end with "\n" from checkClientId. A dropped line
                        // comes back as "", so it adds nothing here.
                        updatedContents += tmpLine;
                    }
                }
                tr.Close();

                // The reader is closed first because this overwrites the same file with the
                // collected text.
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
            // A prompt appears for every line where reporting_enabled is true. The default button is No.
            if (Regex.IsMatch(currentLine, reportingEnabled))
            {
                DialogResult result = MessageBox.Show("Chrome is configured to submit your personal data to Google. Do you wish to change this?", "Chrome Privacy", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (result == DialogResult.Yes)
                {
                    return Regex.Replace(currentLine, reportingEnabled, "${1}false");
                }
            }
            return currentLine;
        }

        private static string checkClientId(string currentLine)
        {
            // Each tracking member goes with one comma beside it; lines of an array it leaves open go until it closes.
            string cleanedLine = openBrackets > 0 ? "" : Regex.Replace(currentLine, trackingMember + "\\s*,|,\\s*" + trackingMember + "|" + trackingMember, "");
            // Adds the '[' minus ']' count of the text that was removed. Example: the line
            // "client_id": [ is removed whole, so the terms are 2-1-1+1, giving 1. A later line
            // "x"] gives 1-2-1+1, which brings the counter back to 0.
            openBrackets += currentLine.Split('[').Length - currentLine.Split(']').Length - cleanedLine.Split('[').Length + cleanedLine.Split(']').Length;
            if (cleanedLine == currentLine)
            {
                return currentLine + "\n";
            }
            else
            {
                Console.WriteLine("Removed line " + currentLine);
                // A line left holding only whitespace is dropped instead of being written out.
                return cleanedLine.Trim().Length > 0 ? cleanedLine + "\n" : "";
            }
        }
    }
}
