/*
 * Integration tests that build a fake Chrome install under a unique temp folder, run the
 * ChromePrivacyGuard entry point in-process with console output captured, then check the rewritten
 * Local State file, the printed messages and whether the stub chrome.exe was started. Tests that
 * need Chrome call Install before Run.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class ProgramTests
{
    /// <summary>
    /// A fresh GUID folder per test instance keeps tests from sharing files.
    /// </summary>
    string chrome = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Google", "Chrome");
    string LocalState => Path.Combine(chrome, "User Data", "Local State");
    string Started => Path.Combine(chrome, "Application", "started");

    string Run(string press = null)
    {
        // Two levels up from chrome is the GUID folder holding Google/Chrome.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.GetDirectoryName(Path.GetDirectoryName(chrome)));
        // Enabled only when a button text is given; every 500 ms it scans the first open form and
        // clicks the matching button once, stopping itself first.
        var timer = new System.Windows.Forms.Timer { Interval = 500, Enabled = press != null };
        timer.Tick += (s, e) =>
        {
            foreach (Control c in Application.OpenForms[0].Controls)
                if (c.Text == press) { timer.Stop(); ((Button)c).PerformClick(); }
        };
        var output = new StringWriter();
        Console.SetOut(output);
        Assembly.Load("ChromePrivacyGuard").EntryPoint.Invoke(null, new object[] { new string[0] });
        return output.ToString();
    }

    void Install(string localState)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(LocalState));
        Directory.CreateDirectory(Path.GetDirectoryName(Started));
        File.Copy("../../../../stubs/chrome.exe", Path.Combine(chrome, "Application", "chrome.exe"));
        File.WriteAllText(LocalState, localState);
    }

    [Fact]
    public void CleansLocalStateAndStartsChrome()
    {
        // Expects the client_id and ongoing_logs lines, the array's items and closing bracket, and
        // the nested matching keys to be removed.
        Install("{\n\"client_id\": \"a\",\n\n\"ongoing_logs\": [\n\"l\"\n],\n\"m\": {\"y\": 2, \"client_id2\": \"b\", \"ongoing_logs2\": [{\"d\": 3}]},\n\"x\": 1\n}\n");
        string output = Run();
        Assert.Contains("Removed line \"client_id\": \"a\",", output);
        Assert.Contains("Removed line \"ongoing_logs\": [", output);
        Assert.Equal("{\n\n\"m\": {\"y\": 2},\n\"x\": 1\n}\n" + Environment.NewLine, File.ReadAllText(LocalState));
        // Polls up to 50 × 100 ms, five seconds, for the stub to write its marker file.
        for (int i = 0; i < 50 && !File.Exists(Started); i++) Thread.Sleep(100);
        Assert.True(File.Exists(Started));
    }

    [Theory]
    [InlineData("Yes", "{\"reporting_enabled\": false}\n")]
    [InlineData("No", "{\"reporting_enabled\": true}\n")]
    public void AsksBeforeTurningReportingOff(string press, string written)
    {
        Install("{\"reporting_enabled\": true}\n");
        Run(press);
        Assert.Equal(written + Environment.NewLine, File.ReadAllText(LocalState));
    }

    [Fact]
    public void ReportsChromeNotFound()
    {
        // No Install, so the temp folder has no Chrome.
        Assert.Equal("Google Chrome not found.." + Environment.NewLine, Run());
    }
}
