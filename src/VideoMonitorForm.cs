/*
 * Hosts four camera panels, lays out the first cameraCount of them in a grid sized to the form,
 * and initializes the camera SDK in the constructor. Showing the form starts video on each active
 * panel, and closing it calls Exit on all four.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EMVideoMonitor.HikVision;

namespace EMVideoMonitor
{
    public class VideoMonitorForm : Form
    {
        private List<EMVideoPlayCtrl> _emVideoPlayCtrls = new List<EMVideoPlayCtrl>();

        private int CameraCount = 0;

        private System.ComponentModel.IContainer components = null;

        public VideoMonitorForm(int cameraCount)
        {
            InitializeComponent();
            StartPosition = FormStartPosition.Manual;
            Location = General.pointFLocation;
            this.Width = General.Width;
            this.Height = General.Height;

            CameraCount = cameraCount;

            // Four panels are always created, whatever the count; unused ones keep their default
            // 100 by 100 size at the origin.
            _emVideoPlayCtrls.Add(CreateVideoPlayCtrl(0));
            _emVideoPlayCtrls.Add(CreateVideoPlayCtrl(1));
            _emVideoPlayCtrls.Add(CreateVideoPlayCtrl(2));
            _emVideoPlayCtrls.Add(CreateVideoPlayCtrl(3));

            for (int i = 0; i < cameraCount; i++)
            {
                _emVideoPlayCtrls[i].Size = GetPlayCtrlSize();
                // For four cameras, i 0..3 gives columns 0,1,0,1 from |i-2|%2 and rows 0,0,1,1
                // from i/2, which forms a 2×2 grid; a count above four indexes past the list.
                _emVideoPlayCtrls[i].Left = Math.Abs(i - 2) % 2 * _emVideoPlayCtrls[i].Width;
                _emVideoPlayCtrls[i].Top = (i / 2) * _emVideoPlayCtrls[i].Height;
            }

            Video_Init();
        }

        private EMVideoPlayCtrl CreateVideoPlayCtrl(int id)
        {
            EMVideoPlayCtrl emVideoPlayCtrl = new EMVideoPlayCtrl();
            emVideoPlayCtrl.BackColor = System.Drawing.SystemColors.Control;
            emVideoPlayCtrl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            emVideoPlayCtrl.Location = new System.Drawing.Point(0, 0);
            emVideoPlayCtrl.Name = "emVideoPlayCtrlPanel" + id;
            emVideoPlayCtrl.Size = new System.Drawing.Size(100, 100);
            emVideoPlayCtrl.ID = id;
            this.Controls.Add(emVideoPlayCtrl);
            return emVideoPlayCtrl;
        }

        private Size GetPlayCtrlSize()
        {
            // One camera fills the form, two split the width side by side, and any other count
            // gives quarter-size panels.
            if (CameraCount == 1)
            {
                return new System.Drawing.Size(this.Width, this.Height);
            }
            if (CameraCount == 2)
            {
                return new System.Drawing.Size(this.Width / 2, this.Height);
            }
            return new System.Drawing.Size(this.Width / 2, this.Height / 2);
        }

        public void Video_Init()
        {
            // The SDK must be initialized before the Shown handler starts any login; if that
            // fails, the process kills itself.
            if (PreviewDemo.CHCNetSDK.NET_DVR_Init() == false)
            {
                //程序自动杀死自己
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }

        }

        private void VideoMonitor_Shown(object sender, EventArgs e)
        {
            for (int i = 0; i < CameraCount; i++)
            {
                _emVideoPlayCtrls[i].StartShowVideo();
            }
        }

        private void VideoMonitor_FormClosing(object sender, FormClosingEventArgs e)
        {
            foreach (EMVideoPlayCtrl emVideoPlayCtrl in _emVideoPlayCtrls)
            {
                // Unused panels still hold -1 handles, so Exit does nothing for them.
                emVideoPlayCtrl.Exit();
            }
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
            this.SuspendLayout();
            // 
            // VideoMonitorV2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(340, 367);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "VideoMonitorV2";
            this.Text = "VideoMonitor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.VideoMonitor_FormClosing);
            this.Shown += new System.EventHandler(this.VideoMonitor_Shown);
            this.ResumeLayout(false);
        }
    }
}
