/*
 * A fixed tool window whose only control is a progress bar filling it; callers set the maximum,
 * which also rewinds the bar to zero, then advance it by one or by a given step.
 */
using System.Windows.Forms;

namespace RPCommonRibbon_ProjectAddin
{
    // Progress of long runs over a schedule.
    public class RPProgress : Form
    {
        private ProgressBar progressBar = new ProgressBar();

        public RPProgress()
        {
            ClientSize = new System.Drawing.Size(400, 40);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            progressBar.Dock = DockStyle.Fill;
            Controls.Add(progressBar);
        }

        public void SetMaximum(int nMaximum)
        {
            progressBar.Maximum = nMaximum;
            progressBar.Value = 0;
        }

        public void Increment()
        {
            progressBar.Increment(1);
        }

        public void Increment(int nStep)
        {
            // ProgressBar.Increment stops at Maximum, so extra steps leave the bar full.
            progressBar.Increment(nStep);
        }
    }
}
