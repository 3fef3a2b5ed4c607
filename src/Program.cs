/*
 * Entry point: loads the saved camera list into a shared static, then runs one monitor window,
 * sized by the number of cameras, until it closes.
 */
using System;
using System.Windows.Forms;

namespace EMVideoMonitor
{
    public static class Program
    {
        public static CameraParaManager CameraParaManagerInst;

        /// <summary>
        /// 读取摄像头参数配置，按摄像头个数打开监控窗口
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // This must run before any form is created, because the forms read
            // CameraParaManagerInst.
            CameraParaManagerInst = XMLReadAndWrite<CameraParaManager>.ReadXMLFile(CameraParaManager.FilePath);
            Application.Run(new VideoMonitorForm(CameraParaManagerInst.CameraInfoParameterV2List.Count));
        }
    }
}
