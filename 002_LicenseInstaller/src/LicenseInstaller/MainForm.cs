/*
 * A Windows Forms dialog takes a license, either pasted as text or read from a file, decodes it
 * from Base64 into LicenseData, and installs it after the user confirms. The two radio buttons
 * choose the source. The constructor and every radio or text change call CheckButtonStatus, which
 * keeps the enabled controls matched to that choice. Installing runs from the click handler into
 * InstallLicense, which uses the License helpers to validate the license, look for an existing
 * registry entry for the host and write it. Failures along that path are reported in message
 * boxes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using FilterWebPart.Licensing;

namespace LicenseInstaller
{
    public class MainForm : Form
    {
        private TextBox licenseTextBox;
        private Button licenseInstallButton;
        private RadioButton fromStringRadioButton;
        private RadioButton fromFileRadioButton;
        private TextBox filePathTextBox;
        private Button fileSelectButton;

        protected override void Dispose(Boolean disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.licenseTextBox = new System.Windows.Forms.TextBox();
            this.licenseInstallButton = new System.Windows.Forms.Button();
            this.fromStringRadioButton = new System.Windows.Forms.RadioButton();
            this.fromFileRadioButton = new System.Windows.Forms.RadioButton();
            this.filePathTextBox = new System.Windows.Forms.TextBox();
            this.fileSelectButton = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.licenseTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.licenseTextBox.Location = new System.Drawing.Point(30, 35);
            this.licenseTextBox.Multiline = true;
            this.licenseTextBox.Name = "licenseTextBox";
            this.licenseTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.licenseTextBox.Size = new System.Drawing.Size(302, 232);
            this.licenseTextBox.TabIndex = 1;
            this.licenseTextBox.TextChanged += new System.EventHandler(this.licenseTextBox_TextChanged);

            this.licenseInstallButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.licenseInstallButton.Location = new System.Drawing.Point(180, 352);
            this.licenseInstallButton.Name = "licenseInstallButton";
            this.licenseInstallButton.Size = new System.Drawing.Size(152, 23);
            this.licenseInstallButton.TabIndex = 5;
            this.licenseInstallButton.Text = "Install License";
            this.licenseInstallButton.UseVisualStyleBackColor = true;
            this.licenseInstallButton.Click += new System.EventHandler(this.licenseInstallButton_Click);

            this.fromStringRadioButton.AutoSize = true;
            this.fromStringRadioButton.Location = new System.Drawing.Point(12, 12);
            this.fromStringRadioButton.Name = "fromStringRadioButton";
            this.fromStringRadioButton.Size = new System.Drawing.Size(116, 17);
            this.fromStringRadioButton.TabIndex = 0;
            this.fromStringRadioButton.TabStop = true;
            this.fromStringRadioButton.Text = "License from string:";
            this.fromStringRadioButton.UseVisualStyleBackColor = true;
            this.fromStringRadioButton.CheckedChanged += new System.EventHandler(this.fromStringRadioButton_CheckedChanged);

            this.fromFileRadioButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left)));
            this.fromFileRadioButton.AutoSize = true;
            this.fromFileRadioButton.Checked = true;
            this.fromFileRadioButton.Location = new System.Drawing.Point(12, 278);
            this.fromFileRadioButton.Name = "fromFileRadioButton";
            this.fromFileRadioButton.Size = new System.Drawing.Size(104, 17);
            this.fromFileRadioButton.TabIndex = 2;
            this.fromFileRadioButton.TabStop = true;
            this.fromFileRadioButton.Text = "License from file:";
            this.fromFileRadioButton.UseVisualStyleBackColor = true;
            this.fromFileRadioButton.CheckedChanged += new System.EventHandler(this.fromFileRadioButton_CheckedChanged);

            this.filePathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.filePathTextBox.Location = new System.Drawing.Point(30, 301);
            this.filePathTextBox.Name = "filePathTextBox";
            this.filePathTextBox.Size = new System.Drawing.Size(264, 20);
            this.filePathTextBox.TabIndex = 3;
            this.filePathTextBox.TextChanged += new System.EventHandler(this.filePathTextBox_TextChanged);

            this.fileSelectButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.fileSelectButton.Location = new System.Drawing.Point(300, 299);
            this.fileSelectButton.Name = "fileSelectButton";
            this.fileSelectButton.Size = new System.Drawing.Size(32, 23);
            this.fileSelectButton.TabIndex = 4;
            this.fileSelectButton.Text = "...";
            this.fileSelectButton.UseVisualStyleBackColor = true;
            this.fileSelectButton.Click += new System.EventHandler(this.fileSelectButton_Click);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(347, 387);
            this.Controls.Add(this.fileSelectButton);
            this.Controls.Add(this.filePathTextBox);
            this.Controls.Add(this.fromFileRadioButton);
            this.Controls.Add(this.fromStringRadioButton);
            this.Controls.Add(this.licenseInstallButton);
            this.Controls.Add(this.licenseTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.ShowIcon = false;
            this.Text = "LicenseInstaller";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The constructor
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            // This runs after InitializeComponent because it reads control state. The file option
            // starts checked, so the form opens with the license text box disabled and Install
            // disabled until a path is entered.
            CheckButtonStatus();
        }

        /// <summary>
        /// Enables only the input for the selected source, and enables Install only when that input
        /// is non-empty. For example, file mode with an empty path leaves Install disabled.
        /// </summary>
        private void CheckButtonStatus()
        {
            filePathTextBox.Enabled = fromFileRadioButton.Checked;
            fileSelectButton.Enabled = fromFileRadioButton.Checked;
            licenseTextBox.Enabled = fromStringRadioButton.Checked;

            if (fromStringRadioButton.Checked)
            {
                licenseInstallButton.Enabled = !String.IsNullOrEmpty(licenseTextBox.Text);
            }
            if (fromFileRadioButton.Checked)
            {
                licenseInstallButton.Enabled = !String.IsNullOrEmpty(filePathTextBox.Text);
            }
        }

        /// <summary>
        /// The TextBox 'licenseTextBox' event handler
        /// </summary>
        private void licenseTextBox_TextChanged(object sender, System.EventArgs e)
        {
            CheckButtonStatus();
        }

        /// <summary>
        /// The Button 'licenseInstallButton' event handler
        /// </summary>
        private void licenseInstallButton_Click(object sender, System.EventArgs e)
        {
            String licenseString = null;
            LicenseData licenseData;

            if (fromStringRadioButton.Checked)
            {
                licenseString = licenseTextBox.Text;
            }
            if (fromFileRadioButton.Checked)
            {
                try
                {
                    licenseString = LoadLicenseFromFile(filePathTextBox.Text);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "LicenseInstaller", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // Empty file contents are rejected here. The string source has no such check
                // because Install stays disabled while the license text box is empty.
                if (String.IsNullOrEmpty(licenseString))
                {
                    MessageBox.Show("Invalid license file.", "LicenseInstaller", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }

            try
            {
                // Any decode failure gets the same generic message, and the exception details are
                // discarded.
                licenseData = LicenseData.LoadFromBase64String(licenseString);
            }
            catch
            {
                MessageBox.Show("Invalid license data.", "LicenseInstaller", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The host comes from the decoded data, so the user confirms the target before any
            // validation or registry access happens.
            if (DialogResult.Yes == MessageBox.Show(String.Format("Are you really want to install license for host: {0}?", licenseData.Host), 
                "LicenseInstaller", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
                InstallLicense(licenseData);
            }
        }


        private String LoadLicenseFromFile(String filePath)
        {
            String licenseString = null;
            // A missing or unreadable file throws here, and the caller shows that exception's
            // message.
            using (StreamReader reader = new StreamReader(filePath))
            {
                licenseString = reader.ReadToEnd();
            }
            return licenseString;
        }

        private void InstallLicense(LicenseData licenseData)
        {
            try
            {
                // IsValidLicense rethrows any verification error as an exception with a fixed
                // message, which the catch below displays.
                if (License.IsValidLicense(licenseData))
                {
                    // Because of short-circuiting, the overwrite prompt appears only when a
                    // registry value already exists under the host name. Declining leaves the
                    // existing value untouched.
                    if (!License.IsLicenseExist(licenseData) ||
                        (DialogResult.Yes == MessageBox.Show(
                            String.Format("A license already exists for host: {0}.{1}Owerwrite exists license?",
                            licenseData.Host, Environment.NewLine), "LicenseInstaller", MessageBoxButtons.YesNo, MessageBoxIcon.Question)))
                    {
                        // Stores the license as a Base64 string in a registry value named after
                        // the host.
                        License.InstallLicense(licenseData);
                        MessageBox.Show(String.Format("The license successfully installed for host: {0}.",
                            licenseData.Host), "LicenseInstaller", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else
                {
                    MessageBox.Show("The license is not valid.", "LicenseInstaller", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "LicenseInstaller", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void fromStringRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Switching radio buttons raises CheckedChanged on both the button being unchecked and
            // the one being checked. Only the newly checked one recomputes, so the update runs
            // once.
            if (fromStringRadioButton.Checked)
            {
                CheckButtonStatus();
            }
        }

        private void fromFileRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (fromFileRadioButton.Checked)
            {
                CheckButtonStatus();
            }
        }

        private void filePathTextBox_TextChanged(object sender, EventArgs e)
        {
            CheckButtonStatus();
        }

        private void fileSelectButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Title = "Select license file";
                openFileDialog.Filter = "License file (*.elic)|*.elic";
                // Opens the dialog at the current path, if there is one.
                if (!String.IsNullOrEmpty(filePathTextBox.Text))
                {
                    openFileDialog.FileName = filePathTextBox.Text;
                }

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Setting Text raises filePathTextBox_TextChanged, which re-enables Install
                    // for the new path.
                    filePathTextBox.Text = openFileDialog.FileName;
                }
            }
        }
    }
}
