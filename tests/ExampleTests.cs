/*
 * Runs the sample program under mono from the repository root, asking it to expand node
 * Family_-_1, then checks its printed page for the title, tree markup and expected tree entries.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Welririx.Resources.Tests
{
    public class ExampleTests
    {
        [Fact]
        public void ExampleOpensThePageAndFillsTheTree()
        {
            // Four levels up from the test binary directory; the relative exe and XML paths below
            // resolve against this.
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
            ProcessStartInfo start = new ProcessStartInfo("mono", "src/bin/CodeDefExample.exe example/sample.xml expand Family_-_1")
            {
                WorkingDirectory = root,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            using (Process example = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps a full pipe from stalling the child.
                string output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();

                Assert.Equal(0, example.ExitCode);
                Assert.Contains("<title>Process Manager</title>", output);
                // Allows any whitespace between the group box and the tree span.
                Assert.Matches("GroupBox1\">\\s*<span id=\"trCodeDefManagementTree\">", output);
                Assert.Contains("<div id=\"uccCodes\">", output);
                Assert.Contains("WelririxCodeTables Dorveren Code Tables (WelririxCodeTables) [Core (Family_-_1)]", output);
                Assert.Contains("CmdAddTreeNode trCodeDefManagementTree Family_-_1 Countries (Table_-_2)", output);
            }
        }
    }
}
