namespace PantheonLauncher
{
    partial class OptionsDlg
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
            label1 = new global::System.Windows.Forms.Label();
            okBtn = new global::System.Windows.Forms.Button();
            groupBox1 = new global::System.Windows.Forms.GroupBox();
            Connections = new global::System.Windows.Forms.TextBox();
            Segments = new global::System.Windows.Forms.TextBox();
            label2 = new global::System.Windows.Forms.Label();
            label3 = new global::System.Windows.Forms.Label();
            groupBox1.SuspendLayout();
            SuspendLayout();
            label1.Font = new global::System.Drawing.Font("Microsoft Sans Serif", 8.25f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
            label1.Location = new global::System.Drawing.Point(6, 13);
            label1.Name = "label1";
            label1.Size = new global::System.Drawing.Size(343, 21);
            label1.TabIndex = 0;
            label1.Text = "Adjust Your Download Settings";
            okBtn.Location = new global::System.Drawing.Point(462, 208);
            okBtn.Name = "okBtn";
            okBtn.Size = new global::System.Drawing.Size(126, 44);
            okBtn.TabIndex = 11;
            okBtn.Text = "OK";
            okBtn.UseVisualStyleBackColor = true;
            okBtn.Click += new global::System.EventHandler(okBtn_Click);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(Segments);
            groupBox1.Controls.Add(Connections);
            groupBox1.Controls.Add(label1);
            groupBox1.Location = new global::System.Drawing.Point(8, 12);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new global::System.Drawing.Size(580, 181);
            groupBox1.TabIndex = 12;
            groupBox1.TabStop = false;
            Connections.Location = new global::System.Drawing.Point(9, 50);
            Connections.Name = "Connections";
            Connections.Size = new global::System.Drawing.Size(73, 20);
            Connections.TabIndex = 1;
            Connections.Text = "32";
            Connections.TextChanged += new global::System.EventHandler(Connections_TextChanged);
            Segments.Location = new global::System.Drawing.Point(9, 86);
            Segments.Name = "Segments";
            Segments.Size = new global::System.Drawing.Size(73, 20);
            Segments.TabIndex = 2;
            Segments.Text = global::PantheonLauncher.Properties.Settings.Default.MaxThreads.ToString();
            Segments.TextChanged += new global::System.EventHandler(Segments_TextChanged);
            label2.AutoSize = true;
            label2.Location = new global::System.Drawing.Point(89, 53);
            label2.Name = "label2";
            label2.Size = new global::System.Drawing.Size(191, 15);
            label2.TabIndex = 3;
            label2.Text = "Maximum number of connections";
            label3.AutoSize = true;
            label3.Location = new global::System.Drawing.Point(89, 89);
            label3.Name = "label3";
            label3.Size = new global::System.Drawing.Size(276, 15);
            label3.TabIndex = 4;
            label3.Text = "Maximum number of download segments per file";
            base.AutoScaleDimensions = new global::System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new global::System.Drawing.Size(600, 269);
            base.Controls.Add(groupBox1);
            base.Controls.Add(okBtn);
            base.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            base.Name = "OptionsDlg";
            base.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Options";
            TopMost = true;
            base.Load += new global::System.EventHandler(OptionsDlg_Load);
            base.Shown += new global::System.EventHandler(OptionsDlg_Shown);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button okBtn;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox Connections;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox Segments;
    }
}
