/*
 * Keeps a local program up to date and then launches it. At startup it reads the product version
 * of the local executable and compares it with the "Version" value in a JSON file fetched from the
 * release server. If the executable is missing or the server offers a newer version, the current
 * file is renamed to a ".old" backup and the new one is downloaded in the background, with the
 * percentage shown in the status label. When the download ends, the executable (new or restored)
 * is started and the window closes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;

namespace ElraRen
{
    /// <summary>
    /// Interaktionslogik für "MainWindow.xaml"
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// A relative path, so every file check, rename and start resolves it against the process's
        /// current working directory.
        /// </summary>
        public const String exeName = "JALBEDEX Briefing.exe";
        bool downloadCompleted;
        private const string newestVersionUrl = "https://releases.example/briefing/newestVersion.json";
        private const string newestExeUrl = "https://releases.example/briefing/JALBEDEX%20Briefing.exe";

        public MainWindow()
        {
            InitializeComponent();
            System.Threading.Thread.Sleep(1000);
            if (mainExecutableExists())
            {
                statusLBL.Content = "Prüfen auf neue Updates";
                if (isNewUpdateAvailable())
                {
                    DownloadAndInstallNewestVersion();
                }
                else
                {
                    System.Diagnostics.Process.Start(exeName);
                    //Erst schließen, nachdem StartupUri das Fenster angezeigt hat
                    Dispatcher.BeginInvoke(new Action(this.Close));
                }
            }
            else
            {
                DownloadAndInstallNewestVersion();
            }
        }

        public bool mainExecutableExists()
        {
            if (File.Exists(exeName))
            {
                return true;
            }
            return false;
        }

        public static bool isNewUpdateAvailable()
        {
            System.Version version = getVersion();
            try
            {
                // The comparison is numeric per component, so 1.10.0 counts as newer than 1.9.0;
                // only a failed web request is treated as "no update".
                return getNewestVersionAvailable() > version;
            }
            catch (WebException)
            {
                //Server nicht erreichbar: vorhandene Version starten
                return false;
            }
        }

        //Holt die Programm Versionsnummer aus der .exe Datei
        public static System.Version getVersion()
        {
            return System.Version.Parse(FileVersionInfo.GetVersionInfo(exeName).ProductVersion);
        }

        private static System.Version getNewestVersionAvailable()
        {
            WebClient client = new WebClient();
            // Expects a JSON object whose "Version" property is a string such as "2.1.0".
            return System.Version.Parse((String)JObject.Parse(client.DownloadString(newestVersionUrl))["Version"]);
        }

        void DownloadAndInstallNewestVersion()
        {
            // An earlier backup is removed first, because File.Move throws when the target name
            // already exists.
            if (File.Exists("JALBEDEX Briefing.exe.old"))
            {
                File.Delete("JALBEDEX Briefing.exe.old");
            }
            if (mainExecutableExists())
            {
                // The current executable is kept as a backup so it can be restored if the download
                // fails.
                File.Move(exeName, "JALBEDEX Briefing.exe.old");
            }
            WebClient client = new WebClient();
            client.DownloadFileAsync(new Uri(newestExeUrl), exeName);
            client.DownloadFileCompleted += (sender, e) =>
            {
                downloadCompleted = true;
                // On cancel or error, the partial file is deleted and the backup moved back, so a
                // previously working executable stays usable.
                if (e.Cancelled || e.Error != null)
                {
                    File.Delete(exeName);
                    if (File.Exists("JALBEDEX Briefing.exe.old"))
                    {
                        File.Move("JALBEDEX Briefing.exe.old", exeName);
                    }
                }
                // If there was no backup and the download failed, nothing is started and the
                // window simply closes.
                if (mainExecutableExists())
                {
                    System.Diagnostics.Process.Start(exeName);
                }
                this.Close();
            };
            client.DownloadProgressChanged += Client_DownloadProgressChanged;
        }

        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            statusLBL.Content = "Herunterladen der neuen Version " + e.ProgressPercentage + "%";
        }
    }
}
