/*
 * Builds a fixed, topmost tool window that starts minimized, holding a status label over a hidden
 * progress bar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class ProgressForm : Form
{
    public Label StatusLabel;
    public ProgressBar progressBar1;

    public ProgressForm()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        this.StatusLabel = new Label();
        this.progressBar1 = new ProgressBar();
        this.StatusLabel.Location = new Point(12, 12);
        this.StatusLabel.Size = new Size(320, 20);
        this.progressBar1.Location = new Point(12, 40);
        this.progressBar1.Size = new Size(320, 20);
        this.progressBar1.Visible = false;
        this.ClientSize = new Size(344, 72);
        this.Controls.Add(this.StatusLabel);
        this.Controls.Add(this.progressBar1);
        this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
        this.ShowInTaskbar = false;
        this.StartPosition = FormStartPosition.Manual;
        this.TopMost = true;
        this.WindowState = FormWindowState.Minimized;
        this.Text = "PrinoRia";
    }
}
