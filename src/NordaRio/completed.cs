/*
 * Small dialog that reports the installer's result from an exit code string and closes on its
 * button; its texts come from InstallUtils.GetResourceTranslation and replace the designer
 * defaults.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace NordaRio
{
public class Completed : Form
{
    private IContainer components;

    private Label lblInstall;

    private Button btnClose;

    public Completed(string exitCode)
    {
        InitializeComponent();
        // Both 0 and 3010 count as success; any other code, including null, shows the error text
        // followed by the code.
        if (exitCode == "0" || exitCode == "3010")
        {
            lblInstall.Text = InstallUtils.GetResourceTranslation("Instal_End");
        }
        else
        {
            lblInstall.Text = InstallUtils.GetResourceTranslation("Install_error") + ": " + exitCode;
        }

        btnClose.Text = InstallUtils.GetResourceTranslation("Install_Close");
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
        this.Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null) this.components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Completed));
      this.lblInstall = new System.Windows.Forms.Label();
      this.btnClose = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // lblInstall
      // 
      this.lblInstall.BackColor = System.Drawing.SystemColors.ButtonHighlight;
      this.lblInstall.Dock = System.Windows.Forms.DockStyle.Top;
      this.lblInstall.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblInstall.ForeColor = System.Drawing.Color.Black;
      this.lblInstall.Location = new System.Drawing.Point(0, 0);
      this.lblInstall.Name = "lblInstall";
      this.lblInstall.Size = new System.Drawing.Size(375, 42);
      this.lblInstall.TabIndex = 1;
      this.lblInstall.Text = "IXVEVO Support Assistant has been installed successfully.";
      this.lblInstall.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // btnClose
      // 
      this.btnClose.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
      this.btnClose.Location = new System.Drawing.Point(288, 61);
      this.btnClose.Name = "btnClose";
      this.btnClose.Size = new System.Drawing.Size(75, 23);
      this.btnClose.TabIndex = 4;
      this.btnClose.Text = "Close";
      this.btnClose.UseVisualStyleBackColor = false;
      this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
      // 
      // Completed
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.ButtonFace;
      this.ClientSize = new System.Drawing.Size(375, 100);
      this.Controls.Add(this.btnClose);
      this.Controls.Add(this.lblInstall);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "Completed";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "IXVEVO Support Assistant";
      this.ResumeLayout(false);

    }
}
}
