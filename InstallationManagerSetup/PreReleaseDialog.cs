/*
 * Builds a fixed-size, centered disclaimer window whose two buttons carry DialogResult values. A
 * caller that opens it with ShowDialog gets OK from Accept and Cancel from Cancel, with no click
 * handlers involved.
 */
using System.Drawing;
using System.Windows.Forms;

namespace InstallationManagerSetup
{
    /// <summary>
    /// Disclaimer shown before a pre-release is installed: Accept returns OK, Cancel returns Cancel.
    /// </summary>
    public class PreReleaseDialog : Form
    {
        /// <summary>
        /// Creates the disclaimer dialog.
        /// </summary>
        /// <param name="preRelease">True if the setup holds a pre-release.</param>
        public PreReleaseDialog(bool preRelease)
        {
            this.Text = "torneTec Installation Manager Setup - PreRelease";
            this.ClientSize = new Size(460, 170);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;

            Label disclaimer = new Label();
            disclaimer.Location = new Point(12, 12);
            disclaimer.Size = new Size(436, 110);
            // Only the first sentence depends on preRelease; the other two paragraphs are always
            // appended, and each \n\n pair leaves a blank line between paragraphs in the 436 by
            // 110 label.
            disclaimer.Text = (preRelease ? "This is a pre-release of the torneTec Installation Manager." : "This is a release of the torneTec Installation Manager.") +
                "\n\nA pre-release is intended for testing only and is not released for productive use." +
                "\n\nClick Accept to continue or Cancel to exit torneTec Installation Manager setup.";

            Button acceptButton = new Button();
            acceptButton.Text = "Accept";
            // With DialogResult set on the button, a click closes the modal dialog with that
            // result.
            acceptButton.DialogResult = DialogResult.OK;
            acceptButton.Location = new Point(256, 130);
            acceptButton.Size = new Size(92, 28);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(356, 130);
            cancelButton.Size = new Size(92, 28);

            this.Controls.AddRange(new Control[] { disclaimer, acceptButton, cancelButton });
            // These two properties map Enter to Accept and Escape to Cancel, so the keyboard gives
            // the same results as the buttons.
            this.AcceptButton = acceptButton;
            this.CancelButton = cancelButton;
        }
    }
}
