using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace PantheonLauncher
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;
        private Label userNameLabel;
        private TextBox userNameBox;
        private Label passwordLabel;
        private TextBox passwordBox;
        private Button loginBtn;
        private DoubleBufferedListBox serverList;
        private Chart speedChart;
        private CircularProgressBar.CircularProgressBar progressBar;
        private Label statusLabel;
        private Label dataRateLabel;
        private Label toGoLabel;
        private Button playBtn;
        private Button optionsBtn;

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
            this.userNameLabel = new Label();
            this.userNameBox = new TextBox();
            this.passwordLabel = new Label();
            this.passwordBox = new TextBox();
            this.loginBtn = new Button();
            this.serverList = new DoubleBufferedListBox();
            this.speedChart = new Chart();
            this.progressBar = new CircularProgressBar.CircularProgressBar();
            this.statusLabel = new Label();
            this.dataRateLabel = new Label();
            this.toGoLabel = new Label();
            this.playBtn = new Button();
            this.optionsBtn = new Button();
            this.SuspendLayout();
            // 
            // userNameLabel
            // 
            this.userNameLabel.BackColor = Color.Transparent;
            this.userNameLabel.Font = new Font("Roboto Bk", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.userNameLabel.ForeColor = SystemColors.ButtonFace;
            this.userNameLabel.Location = new Point(20, 20);
            this.userNameLabel.Name = "userNameLabel";
            this.userNameLabel.Size = new Size(100, 23);
            this.userNameLabel.TabIndex = 0;
            this.userNameLabel.Text = "User name";
            // 
            // userNameBox
            // 
            this.userNameBox.Font = new Font("Roboto", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.userNameBox.Location = new Point(125, 17);
            this.userNameBox.Name = "userNameBox";
            this.userNameBox.Size = new Size(210, 27);
            this.userNameBox.TabIndex = 1;
            // 
            // passwordLabel
            // 
            this.passwordLabel.BackColor = Color.Transparent;
            this.passwordLabel.Font = new Font("Roboto Bk", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.passwordLabel.ForeColor = SystemColors.ButtonFace;
            this.passwordLabel.Location = new Point(20, 55);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new Size(100, 23);
            this.passwordLabel.TabIndex = 2;
            this.passwordLabel.Text = "Password";
            // 
            // passwordBox
            // 
            this.passwordBox.Font = new Font("Roboto", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.passwordBox.Location = new Point(125, 52);
            this.passwordBox.Name = "passwordBox";
            this.passwordBox.Size = new Size(210, 27);
            this.passwordBox.TabIndex = 3;
            this.passwordBox.UseSystemPasswordChar = true;
            // 
            // loginBtn
            // 
            this.loginBtn.BackgroundImage = PantheonLauncher.Properties.Resources.ButtonA_Normal;
            this.loginBtn.BackgroundImageLayout = ImageLayout.Stretch;
            this.loginBtn.Font = new Font("Roboto", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.loginBtn.ForeColor = SystemColors.ButtonFace;
            this.loginBtn.Location = new Point(125, 90);
            this.loginBtn.Name = "loginBtn";
            this.loginBtn.Size = new Size(210, 41);
            this.loginBtn.TabIndex = 4;
            this.loginBtn.Text = "Login";
            this.loginBtn.UseVisualStyleBackColor = true;
            this.loginBtn.Click += new System.EventHandler(this.loginBtn_Click);
            // 
            // serverList
            // 
            this.serverList.Font = new Font("Roboto", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.serverList.Location = new Point(360, 17);
            this.serverList.Name = "serverList";
            this.serverList.Size = new Size(420, 114);
            this.serverList.TabIndex = 5;
            // 
            // speedChart
            // 
            this.speedChart.BackColor = Color.FromArgb(40, 40, 40);
            this.speedChart.Location = new Point(20, 150);
            this.speedChart.Name = "speedChart";
            this.speedChart.Series.Add(new Series("Series1"));
            this.speedChart.Size = new Size(760, 120);
            this.speedChart.TabIndex = 6;
            this.speedChart.Visible = false;
            // 
            // progressBar
            // 
            this.progressBar.Location = new Point(20, 285);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(760, 23);
            this.progressBar.TabIndex = 7;
            this.progressBar.Visible = false;
            // 
            // statusLabel
            // 
            this.statusLabel.BackColor = Color.Transparent;
            this.statusLabel.Font = new Font("Roboto Bk", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.statusLabel.ForeColor = SystemColors.ButtonFace;
            this.statusLabel.Location = new Point(20, 320);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new Size(760, 23);
            this.statusLabel.TabIndex = 8;
            // 
            // dataRateLabel
            // 
            this.dataRateLabel.BackColor = Color.Transparent;
            this.dataRateLabel.Font = new Font("Roboto Bk", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.dataRateLabel.ForeColor = SystemColors.ButtonFace;
            this.dataRateLabel.Location = new Point(20, 350);
            this.dataRateLabel.Name = "dataRateLabel";
            this.dataRateLabel.Size = new Size(370, 23);
            this.dataRateLabel.TabIndex = 9;
            // 
            // toGoLabel
            // 
            this.toGoLabel.BackColor = Color.Transparent;
            this.toGoLabel.Font = new Font("Roboto Bk", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.toGoLabel.ForeColor = SystemColors.ButtonFace;
            this.toGoLabel.Location = new Point(410, 350);
            this.toGoLabel.Name = "toGoLabel";
            this.toGoLabel.Size = new Size(370, 23);
            this.toGoLabel.TabIndex = 10;
            this.toGoLabel.TextAlign = ContentAlignment.TopRight;
            // 
            // playBtn
            // 
            this.playBtn.BackgroundImage = PantheonLauncher.Properties.Resources.PlayBtn;
            this.playBtn.BackgroundImageLayout = ImageLayout.Stretch;
            this.playBtn.Enabled = false;
            this.playBtn.Font = new Font("Roboto", 14F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.playBtn.ForeColor = SystemColors.ButtonFace;
            this.playBtn.Location = new Point(600, 390);
            this.playBtn.Name = "playBtn";
            this.playBtn.Size = new Size(180, 50);
            this.playBtn.TabIndex = 11;
            this.playBtn.Text = "Play";
            this.playBtn.UseVisualStyleBackColor = true;
            this.playBtn.Click += new System.EventHandler(this.playBtn_Click);
            // 
            // optionsBtn
            // 
            this.optionsBtn.BackgroundImage = PantheonLauncher.Properties.Resources.SettingsBtn;
            this.optionsBtn.BackgroundImageLayout = ImageLayout.Stretch;
            this.optionsBtn.Font = new Font("Roboto", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.optionsBtn.ForeColor = SystemColors.ButtonFace;
            this.optionsBtn.Location = new Point(20, 390);
            this.optionsBtn.Name = "optionsBtn";
            this.optionsBtn.Size = new Size(120, 50);
            this.optionsBtn.TabIndex = 12;
            this.optionsBtn.Text = "Options";
            this.optionsBtn.UseVisualStyleBackColor = true;
            this.optionsBtn.Click += new System.EventHandler(this.optionsBtn_Click);
            // 
            // Form1
            // 
            this.AcceptButton = this.loginBtn;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ActiveCaptionText;
            this.BackgroundImage = PantheonLauncher.Properties.Resources.Bkg;
            this.ClientSize = new Size(800, 460);
            this.Controls.Add(this.userNameLabel);
            this.Controls.Add(this.userNameBox);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.passwordBox);
            this.Controls.Add(this.loginBtn);
            this.Controls.Add(this.serverList);
            this.Controls.Add(this.speedChart);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.dataRateLabel);
            this.Controls.Add(this.toGoLabel);
            this.Controls.Add(this.playBtn);
            this.Controls.Add(this.optionsBtn);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Pantheon Launcher";
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
