#pragma warning disable CS1591

using System.Drawing;
using System.Windows.Forms;

namespace IPCap_Sound
{
    partial class Form1
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            label2 = new Label();
            statusStrip1 = new StatusStrip();
            modeStatus = new ToolStripStatusLabel();
            TimeLabel = new ToolStripStatusLabel();
            StatusLabel = new ToolStripStatusLabel();
            toolStripStatusLabel1 = new ToolStripStatusLabel();
            toolStripStatusLabel2 = new ToolStripStatusLabel();
            backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            timer1 = new System.Windows.Forms.Timer(components);
            axWindowsMediaPlayer1 = new AxWMPLib.AxWindowsMediaPlayer();
            menuStrip1 = new MenuStrip();
            ツールTToolStripMenuItem = new ToolStripMenuItem();
            UseWMP = new ToolStripMenuItem();
            UseVLC = new ToolStripMenuItem();
            statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)axWindowsMediaPlayer1).BeginInit();
            menuStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // statusStrip1
            // 
            resources.ApplyResources(statusStrip1, "statusStrip1");
            statusStrip1.Items.AddRange(new ToolStripItem[] { modeStatus, TimeLabel, StatusLabel, toolStripStatusLabel1, toolStripStatusLabel2 });
            statusStrip1.Name = "statusStrip1";
            // 
            // modeStatus
            // 
            modeStatus.BackColor = Color.Black;
            modeStatus.ForeColor = Color.White;
            modeStatus.Name = "modeStatus";
            resources.ApplyResources(modeStatus, "modeStatus");
            // 
            // TimeLabel
            // 
            TimeLabel.BackColor = Color.FromArgb(192, 255, 255);
            TimeLabel.Name = "TimeLabel";
            resources.ApplyResources(TimeLabel, "TimeLabel");
            // 
            // StatusLabel
            // 
            StatusLabel.Name = "StatusLabel";
            resources.ApplyResources(StatusLabel, "StatusLabel");
            // 
            // toolStripStatusLabel1
            // 
            toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            resources.ApplyResources(toolStripStatusLabel1, "toolStripStatusLabel1");
            // 
            // toolStripStatusLabel2
            // 
            toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            resources.ApplyResources(toolStripStatusLabel2, "toolStripStatusLabel2");
            // 
            // backgroundWorker1
            // 
            backgroundWorker1.DoWork += backgroundWorker1_DoWork;
            // 
            // timer1
            // 
            timer1.Enabled = true;
            timer1.Tick += timer1_Tick;
            // 
            // axWindowsMediaPlayer1
            // 
            resources.ApplyResources(axWindowsMediaPlayer1, "axWindowsMediaPlayer1");
            axWindowsMediaPlayer1.Name = "axWindowsMediaPlayer1";
            axWindowsMediaPlayer1.OcxState = (AxHost.State)resources.GetObject("axWindowsMediaPlayer1.OcxState");
            // 
            // menuStrip1
            // 
            resources.ApplyResources(menuStrip1, "menuStrip1");
            menuStrip1.Items.AddRange(new ToolStripItem[] { ツールTToolStripMenuItem });
            menuStrip1.Name = "menuStrip1";
            // 
            // ツールTToolStripMenuItem
            // 
            ツールTToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { UseWMP, UseVLC });
            ツールTToolStripMenuItem.Name = "ツールTToolStripMenuItem";
            resources.ApplyResources(ツールTToolStripMenuItem, "ツールTToolStripMenuItem");
            // 
            // UseWMP
            // 
            UseWMP.Checked = true;
            UseWMP.CheckState = CheckState.Checked;
            UseWMP.Name = "UseWMP";
            resources.ApplyResources(UseWMP, "UseWMP");
            UseWMP.Click += UseWMP_Click;
            // 
            // UseVLC
            // 
            UseVLC.Name = "UseVLC";
            resources.ApplyResources(UseVLC, "UseVLC");
            UseVLC.Click += UseVLC_Click;
            // 
            // Form1
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(axWindowsMediaPlayer1);
            Controls.Add(statusStrip1);
            Controls.Add(label2);
            Controls.Add(menuStrip1);
            DoubleBuffered = true;
            MainMenuStrip = menuStrip1;
            Name = "Form1";
            Load += Form1_Load;
            Shown += Form1_Shown;
            FormClosing += Form1_FormClosing;
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)axWindowsMediaPlayer1).EndInit();
            menuStrip1.ResumeLayout(false);
            menuStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel StatusLabel;
        private System.Windows.Forms.ToolStripStatusLabel modeStatus;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.ToolStripStatusLabel TimeLabel;
        private System.Windows.Forms.Timer timer1;
        private AxWMPLib.AxWindowsMediaPlayer axWindowsMediaPlayer1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripStatusLabel toolStripStatusLabel2;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem ツールTToolStripMenuItem;
        private ToolStripMenuItem UseWMP;
        private ToolStripMenuItem UseVLC;
    }
}
