using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace t1.Tests
{
    [CollectionDefinition("Program", DisableParallelization = true)]
    public class ProgramCollection : ICollectionFixture<ProgramWindow>
    {
    }

    /// <summary>
    /// Closes the main window after the collection's tests, as quitting the program does. Mono
    /// finalizes the controls still open when the process ends, after the display is gone, and a
    /// progress bar that was painted then crashes the runner.
    /// </summary>
    public class ProgramWindow : IDisposable
    {
        public void Dispose()
        {
            TestProgram.Close();
        }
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
                WaitFor(() => form.Get<RichTextBox>("rtbDebug").Text.Contains("End finding USB devices"));
            }
            return form;
        }

        public static void Close()
        {
            if (form != null)
            {
                form.Close();
                form = null;
            }
        }

        /// <summary>
        /// Runs action on this thread while a timer answers every message box it shows with its
        /// default button; gives the texts of those message boxes.
        /// </summary>
        public static List<string> AnswerMessageBoxes(Action action)
        {
            List<string> texts = new List<string>();
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (open.GetType().Name == "MessageBoxForm")
                    {
                        texts.Add(MessageBoxText(open));
                        open.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
            }
            return texts;
        }

        private static string MessageBoxText(Form box)
        {
            System.Reflection.FieldInfo field = box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            return field == null ? "" : (string)field.GetValue(box);
        }

        /// <summary>
        /// A device in Wi-Fi mode on the device stand-in, connected as the program connects it
        /// (OpenWiFiConnection, whose ConnectCallback reads its information), once the link is
        /// idle: the last reply's handler ends the job before it clears LastSentCommand, and a
        /// command sent in between would be refused.
        /// </summary>
        public static StanPatDevice.StanPatDeviceClass Connect(DeviceStandIn.Device device, string appDataPath)
        {
            StanPatDevice.StanPatDeviceClass spd = new StanPatDevice.StanPatDeviceClass();
            spd.ControlMode = 0;
            spd.IPAddress = "127.0.0.1";
            spd.IPPortNumber = device.Port;
            spd.UserAppDataPath = appDataPath + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(spd.UserAppDataPath);
            Assert.True(spd.OpenWiFiConnection());
            WaitFor(() => spd.connectCallbackExecuted && spd.LastSentCommand == null);
            return spd;
        }

        /// <summary>
        /// The control, or the tool strip item, of that name in the window.
        /// </summary>
        public static T Get<T>(this Control window, string name)
        {
            return (T)((object)window.Controls.Find(name, true).FirstOrDefault()
                ?? Strips(window).SelectMany(s => s.Items.Find(name, true)).First());
        }

        private static IEnumerable<ToolStrip> Strips(Control control)
        {
            return control.Controls.OfType<ToolStrip>().Concat(control.Controls.Cast<Control>().SelectMany(Strips));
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
