using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace t1.Tests
{
    [CollectionDefinition("Program", DisableParallelization = true)]
    public class ProgramCollection
    {
    }

    /// <summary>
    /// Starts the main window once, as Module1.Main does, in a folder of its own, and waits until
    /// the search for USB devices has ended.
    /// </summary>
    public static class TestProgram
    {
        private static Form1 form;

        public static Form1 Start()
        {
            if (form == null)
            {
                string dir = Path.Combine(Path.GetTempPath(), "t1-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                Environment.CurrentDirectory = dir;
                form = new Form1();
                form.Show();
                WaitFor(() => form.rtbDebug.Text.Contains("End finding USB devices"));
            }
            return form;
        }

        /// <summary>
        /// Pumps the window's messages until condition holds, for at most 20 seconds.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }
    }
}
