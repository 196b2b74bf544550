/*
 * Brings the startup folder up to date from a web server by comparing a local manifest
 * (update.xml) with a server manifest that is downloaded to update2.xml. The constructor reads the
 * server base URL and the web service URL from NORVIDORAppUpdater.xml. StartUpdate then either
 * downloads every listed file (sometimes after wiping the folder) or only the changed files, and
 * asks to close listed programs that are running before it downloads. A single UpdaterEventArgs
 * instance carries progress to every event and is refreshed as HttpDownloader reports bytes. On
 * success update2.xml becomes update.xml with its Updated flag set to True.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.Collections;
using System.Net;
using System.Xml;
using System.Reflection;
using System.Net.NetworkInformation;
using GalleDex.UC;

namespace GalleDex.NORVIDORUpdate
{
    /// <summary>
    /// A mutable progress record. The updater fills one instance and passes it to every event, so
    /// values a handler reads are overwritten as later files are processed.
    /// </summary>
    public class UpdaterEventArgs : EventArgs
    {
        #region Variables
        public string ServerPath = null;
        public string AppPath = null;
        public string AppName = null;
        public string NewVersion = null;
        /// <summary>
        /// Starts as the server manifest's Files Size attribute; on the partial-update path it is
        /// replaced by the sum of the Size values of the changed files only.
        /// </summary>
        public double TotalSize = 0;
        public string CurrentFile = null;
        public double FileSize = 0;
        public string FileFolder = null;
        /// <summary>
        /// The byte count that HttpDownloader last reported for the current file; it is reset to 0
        /// before each file starts.
        /// </summary>
        public double BytesDownload = 0;
        public string WebServURL = null;
        #endregion
    }

    public class NORVIDORAppUpdater
    {
        #region Variables
        #region update.xml

        /// <summary>
        /// update.xml current version info
        /// </summary>
        private string currentVersion;

        /// <summary>
        /// update.xml current Sync info
        /// </summary>
        private string currentSync;

        /// <summary>
        /// update.xml current TotalSize info
        /// </summary>
        private double currentTotalSize;

        /// <summary>
        /// update.xml OLD files node
        /// </summary>
        private XmlNodeList xnlOld;

        #endregion update.xml

        #region update2.xml

        /// <summary>
        /// update2.xml current version info
        /// </summary>
        private string newVersion;

        /// <summary>
        /// update2.xml current Sync info
        /// </summary>
        private string NewSync;

        /// <summary>
        /// update2.xml current TotalSize info
        /// </summary>
        private double NewTotalSize;
        #endregion update2.xml

        /// <summary>
        /// Indicates of product has been updated
        /// </summary>
        private string updated;

        /// <summary>
        /// Where updates are stored within Web Server
        /// </summary>
        private string downloadLocation;

        #region [2007-11-06]
        /// <summary>
        /// Created anew by each StartUpdate call and read by BytesDownloaded, which ignores
        /// progress that arrives before the first call.
        /// </summary>
        private UpdaterEventArgs args;

        /// <summary>
        /// Server manifest File nodes that UpdateTotalSize judged changed or missing; only the
        /// partial-update path downloads from this list.
        /// </summary>
        private ArrayList updateNode;

        /// <summary>
        /// Login Page web Service url
        /// </summary>
        private string WebServURL;
        #endregion [2007-11-06]


        /// <summary>
        /// Version number of application
        /// </summary>
        private string appVersion;

        /// <summary>
        /// Name of application
        /// </summary>
        private string appName;

        /// <summary>
        /// Where files are stored within Web Server
        /// </summary>
        private string newPath;

        /// <summary>
        /// HTTP Downloading Helper
        /// </summary>
        private HttpDownloader loader;

        /// <summary>
        /// Xml Document object to read NORVIDORAppUpdater.xml
        /// </summary>
        private XmlDocument xd;
        /// <summary>
        /// The startup folder without a trailing separator; LogMessage adds one when it builds the
        /// log file path.
        /// </summary>
        private string rootPath = "";
        #region delegate part
        /// <summary>
        /// The startup folder with a trailing separator, so file names can be appended to it
        /// directly. Every manifest, download and deletion path is built from it.
        /// </summary>
        string curPath;
        /// <summary>
        /// Raised with the shared args: Updating once before downloads begin, FileDownloaded after
        /// each file, ByteDownloaded for progress, and Updated or FailedUpdate at the end.
        /// </summary>
        public event deUpdating Updating;
        public event deByteDownloaded ByteDownloaded;
        public event deFileDownloaded FileDownloaded;
        public event deUpdated Updated;
        public event deFailedUpdate FailedUpdate;
        #endregion
        #endregion Variables
        #region Constructors

        public NORVIDORAppUpdater()
        {
            // Must exist before _InitClass runs, because _InitClass subscribes to its
            // DownloadEvent.
            loader = new HttpDownloader();

            updateNode = new ArrayList();

            _InitClass();
        }

        /// <summary>
        /// Any failure here is logged and rethrown wrapped, so construction itself fails. That
        /// includes a missing or malformed NORVIDORAppUpdater.xml, a missing DownloadLocation or
        /// WebserviceLocation element, or a host name that cannot be resolved.
        /// </summary>
        private void _InitClass()
        {
            try
            {
                this.curPath = System.Windows.Forms.Application.StartupPath + Path.DirectorySeparatorChar;
                this.rootPath = System.Windows.Forms.Application.StartupPath;
                xd = new XmlDocument();
                xd.Load(this.curPath + "NORVIDORAppUpdater.xml");

                string hostAdd = String.Empty;
                IPHostEntry hostIP = Dns.GetHostEntry(Dns.GetHostName());
                for (int i = 0; i < hostIP.AddressList.Length; i++)
                {
                    if (hostIP.AddressList[i].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        hostAdd = hostIP.AddressList[i].ToString();
                }
                IPAddress[] ipaddress = Dns.GetHostAddresses(hostAdd);

                XmlNodeList xnlS = xd.GetElementsByTagName("DownloadLocation");
                // The first DownloadLocation element's text is the server base URL. Trailing
                // slashes are trimmed below because file URLs are built by appending "/" + folder
                // + "/" + name.
                downloadLocation = xnlS[0].FirstChild.Value;

                xnlS = xd.GetElementsByTagName("WebserviceLocation");
                WebServURL = xnlS[0].FirstChild.Value;

                downloadLocation = downloadLocation.TrimEnd('/');
                appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                // Forwards the downloader's byte counts to ByteDownloaded handlers through the
                // shared args.
                loader.DownloadEvent += new deDownloadEvent(BytesDownloaded);
            }
            catch (Exception e)
            {
                LogMessage(e, "_InitClass");
                throw new ApplicationException("Could not construct the Updater", e);
            }
        }
        #endregion Constructors
        #region Methods

        /// <summary>
        /// Without a network, only FailedUpdate is raised. If CheckManifest fails it returns null,
        /// and nothing further happens: no event is raised. The branches are tried in order. No
        /// local manifest: close programs, wipe the folder and download everything. Higher major
        /// version: download everything without wiping. Local Updated flag not "True": download
        /// everything. Server Sync "True": wipe and download everything if the local Sync is
        /// "False" or the server version is not lower. Server version not lower: download only the
        /// changed files. Otherwise the user is told the server version is lower.
        /// </summary>
        public void StartUpdate()
        {
            // Stays true unless the download block throws. Afterwards it chooses between
            // UpdateConfig plus Updated, and FailedUpdate.
            bool config = true;

            if (NetworkInterface.GetIsNetworkAvailable())
            {
                XmlNodeList xnl = CheckManifest();
                args = new UpdaterEventArgs();
                if (xnl != null)
                {
                    #region try~catch~finally
                    try
                    {
                        args.NewVersion = this.newVersion;
                        args.ServerPath = this.downloadLocation;
                        args.AppName = this.appName;
                        args.TotalSize = NewTotalSize;
                        args.WebServURL = WebServURL;
                        // CheckManifest sets currentVersion only when a local update.xml exists,
                        // so null here means there is no local manifest.
                        if (currentVersion == null)
                        {
                            //최초에
                            CheckRunFile(xnl);
                            // Gives the processes that CheckRunFile closed a moment to exit before
                            // their files are deleted or overwritten.
                            Thread.Sleep(300);
                            //전에 있던 파일, 폴더 모두 삭제
                            DeleteAllFile(curPath);
                            //전체 파일 다운하기
                            GetAllFile(xnl);
                        }
                        else if (Convert.ToInt32(newVersion.Split('.')[0]) > Convert.ToInt32(currentVersion.Split('.')[0]))
                        {
                            CheckRunFile(xnl);			//프로그램이 실행중이면 우선 닫기
                            Thread.Sleep(300);
                            // 메이져 버전일때, (VersionA.0.0.0)
                            GetAllFile(xnl);
                        }
                        else if (updated != "True")
                        {
                            // UpdateConfig sets Updated to "True" only after a successful run, so
                            // any other value here leads to a full re-download.
                            CheckRunFile(xnl);
                            Thread.Sleep(300);
                            GetAllFile(xnl);
                        }
                        else if (NewSync == "True")
                        {
                            CheckRunFile(xnl);			//프로그램이 실행중이면 우선 닫기
                            Thread.Sleep(300);
                            if ((currentSync == "False") || (new Version(newVersion).CompareTo(new Version(currentVersion)) >= 0))
                            {
                                // 전에 있던 파일, 폴더 모두 삭제
                                DeleteAllFile(curPath);
                                // 전체 파일 다운하기
                                GetAllFile(xnl);
                            }
                        }
                        else if (new Version(newVersion).CompareTo(new Version(currentVersion)) >= 0) // 같거나 큰 버전일 시
                        {
                            // Replaces args.TotalSize with the sum for the changed files and fills
                            // updateNode. When that sum is 0, no file is fetched and update.xml is
                            // left as it is.
                            UpdateTotalSize(xnl);
                            CheckRunFile(xnl);			//프로그램이 실행중이면 우선 닫기
                            Thread.Sleep(300);
                            if (args.TotalSize != 0)
                            {
                                Updating(this, args);

                                for (int j = 0; j < updateNode.Count; j++)
                                {
                                    XmlNode xn = (XmlNode)this.updateNode[j];

                                    // Folder is appended to curPath without a separator, so an
                                    // empty Folder maps to the startup folder itself.
                                    // EnsureUnderAppFolder throws for any path that resolves
                                    // outside the startup folder, which sends control to the catch
                                    // below.
                                    newPath = EnsureUnderAppFolder(curPath + xn.Attributes["Folder"].Value);
                                    string appFile = EnsureUnderAppFolder(Path.Combine(newPath, xn.FirstChild.Value));
                                    if (!Directory.Exists(newPath))
                                        Directory.CreateDirectory(newPath);

                                    #region args
                                    args.AppPath = newPath;
                                    args.CurrentFile = xn.FirstChild.Value;
                                    // A Size attribute that is not numeric throws here and fails
                                    // the whole update.
                                    args.FileSize = Convert.ToDouble(xn.Attributes["Size"].Value);
                                    args.BytesDownload = 0.0;
                                    #endregion

                                    // Download the file 
                                    loader.GetServerFile(appFile, downloadLocation + "/" + xn.Attributes["Folder"].Value + "/" + xn.FirstChild.Value);
                                    FileDownloaded(this, args);
                                }
                                // The server manifest becomes the local one only after every
                                // changed file has been downloaded, so an interrupted run keeps
                                // the old comparison basis.
                                File.Copy(curPath + "update2.xml", curPath + "update.xml", true);
                            }
                        }
                        else
                        {
                            // No download happens here, but config stays true, so UpdateConfig
                            // still runs and Updated is still raised.
                            MessageBox.Show("The server version of the file may have a lower.", "Notify[알림]", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        }
                    }
                    catch (Exception e)
                    {
                        // Deleting update.xml sends the next run down the no-manifest path, which
                        // wipes the folder and downloads everything. newPath holds whichever
                        // folder was set last, and a non-empty folder cannot be deleted this way.
                        config = false;
                        LogMessage(e, "StartUpdate");
                        try
                        {
                            if (File.Exists(curPath + "update.xml"))
                                File.Delete(curPath + "update.xml");

                            if (Directory.Exists(newPath))
                                Directory.Delete(newPath);
                            
                            // This wrapped exception is caught and logged by the handler just
                            // below, so execution continues and FailedUpdate is raised.
                            throw new ApplicationException("Could not update application", e);
                        }
                        catch (Exception ex)
                        {
                            LogMessage(ex, "Startupdate");
                        }
                    }
                    finally // 성공하든, 에러가 나든 실행된다
                    {
                        // Runs after success and failure alike, so the downloaded server manifest
                        // never remains for the next run.
                        if (File.Exists(curPath + "update2.xml"))
                            File.Delete(curPath + "update2.xml");
                    }
                    // Update the local XML file
                    try
                    {
                        // If UpdateConfig or an event handler throws, the user is warned and a
                        // wrapped exception leaves StartUpdate.
                        if (config)
                        {
                            UpdateConfig();
                            Updated(this, args);
                        }
                        else
                        {
                            FailedUpdate(this, args);
                        }

                        LogMessage(@"Hello from My Post Processor");
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Could not download file. [파일을 받을 수 없습니다.]After checking the program is already running Please contact administrator[프로그램이 이미 실행중인지 확인 후 관리자에게 문의하세요.]", "Notify[알림]", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        LogMessage(e, "StartUpdate");
                        throw new ApplicationException("The NORVIDORAppUpdater configuration files may not have been updated.", e);
                    }
                    #endregion
                }
            }
            else
            {
                // A fresh args with no data, so FailedUpdate handlers see only empty fields here.
                args = new UpdaterEventArgs();
                FailedUpdate(this, args);
            }
        }

        /// <summary>
        /// Reads the local manifest and downloads the server manifest
        /// </summary>
        /// <returns>Returns the file list of the server manifest, otherwise null</returns>
        private XmlNodeList CheckManifest()
        {
            // The local values are read only if update.xml exists; otherwise currentVersion,
            // updated, currentSync and xnlOld keep whatever they held before (null on the first
            // call). The server manifest is then fetched and parsed. Any failure, such as a
            // missing element or an unparsable Size, is logged and yields null.
            XmlDocument newdoc = new XmlDocument();
            try
            {
                // Check for a local update.xml and load the file if found
                if (File.Exists(curPath + "update.xml"))
                {
                    newdoc.Load(curPath + "update.xml");
                    XmlNodeList xnlL = newdoc.GetElementsByTagName("Version");
                    currentVersion = xnlL[0].FirstChild.Value;

                    xnlL = newdoc.GetElementsByTagName("Updated");
                    updated = xnlL[0].FirstChild.Value;

                    #region [2007-11-06]
                    xnlL = newdoc.GetElementsByTagName("Sync");
                    currentSync = xnlL[0].FirstChild.Value;

                    xnlL = newdoc.GetElementsByTagName("Files");
                    // An empty Size attribute counts as 0; any other text goes through
                    // double.Parse and throws if it is not numeric.
                    if (xnlL[0].Attributes["Size"].Value.Length == 0)
                        currentTotalSize = 0;
                    else
                        currentTotalSize = double.Parse(xnlL[0].Attributes["Size"].Value);
                    #endregion

                    // This node list stays bound to the local document after newdoc is reassigned
                    // below, so CheckToDownload can still read it later.
                    xnlOld = newdoc.GetElementsByTagName("File");

                    newdoc = new XmlDocument();
                }
                // The server manifest is always fetched from update.xml under the base URL and
                // saved locally as update2.xml.
                loader.GetServerFile(curPath + "update2.xml", downloadLocation + "/update.xml");

                newdoc.Load(curPath + "update2.xml");
                XmlNodeList xnl = newdoc.GetElementsByTagName("Version");
                newVersion = xnl[0].FirstChild.Value;

                #region [2007-11-06]
                xnl = newdoc.GetElementsByTagName("Sync");
                NewSync = xnl[0].FirstChild.Value;

                xnl = newdoc.GetElementsByTagName("Files");
                if (xnl[0].Attributes["Size"].Value.Length == 0)
                    NewTotalSize = 0;
                else
                    NewTotalSize = double.Parse(xnl[0].Attributes["Size"].Value);
                #endregion

                xnl = newdoc.GetElementsByTagName("File");

                return xnl;

            }
            catch (Exception e)
            {
                LogMessage(e, "StartUpdate");
                return null;
            }
        }

        /// <summary>
        /// LogMessage
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="tfunc"></param>
        public void LogMessage(Exception ex, string tfunc)
        {
            Exception e;
            // The outer message comes first. Each inner message follows in brackets with tfunc
            // after it, so tfunc appears once per inner exception and not at all when there is
            // none. Example: outer "A" with inners "B" and "C" and tfunc "X" gives "A [B] X [C]
            // X".
            string message = ex.Message;
            for (e = ex.InnerException; e != null; e = e.InnerException)
            {
                message = message + " [" + e.Message + "] " + tfunc;
            }

            LogMessage(message);
        }

        /// <summary>
        /// LogMessage
        /// </summary>
        /// <param name="message"></param>
        public void LogMessage(string message)
        {
            // Each line is prefixed with the local short date and time, then appended to
            // NORVIDORAppUpdater.txt in the startup folder.
            message = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString()
                + " - " + message;

            string logFilePath = this.rootPath + Path.DirectorySeparatorChar + "NORVIDORAppUpdater.txt";

            // Write errors are swallowed, so a log that cannot be written never interrupts an
            // update.
            try
            {
                using (FileStream fs = new FileStream(logFilePath, FileMode.Append, FileAccess.Write))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.WriteLine(message);
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// BytesDownloaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BytesDownloaded(object sender, double e)
        {
            try
            {
                // Progress reported before the first StartUpdate call has no args to fill, so it
                // is dropped.
                if (args == null) return;
                args.BytesDownload = e;
                ByteDownloaded(sender, args);
            }
            catch (Exception)
            {
                // If a ByteDownloaded handler throws, the user sees an error and Environment.Exit
                // ends the whole process.
                MessageBox.Show("[ Error ]\r\n1. Update list in the server is different with update files. (exe, dll, ...)\r\n2. Please check the update list.\r\n3. Execute program (AutoUpgrade Maker.exe) !!", "Check", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.ExitThread();
                Environment.Exit(0);
                Application.Exit();
            }
        }

        /// <summary>
        /// CheckRunFile(xnl)
        /// </summary>
        /// <param name="xnl"></param>
        private void CheckRunFile(XmlNodeList xnl)
        {
            // Handles each manifest entry whose local folder exists and whose name ends in "exe"
            // (any case). For each one it looks for running processes with the file's name minus
            // its extension and asks the user about them. This also overwrites the newPath field,
            // which StartUpdate's failure cleanup later uses.
            foreach (XmlNode xn in xnl)
            {
                newPath = curPath + xn.Attributes["Folder"].Value;
                if (Directory.Exists(newPath))
                {
                    switch (xn.FirstChild.Value.Substring(xn.FirstChild.Value.Length - 3).ToUpper())
                    {
                        case "EXE":
                            Process[] myProcesses;

                            // Drops the last four characters, for example "Viewer.exe" becomes
                            // process name "Viewer".
                            myProcesses = Process.GetProcessesByName(xn.FirstChild.Value.Substring(0, xn.FirstChild.Value.Length - 4));

                            if (myProcesses.Length > 0)
                            { 
                                string prgName = "[" + myProcesses[0].ProcessName + "]This update contains a list of running Program.To update the system normally, you must shut down [" + myProcesses[0].ProcessName + "]Would you like to terminate a runnig program?";
                                if (MessageBox.Show(prgName, "Notify[알림]", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                                {
                                    for (int i = 0; i < myProcesses.Length; i++)
                                    {
                                        myProcesses[i].CloseMainWindow();
                                        // CloseMainWindow only asks the program to close; Kill
                                        // then stops it at once.
                                        myProcesses[i].Kill();
                                    }
                                }
                                else
                                {
                                    // Declining ends this process as well, so no update takes
                                    // place.
                                    Application.ExitThread();
                                    Environment.Exit(0);
                                    Application.Exit();
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// DeleteAllFile(string)
        /// </summary>
        /// <param name="sPath"></param>
        private void DeleteAllFile(string sPath)
        {
            // Deletes the files directly in sPath, except for a kept set: the running executable,
            // both manifests, the updater settings, logo.ico, and the executable's .pdb,
            // .vshost.exe and .config companions. It then deletes every subfolder except XmlFiles,
            // with all their contents. sPath must end with a separator because the kept names are
            // appended to it directly. Every check upper-cases both sides, so case is ignored.
            // Each failure is shown in a message box and skipped.
            try
            {
                string[] strFiles = Directory.GetFiles(sPath);
                foreach (string strFile in strFiles)
                {
                    // This is a containment test rather than an equality test: any file whose full
                    // path contains the executable's path is kept.
                    if ((strFile.ToUpper().IndexOf(Application.ExecutablePath.ToUpper()) < 0) &&
                        (strFile.ToUpper() != (sPath + "update.xml").ToUpper()) &&
                        (strFile.ToUpper() != (sPath + "update2.xml").ToUpper()) &&
                        (strFile.ToUpper() != (sPath + "NORVIDORAppUpdater.xml").ToUpper()) &&
                        (strFile.ToUpper() != (sPath + "logo.ico").ToUpper()) &&
                        (strFile.ToUpper() != (sPath + AssemblyName.GetAssemblyName(Application.ExecutablePath).Name.ToUpper() + ".pdb").ToUpper()) &&
                        (strFile.ToUpper() != (sPath + AssemblyName.GetAssemblyName(Application.ExecutablePath).Name.ToUpper() + ".vshost.exe").ToUpper()) &&
                        (strFile.ToUpper() != (sPath + AssemblyName.GetAssemblyName(Application.ExecutablePath).Name.ToUpper() + ".exe.config").ToUpper()) &&
                        (strFile.ToUpper() != (sPath + AssemblyName.GetAssemblyName(Application.ExecutablePath).Name.ToUpper() + ".vshost.exe.config").ToUpper()) &&
                        (strFile.ToUpper() != (sPath + @"XmlFiles\Settings.xml").ToUpper())
                        )
                    {
                        try
                        {
                            File.Delete(strFile);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.Message, AssemblyName.GetAssemblyName(Application.ExecutablePath).Name);
                        }
                    }
                }

                string[] strFolders = Directory.GetDirectories(sPath);
                foreach (string strFolder in strFolders)
                {
                    // The XmlFiles folder and everything in it survive the wipe.
                    if (strFolder.ToUpper() != (sPath + "XmlFiles").ToUpper())
                    {
                        try
                        {
                            Directory.Delete(strFolder, true);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.Message, AssemblyName.GetAssemblyName(Application.ExecutablePath).Name);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, AssemblyName.GetAssemblyName(Application.ExecutablePath).Name);
            }
        }

        /// <summary>
        /// GetAllFile(XmlNodeList)
        /// </summary>
        /// <param name="xnl"></param>
        private void GetAllFile(XmlNodeList xnl)
        {
            // Raises Updating, then downloads each manifest entry into its folder and raises
            // FileDownloaded after each one. Any exception stops the loop and propagates to
            // StartUpdate, which leaves update.xml uncopied.
            Updating(this, args);
                            //update.xml에 나와 있는 파일 목록을 모두 업데이트 하기.
            foreach (XmlNode xn in xnl)
            {
                               
                // An empty Folder puts the file in the startup folder. Otherwise a separator is
                // appended so the file name can be concatenated after it.
                if (xn.Attributes["Folder"].Value == "")
                    newPath = curPath;
                else
                    newPath = EnsureUnderAppFolder(curPath + xn.Attributes["Folder"].Value + Path.DirectorySeparatorChar);
                string appFile = EnsureUnderAppFolder(newPath + xn.FirstChild.Value);
                if (!Directory.Exists(newPath))
                    Directory.CreateDirectory(newPath);

                #region args
                args.AppPath = newPath;
                args.CurrentFile = xn.FirstChild.Value;
                args.FileSize = Convert.ToDouble(xn.Attributes["Size"].Value);
                args.BytesDownload = 0.0;
                #endregion

                string tPath;
                if (xn.Attributes["Folder"].Value == "")
                {                   
                    tPath = downloadLocation;
                }
                else
                {
                    if (xn.Attributes["Folder"].Value.Split('\\').Length > 0)
                    {
                        // Backslashes become URL slashes. Example: Folder "lib\x86" and file
                        // "a.dll" give downloadLocation + "/lib/x86/a.dll".
                        string mPath = xn.Attributes["Folder"].Value.Replace("\\", "/");
                        tPath = downloadLocation + "/" + mPath;
                    }
                    else
                        tPath = downloadLocation + "/" + xn.Attributes["Folder"].Value;
                }
                // Download the file 
                loader.GetServerFile(appFile, tPath + "/" + xn.FirstChild.Value);
                FileDownloaded(this, args);
            }
            // The server manifest becomes the local one only after all files have arrived.
            System.IO.File.Copy(curPath + "update2.xml", curPath + "update.xml", true);
        }

        /// <summary>
        /// Returns the given path if it lies within the application folder
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string EnsureUnderAppFolder(string path)
        {
            // Both paths are resolved with GetFullPath, so ".." segments collapse before the
            // check. Example: with curPath "C:\App\", the path "C:\App\..\x.dll" resolves to
            // "C:\x.dll" and is rejected. The caller's path is returned unchanged, not its
            // resolved form.
            string basePath = Path.GetFullPath(curPath);
            // The trailing separator stops a sibling such as "C:\App2\x" from passing as under
            // "C:\App".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            // Also accepts the base folder itself written without its trailing separator.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(fullPath + Path.DirectorySeparatorChar, basePath, StringComparison.OrdinalIgnoreCase))
                throw new ApplicationException("The path lies outside the application folder: " + path);
            return path;
        }

        /// <summary>
        /// UpdateTotalSize(xnl)
        /// </summary>
        /// <param name="xnl"></param>
        private void UpdateTotalSize(XmlNodeList xnl)
        {
            // Resets the total and the list, then keeps only the entries that CheckToDownload
            // flags. A missing Size or CreateTime attribute throws out of this method and fails
            // the update.
            args.TotalSize = 0.0;
            updateNode.Clear();

            foreach (XmlNode xn in xnl)
            {
                if (CheckToDownload(xn.Attributes["Folder"].Value, xn.FirstChild.Value, xn.Attributes["Size"].Value, xn.Attributes["CreateTime"].Value) == true)
                {
                    args.TotalSize += Convert.ToDouble(xn.Attributes["Size"].Value);
                    updateNode.Add(xn);
                }
            }
        }

        /// <summary>
        /// CheckToDownload
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="fileName"></param>
        /// <param name="size"></param>
        /// <param name="createTime"></param>
        /// <returns></returns>
        private bool CheckToDownload(string folder, string fileName, string size, string createTime)
        {
            // Looks up the entry in the old local manifest by exact Folder + separator + name. A
            // download is needed when the size differs, the new CreateTime sorts after the old one
            // as a string, or the local folder or file is missing. An entry absent from the old
            // manifest compares against size 0 and an empty CreateTime, so any nonzero size or
            // non-empty CreateTime flags it.
            try
            {
                string oldFile;
                double oldSize = 0;
                string oldCT = string.Empty;

                for (int i = 0; i < this.xnlOld.Count; i++)
                {
                    // Old entries without a file name are skipped.
                    if (xnlOld[i].FirstChild == null)
                    {
                        continue;
                    }
                    oldFile = this.xnlOld[i].Attributes["Folder"].Value + Path.DirectorySeparatorChar + this.xnlOld[i].FirstChild.Value;

                    if (oldFile == (folder + Path.DirectorySeparatorChar + fileName))
                    {
                        oldSize = Convert.ToDouble(this.xnlOld[i].Attributes["Size"].Value);
                        oldCT = this.xnlOld[i].Attributes["CreateTime"].Value;
                        break;
                    }
                }

                string curFolder;
                if (folder.Length > 0)
                    curFolder = curPath + folder;
                else
                    curFolder = curPath;

                string curFile = Path.Combine(curFolder, fileName);

                // string.Compare uses culture-aware text order, so this time test holds only when
                // CreateTime values are written in a format whose text order matches time order.
                if (oldSize != Double.Parse(size) || (string.Compare(createTime, oldCT) > 0))
                {
                    return true;
                }
                else
                {
                    if (!Directory.Exists(curFolder) || !File.Exists(curFile))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception exx)
            {
                LogMessage(exx, "CheckToDownload");
                // Any error treats the file as unchanged, so it is not downloaded.
                return false;
            }
        }

        /// <summary>
        /// UpdateConfig()
        /// </summary>
        private void UpdateConfig()
        {
            // Open up the local config file so that we may update it with
            // the downloaded changes
            XmlNodeList xnl;
            // Sets the Updated flag in the local update.xml to "True", which StartUpdate checks on
            // the next run. A missing update.xml or Updated element throws here, and StartUpdate
            // reports that to the user.
            XmlDocument xmlLDoc = new XmlDocument();
            xmlLDoc.Load(curPath + Path.DirectorySeparatorChar + "update.xml");
            xnl = xmlLDoc.GetElementsByTagName("Updated");
            xnl[0].FirstChild.Value = "True";
            xmlLDoc.Save(curPath + "update.xml");
        }
        #endregion Methods
    }
}
