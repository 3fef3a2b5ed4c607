/*
 * Logs into a camera through the CHCNetSDK wrapper, makes the device's main-record resolution
 * match the configured one, and starts a live preview drawn into this control's own window.
 * StartShowVideo resets both handles and, unless a retry loop is already running, starts a
 * background task. That task reads this camera's settings from Program.CameraParaManagerInst by
 * _id and calls Connect once a second until login succeeds or five attempts are counted. After a
 * successful login it runs Play on the UI thread. TryConnect, locked on itself, lets a second
 * StartShowVideo refresh the running loop instead of starting another one. The IP settings menu
 * item calls Exit, blanks the control and restarts the sequence.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Properties = HikvisionMonitor.Properties;

namespace EMVideoMonitor.HikVision
{
    /// <summary>
    /// Retry state shared by the connect task and later StartShowVideo calls. IsTryOver is false
    /// from StartShowVideo until its retry loop ends, and TryTime counts login attempts up to 5.
    /// </summary>
    class TryConnect
    {
        public bool IsTryOver = true;
        public int TryTime;
    }

    public class EMVideoPlayCtrl : UserControl
    {
        /// <summary>
        /// Indexes the shared camera parameter list and is passed to the settings dialog; the label
        /// shows it one-based, so _id 0 displays "1".
        /// </summary>
        public int _id;
        /// <summary>
        /// Play shows the unsupported-resolution message only while this is true and then clears
        /// it, so the message can follow a dialog change but not an automatic reconnect.
        /// </summary>
        private bool isSwitchRes = false; //标志是否启用true、false依据的点击IP设置对话框的OK

        /// <summary>
        /// Both handles use -1 for "none"; Exit acts only on values of 0 or more, and
        /// StartShowVideo sets both back to -1 before each new attempt.
        /// </summary>
        private int m_lUserID = -1;
        private int m_lRealHandle = -1;

        private TryConnect tryConnect = new TryConnect();

        bool IsSetRes = false; //防止后面set分辨率允许多次进入Play方法
        Task task; //标记Connect状态

        /// <summary>
        /// Reloaded from the shared list on every login attempt, so values saved by the settings
        /// dialog are used on the next try; Play reads Resolution from it.
        /// </summary>
        CameraInfoParameterV2 _cameraInfoParameterV2;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem ipSetting;
        private System.Windows.Forms.Label labelID;
        private System.Windows.Forms.Label TipLabel;

        public EMVideoPlayCtrl()
        {
            InitializeComponent();

            // Keys must match the Resolution strings stored in the camera settings, since Play
            // looks them up directly; an unknown key throws inside Play's try block, so the
            // resolution step is skipped and the preview still starts.
            ResolutionDict.Add("1280*720P", 19);
            ResolutionDict.Add("1280*960P", 20);
            ResolutionDict.Add("1920*1080P", 27);
            ResolutionDict.Add("2048*1536P", 133);
            ResolutionDict.Add("2560*1440P", 70);

            ipSetting.Text = Properties.Resources.IP设置;
            TipLabel.Text = Properties.Resources.正在连接;
        }

        public int ID
        {
            set
            {
                _id = value;
                labelID.Text = (_id + 1).ToString();
                labelID.Left = 0;
                labelID.Top = 0;
            }
        }

        private void ipSetting_Click(object sender, EventArgs e)
        {
            CameraSettingV2 form = new CameraSettingV2(_id);
            if (form.ShowDialog() == DialogResult.OK)
            {
                isSwitchRes = true; //标志启用
                // With no login there is nothing to tear down, and StartShowVideo alone is enough.
                if (m_lUserID != -1)
                {
                    Exit();
                    labelID.Visible = true;
                    TipLabel.Visible = true;
                    Thread.Sleep(2000);
                    // Fills the control white over the last video frame before reconnecting.
                    PaintWithBrush();
                }
                // If a retry loop is still running, this only resets its attempt count.
                StartShowVideo();
            }
        }

        private void PaintWithBrush()
        {
            using (Brush brush = new SolidBrush(Color.White))
            {
                using (Graphics g = CreateGraphics())
                {
                    // Drawn through CreateGraphics, so the fill is not kept and any later repaint
                    // replaces it.
                    g.FillRectangle(brush, new Rectangle(0, 0, Width, Height));
                }
            }
        }

        /// <summary>
        /// 将登陆代码抽离出来，方便对页面板块进行操作
        /// </summary>
        private int Connect(string userName, string password, string ip, ushort port)
        {
            // Each string is encoded with the system default code page and copied into a zeroed
            // fixed-size buffer of 129 bytes for the address and 64 for user name and password. A
            // value whose bytes exceed its buffer makes CopyTo throw. The returned SDK user ID is
            // what callers test against -1.
            PreviewDemo.CHCNetSDK.NET_DVR_USER_LOGIN_INFO DeviceLogInfo = new PreviewDemo.CHCNetSDK.NET_DVR_USER_LOGIN_INFO();
            byte[] byTemp = System.Text.Encoding.Default.GetBytes(ip);
            DeviceLogInfo.sDeviceAddress = new byte[129];
            byTemp.CopyTo(DeviceLogInfo.sDeviceAddress, 0);
            //设备登录用户名
            byte[] byTempUserName = System.Text.Encoding.Default.GetBytes(userName);
            DeviceLogInfo.sUserName = new byte[64];
            byTempUserName.CopyTo(DeviceLogInfo.sUserName, 0);
            //设备登录密码
            byte[] byTempPassWord = System.Text.Encoding.Default.GetBytes(password);
            DeviceLogInfo.sPassword = new byte[64];
            byTempPassWord.CopyTo(DeviceLogInfo.sPassword, 0);
            //设备端口
            DeviceLogInfo.wPort = port;
            //设备信息, 输出参数---设备信息是在设备登录成功之后提供的关于此报警设备的信息，包括设备序列号、模拟通道个数、IP通道个数等等
            PreviewDemo.CHCNetSDK.NET_DVR_DEVICEINFO_V40 DeviceInfo = new PreviewDemo.CHCNetSDK.NET_DVR_DEVICEINFO_V40();

            //登录设备 Login the device
            return PreviewDemo.CHCNetSDK.NET_DVR_Login_V40(ref DeviceLogInfo, ref DeviceInfo);
        }

        /// <summary>
        /// Maps a resolution label to the byte written into the device's byResolution field.
        /// </summary>
        private Dictionary<string, int> ResolutionDict = new Dictionary<string, int>();

        /// <summary>
        /// Reads channel 1's compression settings, then writes them back with the configured
        /// resolution and a fixed bitrate only if the resolution differs. It then starts the main
        /// stream over TCP into this control and returns the real-play handle, which callers treat
        /// as failed when it is -1. The read uses m_lUserID and the write uses userID; the task
        /// passes m_lUserID, so both are the same login.
        /// </summary>
        private int Play(int userID)
        {
            PreviewDemo.CHCNetSDK.NET_DVR_PREVIEWINFO previewInfo;

            #region 帧率分辨率设置
            try
            {

                PreviewDemo.CHCNetSDK.NET_DVR_COMPRESSIONCFG_V30 comm = new PreviewDemo.CHCNetSDK.NET_DVR_COMPRESSIONCFG_V30();
                IntPtr lpComm = Marshal.AllocHGlobal(Marshal.SizeOf(comm));

                Marshal.StructureToPtr(comm, lpComm, false);
                UInt32 getReturnBytes = 0;

                // If the read fails, the buffer is freed and the resolution step is skipped, but
                // the preview below still starts.
                if (!PreviewDemo.CHCNetSDK.NET_DVR_GetDVRConfig(m_lUserID, PreviewDemo.CHCNetSDK.NET_DVR_GET_COMPRESSCFG_V30, 1, lpComm, (uint)Marshal.SizeOf(comm), ref getReturnBytes))
                {
                    Marshal.FreeHGlobal(lpComm);
                }
                else
                {
                    comm = (PreviewDemo.CHCNetSDK.NET_DVR_COMPRESSIONCFG_V30)Marshal.PtrToStructure(lpComm, typeof(PreviewDemo.CHCNetSDK.NET_DVR_COMPRESSIONCFG_V30));

                    // For example, a configured "1920*1080P" maps to 27; if the device already
                    // reports 27, nothing is written back.
                    if (comm.struNormHighRecordPara.byResolution == (byte)ResolutionDict[_cameraInfoParameterV2.Resolution])
                    {
                        IsSetRes = false; //状态存储过后不需要再设置
                    }
                    else
                    {
                        comm.struNormHighRecordPara.byResolution = (byte)ResolutionDict[_cameraInfoParameterV2.Resolution];
                        IsSetRes = true;  //需要设置
                    }

                    // The fixed-bitrate value reaches the device only when the resolution also
                    // changed, because the Set call sits inside the IsSetRes branch.
                    comm.struNormHighRecordPara.dwVideoBitrate = (uint)PreviewDemo.CHCNetSDK.VIDEOQULITY.FIXED;

                    IntPtr lpCommSet = Marshal.AllocHGlobal(Marshal.SizeOf(comm));
                    Marshal.StructureToPtr(comm, lpCommSet, false);

                    if (IsSetRes) //满足预览中途切换要求
                    {
                        if (!PreviewDemo.CHCNetSDK.NET_DVR_SetDVRConfig(userID, PreviewDemo.CHCNetSDK.NET_DVR_SET_COMPRESSCFG_V30, 1, lpCommSet, (uint)Marshal.SizeOf(comm))) //是否设置成功，由于只有 ipSetting_Click成功后会调用两次Play，其余情况只会调用一次，并且一次设置一次不设置，所以此处以IsSetRes区分一下 即可
                        {
                            // The message appears only when the last SDK error is 11 and the
                            // change came from the settings dialog.
                            if (PreviewDemo.CHCNetSDK.NET_DVR_GetLastError() == 11 && isSwitchRes)
                            {
                                MessageBox.Show(Properties.Resources.当前设备不支持该分辨率, Properties.Resources.提示);
                                isSwitchRes = false;
                            }
                        }
                    }
                    Marshal.FreeHGlobal(lpComm); //如果Play方法进来了，释放内存避免资源泄露
                    Marshal.FreeHGlobal(lpCommSet);
                }
            }
            catch { }
            #endregion

            previewInfo = new PreviewDemo.CHCNetSDK.NET_DVR_PREVIEWINFO();
            // The SDK renders into this window handle; reading Handle is one reason the task calls
            // Play through Invoke on the UI thread.
            previewInfo.hPlayWnd = this.Handle;
            previewInfo.lChannel = 1;
            previewInfo.dwStreamType = (UInt32)PreviewDemo.CHCNetSDK.STREAMTYPE.MAIN_STREAM;  // * 0- 主码流，1-子码流，2-码流3，... ;串流获取视频
            previewInfo.dwLinkMode = (UInt32)PreviewDemo.CHCNetSDK.CONNECT_STREAM_TYPE.TCP;    //UDP，MCAST，TCP --> 0- TCP方式，1- UDP方式，2- 多播方式，3- RTP方式，RTP/RTSP，RTP/HTTP
            previewInfo.bBlocked = false;
            previewInfo.dwDisplayBufNum = 1;
            previewInfo.byProtoType = 0;   //Private, RTP, -----   应用层取流协议：0－私有协议，1－RTSP协议
            previewInfo.byPreviewMode = 0;       //对应枚举类需要加上nChannle参数设置为默认通道

            int lRealPlayHandle = PreviewDemo.CHCNetSDK.NET_DVR_RealPlay_V40(userID, ref previewInfo, null, default(IntPtr));
            // The labels are hidden only when the preview starts, so the retry text stays visible
            // after a failure.
            if (lRealPlayHandle != -1)
            {
                labelID.Visible = false;
                TipLabel.Visible = false;
            }

            return lRealPlayHandle;
        }

        /// <summary>
        /// 退出程序杀死进程时，使用此方法，关闭连接，防止占用连接数过多
        /// </summary>
        public void Exit()
        {
            //关闭预览
            if (m_lRealHandle >= 0)
            {
                // The handles are not reset here; StartShowVideo does that before the next login.
                PreviewDemo.CHCNetSDK.NET_DVR_StopRealPlay(m_lRealHandle);
            }

            //注销登录
            if (m_lUserID >= 0)
            {
                PreviewDemo.CHCNetSDK.NET_DVR_Logout(m_lUserID);
            }
        }

        /// <summary>
        /// 此方法对登陆和播放进行了封装
        /// </summary>
        public void StartShowVideo()
        {
            //设备尚未登陆

            m_lUserID = -1;

            //设备尚未播放
            m_lRealHandle = -1;

            TipLabel.Left = 0;
            TipLabel.Top = 20;
            TipLabel.ForeColor = Color.Black;
            TipLabel.Text = Properties.Resources.正在连接摄像头;
            lock (tryConnect)
            {
                // A retry loop is already started. Zeroing its counter gives it five fresh
                // attempts instead of starting a second task.
                if (!tryConnect.IsTryOver)
                {
                    tryConnect.TryTime = 0;
                    return;
                }
                // The loop is claimed inside the lock, so a concurrent caller sees it as running
                // and does not start a second task.
                tryConnect.IsTryOver = false;
            }
            task = new Task(() =>
            {
                lock (tryConnect)
                {
                    tryConnect.TryTime = 0;
                }

                // The loop stops as soon as this task sets m_lUserID, or when five counted
                // attempts have failed.
                while (m_lUserID == -1 && tryConnect.TryTime < 5)
                {
                    _cameraInfoParameterV2 = Program.CameraParaManagerInst.CameraInfoParameterV2List[_id];
                    m_lUserID = Connect(_cameraInfoParameterV2.UserName, _cameraInfoParameterV2.Password, _cameraInfoParameterV2.IP, _cameraInfoParameterV2.Port);
                    lock (tryConnect)
                    {
                        tryConnect.TryTime++;
                    }
                    // BeginInvoke queues the label update without blocking the task. For example,
                    // after the third failure the label reads "tried 3" plus the times suffix; at
                    // 5 it switches to the red prompt to right-click and check the camera
                    // settings.
                    this.BeginInvoke(new Action(() =>
                        {
                            if (tryConnect.TryTime < 5)
                            {
                                TipLabel.Text = Properties.Resources.已尝试连接 + tryConnect.TryTime.ToString() + Properties.Resources.次;
                            }
                            else
                            {
                                TipLabel.Text = Properties.Resources.已尝试连接 + tryConnect.TryTime.ToString() + Properties.Resources.请右击检查摄像头参数配置;
                                TipLabel.ForeColor = Color.Red;
                            }
                        }));
                    // InvokeRequired is true on the task thread, so Play runs through Invoke,
                    // which blocks until the UI thread returns the real-play handle.
                    if (this.InvokeRequired && m_lUserID != -1) //避免令调用的控件创建基础句柄，但在去掉“预览中，只绘不显”后的分辨率设置失效情况下，不调用InvokRequired会一端时间后返回错误16
                    {
                        Func<int> fun = () =>
                        {
                            return Play(m_lUserID);
                        };
                        m_lRealHandle = (int)Invoke(fun);
                    }
                    // Spaces the attempts one second apart; after a successful login this sleep
                    // also runs once before the loop exits.
                    Thread.Sleep(1000);
                }

                lock (tryConnect)
                {
                    // Marks the loop finished so the next StartShowVideo starts a new task.
                    tryConnect.IsTryOver = true;
                }
            });
            // The task is created cold and started here; the field holds only the most recent one.
            task.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ipSetting = new System.Windows.Forms.ToolStripMenuItem();
            this.labelID = new System.Windows.Forms.Label();
            this.TipLabel = new System.Windows.Forms.Label();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ipSetting});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(111, 26);
            // 
            // ipSetting
            // 
            this.ipSetting.Name = "ipSetting";
            this.ipSetting.Size = new System.Drawing.Size(110, 22);
            this.ipSetting.Text = "IP设置";
            this.ipSetting.Click += new System.EventHandler(this.ipSetting_Click);
            // 
            // labelID
            // 
            this.labelID.AutoSize = true;
            this.labelID.Location = new System.Drawing.Point(29, 23);
            this.labelID.Name = "labelID";
            this.labelID.Size = new System.Drawing.Size(11, 12);
            this.labelID.TabIndex = 1;
            this.labelID.Text = "1";
            // 
            // TipLabel
            // 
            this.TipLabel.AutoSize = true;
            this.TipLabel.Location = new System.Drawing.Point(3, 35);
            this.TipLabel.Name = "TipLabel";
            this.TipLabel.Size = new System.Drawing.Size(53, 12);
            this.TipLabel.TabIndex = 2;
            this.TipLabel.Text = "正在连接";
            // 
            // EMVideoPlayCtrl
            // 
            this.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ContextMenuStrip = this.contextMenuStrip1;
            this.Controls.Add(this.TipLabel);
            this.Controls.Add(this.labelID);
            this.Name = "EMVideoPlayCtrl";
            this.Size = new System.Drawing.Size(70, 73);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
