/*
 * xUnit tests that drive the real WinForms forms against the SDK stub. SDK calls are checked by
 * capturing the one line the stub prints per call. xUnit builds a new instance per test, so the
 * constructor reloads the shipped parameter file each time, and list edits made by one test do not
 * reach the next. Parallel runs are turned off because Console.Out and
 * Program.CameraParaManagerInst are process-wide statics that every test replaces.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using EMVideoMonitor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HikvisionMonitor.Tests
{
    // Cameras are those of the shipped stubs/cameras.txt and Config/CameraParameters.xml. Each
    // test logs in to a camera no other test uses, since the stand-in keeps what is written to them.
    public class MonitorTests
    {
        private readonly StringWriter sdkCalls = new StringWriter();

        public MonitorTests()
        {
            // The synchronized wrapper keeps lines written from different threads whole.
            Console.SetOut(TextWriter.Synchronized(sdkCalls));
            Program.CameraParaManagerInst = XMLReadAndWrite<CameraParaManager>.ReadXMLFile(CameraParaManager.FilePath);
        }

        /// <summary>
        /// The string indexer gives null when no control has that name, so a missing panel shows up
        /// as a NullReferenceException in the caller.
        /// </summary>
        private static Control Panel(Form form, int id)
        {
            return form.Controls["emVideoPlayCtrlPanel" + id];
        }

        /// <summary>
        /// This pumps the message loop so that form events and cross-thread updates are processed
        /// while it polls. It gives up silently after 15 seconds and leaves the following asserts
        /// to fail.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(15))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void PanelsSplitThePrimaryScreenByCameraCount()
        {
            // Integer halves of the screen: on 1920×1080, two cameras put panel 1 at
            // (960,0,960,1080); three cameras put panel 1 at (960,0,960,540) and panel 2 at
            // (0,540,960,540).
            int w = Screen.PrimaryScreen.Bounds.Width, h = Screen.PrimaryScreen.Bounds.Height;
            using (VideoMonitorForm one = new VideoMonitorForm(1))
            {
                Assert.Equal(Screen.PrimaryScreen.Bounds, one.Bounds);
                Assert.Equal(new Rectangle(0, 0, w, h), Panel(one, 0).Bounds);
                // The label shows the id plus one.
                Assert.Equal("1", Panel(one, 0).Controls["labelID"].Text);
            }
            using (VideoMonitorForm two = new VideoMonitorForm(2))
            {
                Assert.Equal(new Rectangle(w / 2, 0, w / 2, h), Panel(two, 1).Bounds);
                Assert.Equal("2", Panel(two, 1).Controls["labelID"].Text);
            }
            using (VideoMonitorForm three = new VideoMonitorForm(3))
            {
                Assert.Equal(new Rectangle(w / 2, 0, w / 2, h / 2), Panel(three, 1).Bounds);
                Assert.Equal(new Rectangle(0, h / 2, w / 2, h / 2), Panel(three, 2).Bounds);
            }
        }

        [Fact]
        public void ShownPanelsPreviewAtTheConfiguredResolution_OrGiveUpAfterFiveAttempts()
        {
            // A wrong password makes every login to camera 1 fail in the stub, so only panel 0 can
            // connect.
            Program.CameraParaManagerInst.CameraInfoParameterV2List[1].Password = "wrong";
            using (VideoMonitorForm form = new VideoMonitorForm(2))
            {
                form.Show();
                Control good = Panel(form, 0).Controls["TipLabel"], bad = Panel(form, 1).Controls["TipLabel"];
                // Red text on the failing panel marks that the retries are over.
                WaitFor(() => bad.ForeColor == Color.Red);

                Assert.False(good.Visible);
                Assert.False(Panel(form, 0).Controls["labelID"].Visible);
                // This is the exact line the stub prints when the resolution write to camera 0
                // succeeds.
                Assert.Contains("NET_DVR_SetDVRConfig 127.0.0.1:8000 resolution 27 -> True", sdkCalls.ToString());
                Assert.True(bad.Visible);
                Assert.Equal("已尝试连接5次，请右击检查摄像头参数配置", bad.Text);
            }
        }

        [Fact]
        public void SettingsOkStoresAndSavesTheCamera_CancelChangesNothing()
        {
            // The shipped file is restored in finally, because the dialog overwrites it and later
            // tests read it.
            string shipped = File.ReadAllText(CameraParaManager.FilePath);
            try
            {
                SaveCameraFromDialog();
            }
            finally
            {
                File.WriteAllText(CameraParaManager.FilePath, shipped);
            }
        }

        private static void SaveCameraFromDialog()
        {
            // Id 3 is the fourth entry, which no other test's camera uses.
            using (CameraSettingV2 dialog = new CameraSettingV2(3))
            {
                // Show rather than ShowDialog keeps the test thread free; the form then stays open
                // after OK, and only its DialogResult is checked.
                dialog.Show();
                Assert.Equal("127.0.0.1", dialog.Controls["textBoxIP"].Text);
                dialog.Controls["textBoxIP"].Text = "127.0.0.2";
                ((NumericUpDown)dialog.Controls["numericUpDownPort"]).Value = 9000;
                dialog.Controls["textBoxUserName"].Text = "operator";
                dialog.Controls["textBoxPassword"].Text = "secret";
                ((ComboBox)dialog.Controls["comboBoxResolution"]).SelectedItem = "2560*1440P";
                ((Button)dialog.Controls["buttonOK"]).PerformClick();
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
            // Reading the file back proves the write; the next assert proves that the shared
            // in-memory entry also changed.
            CameraInfoParameterV2 saved = XMLReadAndWrite<CameraParaManager>.ReadXMLFile(CameraParaManager.FilePath).CameraInfoParameterV2List[3];
            Assert.Equal(("127.0.0.2", (ushort)9000, "operator", "secret", "2560*1440P"), (saved.IP, saved.Port, saved.UserName, saved.Password, saved.Resolution));
            Assert.Equal(9000, Program.CameraParaManagerInst.CameraInfoParameterV2List[3].Port);

            using (CameraSettingV2 dialog = new CameraSettingV2(3))
            {
                dialog.Show();
                dialog.Controls["textBoxIP"].Text = "127.0.0.3";
                ((Button)dialog.Controls["buttonCancel"]).PerformClick();
                Assert.Equal(DialogResult.Cancel, dialog.DialogResult);
            }
            Assert.Equal("127.0.0.2", Program.CameraParaManagerInst.CameraInfoParameterV2List[3].IP);
        }

        [Fact]
        public void ClosingTheWindowStopsThePreviewAndLogsOut()
        {
            // Dropping the first two entries makes the camera that the asserts name entry 0.
            Program.CameraParaManagerInst.CameraInfoParameterV2List.RemoveRange(0, 2);
            using (VideoMonitorForm form = new VideoMonitorForm(1))
            {
                form.Show();
                // A hidden tip label means the preview has started, so there is something to stop.
                WaitFor(() => !Panel(form, 0).Controls["TipLabel"].Visible);
                form.Close();
            }
            Assert.Contains("NET_DVR_StopRealPlay 127.0.0.1:8002 -> True", sdkCalls.ToString());
            Assert.Contains("NET_DVR_Logout 127.0.0.1:8002 -> True", sdkCalls.ToString());
        }

        [Fact]
        public void ParametersFileIsWrittenIntoANewFolder_ReplacedAndReadBack()
        {
            // The folder is new and unique, so the write must create it.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Config", "CameraParameters.xml");
            XMLReadAndWrite<CameraParaManager>.WriteXMLFile(path, Program.CameraParaManagerInst);
            Assert.Equal("1920*1080P", XMLReadAndWrite<CameraParaManager>.ReadXMLFile(path).CameraInfoParameterV2List[0].Resolution);

            // A shorter write must replace the longer file, not leave its tail behind.
            Program.CameraParaManagerInst.CameraInfoParameterV2List.RemoveRange(1, 3);
            XMLReadAndWrite<CameraParaManager>.WriteXMLFile(path, Program.CameraParaManagerInst);
            // Four entries minus three removed leaves exactly one.
            Assert.Single(XMLReadAndWrite<CameraParaManager>.ReadXMLFile(path).CameraInfoParameterV2List);
        }
    }
}
