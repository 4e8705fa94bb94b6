using System;
using System.Drawing;
using System.Windows.Forms;

namespace InstallationManagerSetup
{
    /// <summary>
    /// Lists each installation step with its outcome.
    /// </summary>
    public class ProgressDialog : Form
    {
        private readonly ListView progressList;

        /// <summary>
        /// Creates the progress dialog.
        /// </summary>
        public ProgressDialog()
        {
            this.Text = "torneTec Installation Manager Setup - Progress";
            this.ClientSize = new Size(520, 236);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            // Without a control box the user cannot close this form from the title bar.
            this.ControlBox = false;

            this.progressList = new ListView();
            this.progressList.View = View.Details;
            this.progressList.HeaderStyle = ColumnHeaderStyle.None;
            // The single headerless column is 490 wide, so it fits inside the 496-wide list.
            this.progressList.Columns.Add("Step", 490);
            this.progressList.Location = new Point(12, 12);
            this.progressList.Size = new Size(496, 212);
            this.Controls.Add(this.progressList);
        }

        /// <summary>
        /// Adds to the progress list; can be called from any thread.
        /// </summary>
        /// <param name="text">Text to show.</param>
        /// <param name="state">1: starts a new line; 2: completes the current line (success); 3: completes the current line as failed.</param>
        public void addItemToProgressList(string text, int state)
        {
            if (this.InvokeRequired)
            {
                // Invoke is synchronous: the calling thread waits until the UI thread has applied
                // the change.
                this.Invoke(new Action<string, int>(this.addItemToProgressList), text, state);
                return;
            }

            // Any state on an empty list starts a new line, so the index below is never -1.
            if (state == 1 || this.progressList.Items.Count == 0)
            {
                this.progressList.Items.Add(text);
            }
            else
            {
                ListViewItem current = this.progressList.Items[this.progressList.Items.Count - 1];
                // Text is appended to the current line, for example "Copying files" + " done".
                // Only state 3 colours the line red.
                current.Text += text;
                if (state == 3)
                {
                    current.ForeColor = Color.Red;
                }
            }
        }
    }
}
