/*
 * Signatures for the updater's events. Each passes the updater as sender and the shared
 * UpdaterEventArgs holding the current file, sizes and byte counts.
 */
using System.Windows.Forms;

namespace GalleDex.UC
{
    public delegate void deFileDownloaded(object sender, NORVIDORUpdate.UpdaterEventArgs e);

    public delegate void deByteDownloaded(object sender, NORVIDORUpdate.UpdaterEventArgs e);

    public delegate void deUpdated(object sender, NORVIDORUpdate.UpdaterEventArgs e);

    public delegate void deFailedUpdate(object sender, NORVIDORUpdate.UpdaterEventArgs e);

    public delegate void deUpdating(object sender, NORVIDORUpdate.UpdaterEventArgs e);
}
