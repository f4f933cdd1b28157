namespace LayerView
{
    partial class DriverInstallDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.Label label1;
            System.Windows.Forms.Label label2;
            System.Windows.Forms.Label label3;
            System.Windows.Forms.Label label4;
            System.Windows.Forms.Label label5;
            System.Windows.Forms.Label label7;
            System.Windows.Forms.Label label8;
            System.Windows.Forms.Label label6;
            System.Windows.Forms.Label label10;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DriverInstallDialog));
            this.m_next = new System.Windows.Forms.Button();
            this.m_retry = new System.Windows.Forms.Button();
            this.m_intro = new System.Windows.Forms.Panel();
            this.m_inprogress = new System.Windows.Forms.Panel();
            this.label9 = new System.Windows.Forms.Label();
            this.m_progress = new System.Windows.Forms.ProgressBar();
            this.m_success = new System.Windows.Forms.Panel();
            this.m_failure = new System.Windows.Forms.Panel();
            this.m_help = new System.Windows.Forms.LinkLabel();
            this.myUserControl1 = new LayerView.MyUserControl();
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            label7 = new System.Windows.Forms.Label();
            label8 = new System.Windows.Forms.Label();
            label6 = new System.Windows.Forms.Label();
            label10 = new System.Windows.Forms.Label();
            this.m_intro.SuspendLayout();
            this.m_inprogress.SuspendLayout();
            this.m_success.SuspendLayout();
            this.m_failure.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label1.Location = new System.Drawing.Point(12, 15);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(187, 17);
            label1.TabIndex = 0;
            label1.Text = "LayerView Driver Installation";
            // 
            // label2
            // 
            label2.Location = new System.Drawing.Point(12, 48);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(406, 37);
            label2.TabIndex = 1;
            label2.Text = "The LayerView Driver will now be installed. This component is required to perform" +
                " low-level network data capture.";
            // 
            // label3
            // 
            label3.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label3.Location = new System.Drawing.Point(12, 94);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(389, 23);
            label3.TabIndex = 1;
            label3.Text = "Please accept any security warnings which appear.";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label4.Location = new System.Drawing.Point(12, 15);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(255, 17);
            label4.TabIndex = 0;
            label4.Text = "LayerView Driver Installation Succeeded";
            // 
            // label5
            // 
            label5.Location = new System.Drawing.Point(12, 48);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(406, 37);
            label5.TabIndex = 1;
            label5.Text = "The LayerView Driver was successfully installed.";
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label7.Location = new System.Drawing.Point(12, 15);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(228, 17);
            label7.TabIndex = 0;
            label7.Text = "LayerView Driver Installation Failed";
            // 
            // label8
            // 
            label8.Location = new System.Drawing.Point(12, 48);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(406, 83);
            label8.TabIndex = 1;
            label8.Text = resources.GetString("label8.Text");
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label6.Location = new System.Drawing.Point(12, 15);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(187, 17);
            label6.TabIndex = 1;
            label6.Text = "LayerView Driver Installation";
            // 
            // label10
            // 
            label10.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label10.Location = new System.Drawing.Point(12, 155);
            label10.Name = "label10";
            label10.Size = new System.Drawing.Size(389, 23);
            label10.TabIndex = 4;
            label10.Text = "Please accept any security warnings which appear.";
            // 
            // m_next
            // 
            this.m_next.Location = new System.Drawing.Point(293, 228);
            this.m_next.Name = "m_next";
            this.m_next.Size = new System.Drawing.Size(125, 28);
            this.m_next.TabIndex = 4;
            this.m_next.Text = "Next >>";
            this.m_next.UseVisualStyleBackColor = true;
            this.m_next.Click += new System.EventHandler(this.OnClickNext);
            // 
            // m_retry
            // 
            this.m_retry.Location = new System.Drawing.Point(162, 228);
            this.m_retry.Name = "m_retry";
            this.m_retry.Size = new System.Drawing.Size(125, 28);
            this.m_retry.TabIndex = 4;
            this.m_retry.Text = "Retry";
            this.m_retry.UseVisualStyleBackColor = true;
            this.m_retry.Click += new System.EventHandler(this.OnClickRetry);
            // 
            // m_intro
            // 
            this.m_intro.Controls.Add(label1);
            this.m_intro.Controls.Add(label2);
            this.m_intro.Controls.Add(label3);
            this.m_intro.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_intro.Location = new System.Drawing.Point(0, 0);
            this.m_intro.Name = "m_intro";
            this.m_intro.Size = new System.Drawing.Size(430, 268);
            this.m_intro.TabIndex = 5;
            this.m_intro.Visible = false;
            // 
            // m_inprogress
            // 
            this.m_inprogress.Controls.Add(label10);
            this.m_inprogress.Controls.Add(this.label9);
            this.m_inprogress.Controls.Add(this.m_progress);
            this.m_inprogress.Controls.Add(label6);
            this.m_inprogress.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_inprogress.Location = new System.Drawing.Point(0, 0);
            this.m_inprogress.Name = "m_inprogress";
            this.m_inprogress.Size = new System.Drawing.Size(430, 268);
            this.m_inprogress.TabIndex = 5;
            this.m_inprogress.Visible = false;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(12, 79);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(234, 15);
            this.label9.TabIndex = 3;
            this.label9.Text = "The LayerView Driver is installing, please wait...";
            // 
            // m_progress
            // 
            this.m_progress.Location = new System.Drawing.Point(12, 97);
            this.m_progress.Name = "m_progress";
            this.m_progress.Size = new System.Drawing.Size(406, 23);
            this.m_progress.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.m_progress.TabIndex = 2;
            this.m_progress.UseWaitCursor = true;
            // 
            // m_success
            // 
            this.m_success.Controls.Add(label4);
            this.m_success.Controls.Add(label5);
            this.m_success.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_success.Location = new System.Drawing.Point(0, 0);
            this.m_success.Name = "m_success";
            this.m_success.Size = new System.Drawing.Size(430, 268);
            this.m_success.TabIndex = 6;
            // 
            // m_failure
            // 
            this.m_failure.Controls.Add(this.m_help);
            this.m_failure.Controls.Add(label7);
            this.m_failure.Controls.Add(label8);
            this.m_failure.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_failure.Location = new System.Drawing.Point(0, 0);
            this.m_failure.Name = "m_failure";
            this.m_failure.Size = new System.Drawing.Size(430, 268);
            this.m_failure.TabIndex = 7;
            this.m_failure.Visible = false;
            // 
            // m_help
            // 
            this.m_help.AutoSize = true;
            this.m_help.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_help.Location = new System.Drawing.Point(12, 155);
            this.m_help.Name = "m_help";
            this.m_help.Size = new System.Drawing.Size(187, 13);
            this.m_help.TabIndex = 2;
            this.m_help.TabStop = true;
            this.m_help.Text = "Click here for help on this problem";
            this.m_help.Click += new System.EventHandler(this.OnClickHelp);
            // 
            // myUserControl1
            // 
            this.myUserControl1.BackColor = System.Drawing.Color.White;
            this.myUserControl1.BorderColour = System.Drawing.Color.DeepSkyBlue;
            this.myUserControl1.BorderEdges = LayerView.MyUserControl.Borders.BorderTop;
            this.myUserControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.myUserControl1.Location = new System.Drawing.Point(0, 216);
            this.myUserControl1.Name = "myUserControl1";
            this.myUserControl1.Size = new System.Drawing.Size(430, 52);
            this.myUserControl1.TabIndex = 3;
            // 
            // DriverInstallDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(430, 268);
            this.Controls.Add(this.m_retry);
            this.Controls.Add(this.m_next);
            this.Controls.Add(this.myUserControl1);
            this.Controls.Add(this.m_inprogress);
            this.Controls.Add(this.m_failure);
            this.Controls.Add(this.m_success);
            this.Controls.Add(this.m_intro);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DriverInstallDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "LayerView Driver Installation";
            this.m_intro.ResumeLayout(false);
            this.m_intro.PerformLayout();
            this.m_inprogress.ResumeLayout(false);
            this.m_inprogress.PerformLayout();
            this.m_success.ResumeLayout(false);
            this.m_success.PerformLayout();
            this.m_failure.ResumeLayout(false);
            this.m_failure.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private MyUserControl myUserControl1;
        private System.Windows.Forms.Button m_next;
        private System.Windows.Forms.Button m_retry;
        private System.Windows.Forms.Panel m_intro;
        private System.Windows.Forms.Panel m_inprogress;
        private System.Windows.Forms.Panel m_success;
        private System.Windows.Forms.Panel m_failure;
        private System.Windows.Forms.LinkLabel m_help;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ProgressBar m_progress;
    }
}
