/*
 * A dialog that edits one entry of the shared Program.CameraParaManagerInst, chosen by list index.
 * The constructor copies that entry into the controls. OK copies the controls back into the same
 * object, then writes the whole manager to the XML file. Cancel closes the dialog through its
 * button's DialogResult without touching the entry. Program.CameraParaManagerInst must already be
 * loaded, and the id must be within the list, or the indexer throws ArgumentOutOfRangeException.
 */
using System;
using System.Windows.Forms;

namespace EMVideoMonitor
{
    /// <summary>
    /// 单个摄像头的IP设置对话框，确定后保存到参数配置文件
    /// </summary>
    public class CameraSettingV2 : Form
    {
        private int _id;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelIP;
        private System.Windows.Forms.Label labelPort;
        private System.Windows.Forms.Label labelUserName;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.Label labelResolution;
        private System.Windows.Forms.TextBox textBoxIP;
        private System.Windows.Forms.NumericUpDown numericUpDownPort;
        private System.Windows.Forms.TextBox textBoxUserName;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.ComboBox comboBoxResolution;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

        public CameraSettingV2(int id)
        {
            InitializeComponent();
            _id = id;

            // The dialog reads from the shared object, so it shows unsaved in-memory edits as well
            // as saved ones.
            CameraInfoParameterV2 cameraInfoParameterV2 = Program.CameraParaManagerInst.CameraInfoParameterV2List[_id];
            textBoxIP.Text = cameraInfoParameterV2.IP;
            numericUpDownPort.Value = cameraInfoParameterV2.Port;
            textBoxUserName.Text = cameraInfoParameterV2.UserName;
            textBoxPassword.Text = cameraInfoParameterV2.Password;
            // A resolution string that is not one of the five items leaves nothing selected; if
            // the user then presses OK without choosing, null is stored.
            comboBoxResolution.SelectedItem = cameraInfoParameterV2.Resolution;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            CameraInfoParameterV2 cameraInfoParameterV2 = Program.CameraParaManagerInst.CameraInfoParameterV2List[_id];
            cameraInfoParameterV2.IP = textBoxIP.Text;
            // The port box is capped at 65535, so this cast cannot overflow.
            cameraInfoParameterV2.Port = (ushort)numericUpDownPort.Value;
            cameraInfoParameterV2.UserName = textBoxUserName.Text;
            cameraInfoParameterV2.Password = textBoxPassword.Text;
            cameraInfoParameterV2.Resolution = (string)comboBoxResolution.SelectedItem;

            // The entry was changed in place, so other holders of the shared list see the edit
            // even if this write throws.
            XMLReadAndWrite<CameraParaManager>.WriteXMLFile(CameraParaManager.FilePath, Program.CameraParaManagerInst);
            // On a form shown with ShowDialog, setting this closes it; on a form shown with Show,
            // it only records the result.
            this.DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Cancel closes through its DialogResult and through CancelButton (Esc). Enter triggers
        /// buttonOK_Click through AcceptButton. The drop-down-only list limits saved resolutions to
        /// its five strings.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelIP = new System.Windows.Forms.Label();
            this.labelPort = new System.Windows.Forms.Label();
            this.labelUserName = new System.Windows.Forms.Label();
            this.labelPassword = new System.Windows.Forms.Label();
            this.labelResolution = new System.Windows.Forms.Label();
            this.textBoxIP = new System.Windows.Forms.TextBox();
            this.numericUpDownPort = new System.Windows.Forms.NumericUpDown();
            this.textBoxUserName = new System.Windows.Forms.TextBox();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.comboBoxResolution = new System.Windows.Forms.ComboBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPort)).BeginInit();
            this.SuspendLayout();
            // 
            // labelIP
            // 
            this.labelIP.AutoSize = true;
            this.labelIP.Location = new System.Drawing.Point(20, 23);
            this.labelIP.Name = "labelIP";
            this.labelIP.Text = "IP地址";
            // 
            // labelPort
            // 
            this.labelPort.AutoSize = true;
            this.labelPort.Location = new System.Drawing.Point(20, 58);
            this.labelPort.Name = "labelPort";
            this.labelPort.Text = "端口";
            // 
            // labelUserName
            // 
            this.labelUserName.AutoSize = true;
            this.labelUserName.Location = new System.Drawing.Point(20, 93);
            this.labelUserName.Name = "labelUserName";
            this.labelUserName.Text = "用户名";
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(20, 128);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Text = "密码";
            // 
            // labelResolution
            // 
            this.labelResolution.AutoSize = true;
            this.labelResolution.Location = new System.Drawing.Point(20, 163);
            this.labelResolution.Name = "labelResolution";
            this.labelResolution.Text = "分辨率";
            // 
            // textBoxIP
            // 
            this.textBoxIP.Location = new System.Drawing.Point(90, 20);
            this.textBoxIP.Name = "textBoxIP";
            this.textBoxIP.Size = new System.Drawing.Size(170, 21);
            this.textBoxIP.TabIndex = 0;
            // 
            // numericUpDownPort
            // 
            this.numericUpDownPort.Location = new System.Drawing.Point(90, 55);
            this.numericUpDownPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericUpDownPort.Name = "numericUpDownPort";
            this.numericUpDownPort.Size = new System.Drawing.Size(170, 21);
            this.numericUpDownPort.TabIndex = 1;
            // 
            // textBoxUserName
            // 
            this.textBoxUserName.Location = new System.Drawing.Point(90, 90);
            this.textBoxUserName.Name = "textBoxUserName";
            this.textBoxUserName.Size = new System.Drawing.Size(170, 21);
            this.textBoxUserName.TabIndex = 2;
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(90, 125);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(170, 21);
            this.textBoxPassword.TabIndex = 3;
            // 
            // comboBoxResolution
            // 
            this.comboBoxResolution.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxResolution.Items.AddRange(new object[] {
            "1280*720P",
            "1280*960P",
            "1920*1080P",
            "2048*1536P",
            "2560*1440P"});
            this.comboBoxResolution.Location = new System.Drawing.Point(90, 160);
            this.comboBoxResolution.Name = "comboBoxResolution";
            this.comboBoxResolution.Size = new System.Drawing.Size(170, 20);
            this.comboBoxResolution.TabIndex = 4;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(90, 200);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 25);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "确定";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(185, 200);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 25);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "取消";
            // 
            // CameraSettingV2
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(284, 241);
            this.Controls.Add(this.labelIP);
            this.Controls.Add(this.labelPort);
            this.Controls.Add(this.labelUserName);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.labelResolution);
            this.Controls.Add(this.textBoxIP);
            this.Controls.Add(this.numericUpDownPort);
            this.Controls.Add(this.textBoxUserName);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.comboBoxResolution);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CameraSettingV2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "IP设置";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPort)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
