/*
 * Runs the setup's start dialog, whose constructor chooses one of four states (newer version
 * installed, repair, update, fresh install) and labels the action button to match. A click on that
 * button checks for a pending restart and for disk space, disables the buttons, shows a
 * ProgressDialog and starts Helpers.InstallIMRedists on a new thread, handing it this form. That
 * thread reports back through InstallationReady, which moves to the UI thread, shows the outcome,
 * may reveal Restart and turns the action button into Close. The installationFinished flag makes
 * any later action click close the form instead of installing again.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace InstallationManagerSetup
{
    /// <summary>
    /// Start dialog of the setup: installs, updates or repairs the Installation Manager and shows the result.
    /// </summary>
    public class WelcomeDialog : Form
    {
        /// <summary>
        /// Most of these settings are only forwarded to the installation thread or used in
        /// messages; ignorePendingReboot and logger are also read by the pending-restart check.
        /// </summary>
        private readonly string version;
        private readonly bool ignorePendingReboot;
        private readonly bool verbose;
        private readonly Logger logger;
        private readonly bool repair;
        private readonly bool update;
        private readonly bool preRelease;
        private readonly bool noTempCopy;
        private readonly Label messageLabel;
        private readonly Button actionButton;
        private readonly Button cancelButton;
        private readonly Button restartButton;
        /// <summary>
        /// Not readonly because InstallationReady sets it after construction; the constructor sets
        /// it when a newer version blocks installation.
        /// </summary>
        private bool installationFinished;

        /// <summary>
        /// Creates the welcome dialog.
        /// </summary>
        /// <param name="version">Version of the Installation Manager to install.</param>
        /// <param name="ignorePendingReboot">Install even if a restart is pending.</param>
        /// <param name="verbose">Log verbose.</param>
        /// <param name="logger">The setup's logger.</param>
        /// <param name="repair">The same version is installed and will be repaired.</param>
        /// <param name="update">An older version is installed and will be updated.</param>
        /// <param name="imInstallationNewer">A newer version is installed; nothing can be installed.</param>
        /// <param name="preRelease">The setup holds a pre-release.</param>
        /// <param name="noTempCopy">Do not move the temporary installer files to the log folder.</param>
        public WelcomeDialog(string version, bool ignorePendingReboot, bool verbose, Logger logger, bool repair, bool update,
            bool imInstallationNewer, bool preRelease, bool noTempCopy)
        {
            this.version = version;
            this.ignorePendingReboot = ignorePendingReboot;
            this.verbose = verbose;
            this.logger = logger;
            this.repair = repair;
            this.update = update;
            this.preRelease = preRelease;
            this.noTempCopy = noTempCopy;

            this.Text = "torneTec Installation Manager Setup";
            this.ClientSize = new Size(520, 300);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;

            PictureBox logo = new PictureBox();
            logo.Image = Properties.Resources.torneTec_figurativemark_without_slogan_coloured_CMYK_110107;
            logo.SizeMode = PictureBoxSizeMode.Zoom;
            logo.Location = new Point(12, 12);
            logo.Size = new Size(160, 60);

            Label titleLabel = new Label();
            titleLabel.Font = new Font(this.Font, FontStyle.Bold);
            titleLabel.Location = new Point(12, 85);
            titleLabel.Size = new Size(496, 24);
            // For a pre-release the title ends with " (PreRelease", the stamp from
            // Helpers.GetCreationTimeStamp and ")".
            titleLabel.Text = "torneTec Installation Manager " + version + (preRelease ? " (PreRelease" + Helpers.GetCreationTimeStamp() + ")" : string.Empty);

            this.messageLabel = new Label();
            this.messageLabel.Location = new Point(12, 115);
            this.messageLabel.Size = new Size(496, 125);

            this.actionButton = new Button();
            this.actionButton.Location = new Point(316, 255);
            this.actionButton.Size = new Size(92, 28);
            this.actionButton.Click += this.ActionButton_Click;

            this.cancelButton = new Button();
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Location = new Point(416, 255);
            this.cancelButton.Size = new Size(92, 28);
            // Cancel only closes the form, and ActionButton_Click disables it once an installation
            // starts.
            this.cancelButton.Click += (sender, e) => this.Close();

            this.restartButton = new Button();
            this.restartButton.Text = "Restart";
            this.restartButton.Location = new Point(216, 255);
            this.restartButton.Size = new Size(92, 28);
            // Hidden until InstallationReady finds a pending restart.
            this.restartButton.Visible = false;
            this.restartButton.Click += (sender, e) =>
            {
                Helpers.RebootSystem();
                this.Close();
            };

            // The order sets precedence: a newer installation wins over repair and repair over
            // update, so exactly one message is chosen even when several flags are true.
            if (imInstallationNewer)
            {
                this.messageLabel.Text = "A newer version of torneTec Installation Manager is already installed.\n\nThis setup cannot install version " + version + ".";
                this.actionButton.Text = "Close";
                this.cancelButton.Visible = false;
                // Already finished here, so the first click on the button, now labelled Close,
                // closes the form instead of installing.
                this.installationFinished = true;
            }
            else if (repair)
            {
                this.messageLabel.Text = "The same version of torneTec Installation Manager is already installed.\n\nClick Repair to repair it.";
                this.actionButton.Text = "Repair";
            }
            else if (update)
            {
                this.messageLabel.Text = "An older version of torneTec Installation Manager is installed.\n\nClick Update to update it to version " + version + ".";
                this.actionButton.Text = "Update";
            }
            else
            {
                this.messageLabel.Text = "This setup installs torneTec Installation Manager " + version + " and the redistributables it requires.\n\nClick Install to start the installation.";
                this.actionButton.Text = "Install";
            }

            this.Controls.AddRange(new Control[] { logo, titleLabel, this.messageLabel, this.restartButton, this.actionButton, this.cancelButton });
            // Enter triggers the action button; no CancelButton is assigned, so Escape is not
            // mapped to Cancel.
            this.AcceptButton = this.actionButton;
        }

        /// <summary>
        /// Shows the result of the installation; can be called from the installation thread.
        /// </summary>
        /// <param name="progressDialog">The progress dialog of the installation.</param>
        /// <param name="result">0 if the installation succeeded.</param>
        public void InstallationReady(ProgressDialog progressDialog, int result)
        {
            // The installation thread calls this directly; Invoke reruns it on the UI thread and
            // blocks the caller until it returns, so the controls are touched only on the UI
            // thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<ProgressDialog, int>(this.InstallationReady), progressDialog, result);
                return;
            }

            bool rebootRequired = Helpers.PendingRebootCheck(this.logger);
            // Any nonzero result gives 1, otherwise a pending restart gives 7, else 0; for
            // example, result 0 with a pending restart yields 7, and result 5 yields 1 with or
            // without one.
            int globalReturn = result != 0 ? 1 : (rebootRequired ? 7 : 0);
            if (result == 0)
            {
                this.messageLabel.Text = "torneTec Installation Manager " + this.version + " has been installed successfully.";
                progressDialog.addItemToProgressList(this.messageLabel.Text, 1);
            }
            else
            {
                this.messageLabel.Text = "Errors while installing torneTec Installation Manager or required redistributables! See the log file " + this.logger.Logfile();
                progressDialog.addItemToProgressList(this.messageLabel.Text, 1);
                // An empty text with state 3 appends nothing to the line just added but turns it
                // red, marking the failure.
                progressDialog.addItemToProgressList(string.Empty, 3);
            }
            if (rebootRequired)
            {
                progressDialog.addItemToProgressList("Restart required to finish installation. Click Restart to restart now.", 1);
                this.restartButton.Visible = true;
            }

            // The combined code goes only to the trace log; the dialog itself does not return it.
            Logger.Instance.LogTraceMessage("INSTALLER_GLOBALRETURN: " + globalReturn);
            this.installationFinished = true;
            this.actionButton.Text = "Close";
            // Re-enabled after ActionButton_Click disabled it; since installationFinished is now
            // true, its next click only closes the form.
            this.actionButton.Enabled = true;
        }

        private void ActionButton_Click(object sender, EventArgs e)
        {
            // Reached after an installation or when a newer version was found at construction.
            if (this.installationFinished)
            {
                this.Close();
                return;
            }

            // Unless ignorePendingReboot is set, a pending restart stops the installation; both
            // failed checks return with the buttons still enabled, so the user can try again.
            if (!this.ignorePendingReboot && Helpers.PendingRebootCheck(this.logger))
            {
                Logger.Instance.LogErrorMessage("A restart is pending from a previous installation.");
                MessageBox.Show("A restart is pending from a previous installation.\n\nRestart the computer and start the setup again.", "torneTec Installation Manager Setup", MessageBoxButtons.OK);
                return;
            }

            if (!Helpers.CheckDiskSpace())
            {
                Logger.Instance.LogErrorMessage("Not enough disk space to install torneTec Installation Manager!");
                MessageBox.Show("Not enough disk space to install torneTec Installation Manager.", "torneTec Installation Manager Setup", MessageBoxButtons.OK);
                return;
            }

            // Disabling both buttons keeps a second click from starting another installation
            // thread and keeps Cancel from closing the form mid-install; InstallationReady
            // re-enables only the action button.
            this.actionButton.Enabled = false;
            this.cancelButton.Enabled = false;
            ProgressDialog progressDialog = new ProgressDialog();
            // A manual position at this form's location places the progress dialog over the
            // welcome dialog, and Show(this) makes it an owned window that stays above its owner.
            progressDialog.StartPosition = FormStartPosition.Manual;
            progressDialog.Location = this.Location;
            progressDialog.Show(this);

            // The installation runs off the UI thread so both dialogs keep responding; it receives
            // this form and the progress dialog, whose InstallationReady and addItemToProgressList
            // move their own calls to the UI thread.
            Thread installThread = new Thread(() => Helpers.InstallIMRedists(this, progressDialog, this.version, this.logger, this.verbose,
                this.update, this.repair, this.preRelease, this.noTempCopy));
            installThread.Start();
        }
    }
}
