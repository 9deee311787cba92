/*
 * Asks on first run where the game is, or should be installed, and starts the download on the main
 * form. The chosen folder is shown in AppLocationLabel. Save copies it to the settings and
 * Globals.AppPath before calling StartDownload. A timer keeps this window in front and centered on
 * the main form while it is open.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PantheonLauncher
{
    public class FirstRunForm : Form
    {
        /// <summary>
        /// Main form, asked to start the download when the choice is saved.
        /// </summary>
        Form1 form1;

        private IContainer components = null;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Button SetLocationBtn;
        private Label AppLocationLabel;
        private Button SaveBtn;
        private Timer timer1;

        public FirstRunForm(Form1 form1)
        {
            this.form1 = form1;

            InitializeComponent();
        }

        private void FirstRunForm_Load(object sender, EventArgs e)
        {
            label1.BackColor = Color.Transparent;
            label2.BackColor = Color.Transparent;
            label3.BackColor = Color.Transparent;
            label4.BackColor = Color.Transparent;

            label1.Parent = this;
            label2.Parent = this;
            label3.Parent = this;
            label4.Parent = this;

            // Shows the saved path made absolute, so a relative setting reads as a full folder.
            AppLocationLabel.Text = Path.GetFullPath(PantheonLauncher.Properties.Settings.Default.AppPath);
            AppLocationLabel.BackColor = Color.FromArgb(75, Color.Black);


            // Position the form above the login window, so it appears on top.
            this.StartPosition = FormStartPosition.Manual;
            // The lookup is by form Name, so a form named Form1 must be open. For centering: with
            // Form1 at (100, 50) and 800 wide, and this form 760 wide, X is 400 - 380 + 100 = 120.
            Form login = Application.OpenForms["Form1"];
            this.Location = new Point(login.Width / 2 - this.Width / 2 + login.Location.X, login.Height / 2 - this.Height / 2 + login.Location.Y);
        }

        private void SetLocationBtn_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folder = new FolderBrowserDialog())
            {
                folder.RootFolder = Environment.SpecialFolder.MyComputer;
                folder.Description = "Select location for the game";
                folder.ShowNewFolderButton = true;

                // timer1 brings this form to the front on each tick, which under Mono hides the dialog.
                timer1.Stop();
                DialogResult result = folder.ShowDialog();
                timer1.Start();
                if (result == DialogResult.OK && !string.IsNullOrWhiteSpace(folder.SelectedPath))
                {
                    string selectedPath = folder.SelectedPath;
                    AppLocationLabel.Text = selectedPath;

                    // If the chosen folder holds App/Pantheon.exe, its App subfolder is used
                    // instead, so picking the parent of an install still finds the game.
                    if (System.IO.File.Exists(System.IO.Path.Combine(selectedPath, "App/Pantheon.exe")))
                    {
                        AppLocationLabel.Text = System.IO.Path.Combine(selectedPath, "App");
                    }
                }
            }
        }

        private void SaveBtn_Click(object sender, EventArgs e)
        {
            // The label text is the only store of the choice, so whatever it shows is what gets
            // saved.
            PantheonLauncher.Properties.Settings.Default.AppPath = AppLocationLabel.Text;
            PantheonLauncher.Properties.Settings.Default.Save();

            Globals.AppPath = PantheonLauncher.Properties.Settings.Default.AppPath;

            Console.WriteLine("AppPath: " + PantheonLauncher.Properties.Settings.Default.AppPath);

            Close();

            // The form closes before the download starts.
            form1.StartDownload(false, true);
        }

        /// <summary>
        /// Runs on each timer tick, every 100 ms by default, keeping the form in front and centered
        /// even if the main form moves.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            this.BringToFront();

            // Position the form above the login window, so it appears on top.
            Form login = Application.OpenForms["Form1"];
            this.Location = new Point(login.Width / 2 - this.Width / 2 + login.Location.X, login.Height / 2 - this.Height / 2 + login.Location.Y);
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
        /// Builds and lays out the controls. The timer is enabled here, so it starts ticking once
        /// the form's message loop runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.SetLocationBtn = new Button();
            this.AppLocationLabel = new Label();
            this.SaveBtn = new Button();
            this.timer1 = new Timer(this.components);
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Roboto Bk", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = SystemColors.ButtonFace;
            this.label1.Location = new Point(133, 22);
            this.label1.Name = "label1";
            this.label1.Size = new Size(487, 19);
            this.label1.TabIndex = 0;
            this.label1.Text = "A version of Pantheon was not detected at the current game folder.";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Roboto Bk", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = SystemColors.ButtonFace;
            this.label2.Location = new Point(61, 62);
            this.label2.Name = "label2";
            this.label2.Size = new Size(621, 19);
            this.label2.TabIndex = 1;
            this.label2.Text = "If you have installed Pantheon before, you can change the game folder to that location";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font("Roboto Bk", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = SystemColors.ButtonFace;
            this.label3.Location = new Point(167, 95);
            this.label3.Name = "label3";
            this.label3.Size = new Size(437, 19);
            this.label3.TabIndex = 2;
            this.label3.Text = "or if you wish the game to be installed to a different location";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new Font("Roboto Bk", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label4.ForeColor = SystemColors.ButtonFace;
            this.label4.Location = new Point(217, 130);
            this.label4.Name = "label4";
            this.label4.Size = new Size(318, 19);
            this.label4.TabIndex = 3;
            this.label4.Text = "click the [Set Location] button to change it.";
            // 
            // SetLocationBtn
            // 
            this.SetLocationBtn.BackgroundImage = PantheonLauncher.Properties.Resources.ButtonA_OffGreen;
            this.SetLocationBtn.BackgroundImageLayout = ImageLayout.Stretch;
            this.SetLocationBtn.Font = new Font("Roboto", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.SetLocationBtn.ForeColor = SystemColors.ButtonFace;
            this.SetLocationBtn.Location = new Point(250, 177);
            this.SetLocationBtn.Name = "SetLocationBtn";
            this.SetLocationBtn.Size = new Size(252, 41);
            this.SetLocationBtn.TabIndex = 4;
            this.SetLocationBtn.Text = "Set Location";
            this.SetLocationBtn.UseVisualStyleBackColor = true;
            this.SetLocationBtn.Click += new EventHandler(this.SetLocationBtn_Click);
            // 
            // AppLocationLabel
            // 
            this.AppLocationLabel.BackColor = SystemColors.Desktop;
            this.AppLocationLabel.Font = new Font("Roboto Bk", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.AppLocationLabel.ForeColor = SystemColors.ButtonFace;
            this.AppLocationLabel.Location = new Point(12, 231);
            this.AppLocationLabel.Name = "AppLocationLabel";
            this.AppLocationLabel.Size = new Size(723, 19);
            this.AppLocationLabel.TabIndex = 5;
            this.AppLocationLabel.Text = "c:\\Pantheon";
            this.AppLocationLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // SaveBtn
            // 
            this.SaveBtn.BackgroundImage = PantheonLauncher.Properties.Resources.ButtonA_Normal;
            this.SaveBtn.BackgroundImageLayout = ImageLayout.Stretch;
            this.SaveBtn.Font = new Font("Roboto", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.SaveBtn.ForeColor = SystemColors.ButtonFace;
            this.SaveBtn.Location = new Point(579, 283);
            this.SaveBtn.Name = "SaveBtn";
            this.SaveBtn.Size = new Size(156, 41);
            this.SaveBtn.TabIndex = 6;
            this.SaveBtn.Text = "Install Game";
            this.SaveBtn.UseVisualStyleBackColor = true;
            this.SaveBtn.Click += new EventHandler(this.SaveBtn_Click);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // FirstRunForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ActiveCaptionText;
            this.BackgroundImage = PantheonLauncher.Properties.Resources.Bkg;
            this.ClientSize = new Size(747, 336);
            this.ControlBox = false;
            this.Controls.Add(this.SaveBtn);
            this.Controls.Add(this.SetLocationBtn);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.AppLocationLabel);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FirstRunForm";
            this.Text = "First Time Installation";
            this.Load += new EventHandler(this.FirstRunForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
