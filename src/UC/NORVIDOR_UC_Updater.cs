using System;
using System.Threading;
using System.Windows.Forms;
using GalleDex.NORVIDORUpdate;

namespace GalleDex.UC
{
    public partial class NORVIDOR_UC_Updater : UserControl
    {
        #region Variables
        /// <summary>
        /// The launcher window, closed when the update has ended
        /// </summary>
        private Form launcher;

        /// <summary>
        /// Runs the update of the application folder
        /// </summary>
        private NORVIDORAppUpdater updater;
        #endregion Variables

        #region Constructors
        public NORVIDOR_UC_Updater(Form launcher)
        {
            InitializeComponent();

            this.launcher = launcher;
            updater = new NORVIDORAppUpdater();
            updater.Updating += new deUpdating(updater_Updating);
            updater.ByteDownloaded += new deByteDownloaded(updater_ByteDownloaded);
            updater.FileDownloaded += new deFileDownloaded(updater_FileDownloaded);
            updater.Updated += new deUpdated(updater_Updated);
            updater.FailedUpdate += new deFailedUpdate(updater_FailedUpdate);
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Starts the update off the window's thread once the panel has a handle
        /// </summary>
        private void NORVIDOR_UC_Updater_Load(object sender, EventArgs e)
        {
            Thread thread = new Thread(RunUpdate);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Runs the update, then closes the launcher window
        /// </summary>
        private void RunUpdate()
        {
            try
            {
                updater.StartUpdate();
            }
            catch (ApplicationException e)
            {
                MessageBox.Show(e.Message);
            }
            launcher.Invoke(new MethodInvoker(launcher.Close));
        }

        /// <summary>
        /// Sets up the whole update: its new version and total size
        /// </summary>
        private void updater_Updating(object sender, UpdaterEventArgs e)
        {
            Invoke(new MethodInvoker(delegate
            {
                lblStatus.Text = "Updating to version " + e.NewVersion;
                pbTotal.Maximum = (int)e.TotalSize;
                pbTotal.Value = 0;
            }));
        }

        /// <summary>
        /// Shows the current file and the bytes of it received so far
        /// </summary>
        private void updater_ByteDownloaded(object sender, UpdaterEventArgs e)
        {
            Invoke(new MethodInvoker(delegate
            {
                lblStatus.Text = e.CurrentFile;
                pbFile.Maximum = (int)e.FileSize;
                pbFile.Value = (int)e.BytesDownload;
            }));
        }

        /// <summary>
        /// Advances the whole update by the finished file
        /// </summary>
        private void updater_FileDownloaded(object sender, UpdaterEventArgs e)
        {
            Invoke(new MethodInvoker(delegate
            {
                pbTotal.Value += (int)e.FileSize;
            }));
        }

        /// <summary>
        /// Says the update is done
        /// </summary>
        private void updater_Updated(object sender, UpdaterEventArgs e)
        {
            Invoke(new MethodInvoker(delegate
            {
                lblStatus.Text = "Update complete.";
            }));
        }

        /// <summary>
        /// Says the update failed
        /// </summary>
        private void updater_FailedUpdate(object sender, UpdaterEventArgs e)
        {
            Invoke(new MethodInvoker(delegate
            {
                lblStatus.Text = "Update failed.";
            }));
        }
        #endregion Methods
    }
}
