/*
 * Downloads an archive from the configured URL on a background thread and shows its progress in
 * this window. It then writes the archive to the install folder, ends running "EDR Load Out"
 * processes and hands the archive to PackageManager to unpack. The Loaded event starts the chain
 * through StartUpdate, and the download callbacks pass their work back to the UI thread through
 * the Dispatcher. A timer closes the window if no progress has been drawn.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using RJH.Utils.WebDownload;
using System.IO;

namespace Update
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public String Version = "v1.0.0";

        private DispatcherTimer timer;
        private DownloadThread dl;

        public String _installPath;
        /// <summary>
        /// When true, error message boxes are skipped and failures only close the window.
        /// </summary>
        public bool _isSilent;


        public MainWindow()
        {
            timer = new DispatcherTimer();
            // Ticks every 20 seconds, but it acts only while the progress bar still has zero
            // width.
            timer.Interval = TimeSpan.FromSeconds( 20 );
            timer.Tick += new EventHandler( timer_tick );

            InitializeComponent();

            dl = new DownloadThread();

            _installPath = App.AppPath + "\\EDR Load Out\\";
        }

        void timer_tick( object sender, EventArgs e )
        {
            // Width stays 0 until progress reaches at least 1%, because the percentage is
            // truncated. For example, 500 KB of 100 MB gives 0.
            if ( this.ProgressBar_rect.Width == 0 )
            {
                timer.Stop();
                dl.Abort();
                if ( !_isSilent )
                    MessageBox.Show( "Timeout", "Error" );
                this.Close();
            }
        }

        public void StartUpdate()
        {
            download();
        }

        private void download()
        {
            string url = System.Configuration.ConfigurationManager.AppSettings["downloadUrl"];

            timer.Start();

            dl.DownloadUrl = url;
            // These handlers are added on every call, so calling download twice would fire each
            // callback twice.
            dl.ProgressCallback += new DownloadProgressHandler( DownloadProgressCallback );
            dl.CompleteCallback += new DownloadCompleteHandler( DownloadCompleteCallback );

            Thread thread = new Thread( dl.Download );
            thread.IsBackground = true;
            thread.Start();

            MiniStatus_txtblck.Text = "Downloading";
            ProgressBar_rect.Width = 0;
            Status_txtblck.Text = "Downloading EDR Load Out " + Version;
        }

        void DownloadProgressCallback( int bytesSoFar, int totalBytes )
        {
            // The callback runs on the download thread, so the UI work is sent to the UI thread.
            this.Dispatcher.Invoke( () =>
            {
                MiniStatus_txtblck.Text = "Downloading: " + FormatBytes( bytesSoFar ) + " / " + FormatBytes( totalBytes );
                // The long cast keeps bytesSoFar * 100 from overflowing int. For example,
                // 5,000,000 of 10,000,000 gives 50, and 50 * 248 / 100 gives a width of 124; 248
                // is the full width set on completion.
                int _width = ( int ) ( ( long ) bytesSoFar * 100 / totalBytes );
                ProgressBar_rect.Width = _width * 248 / 100;
            } );
        }

        void DownloadCompleteCallback( byte[] dataDownloaded )
        {
            if ( !Directory.Exists( _installPath ) )
                Directory.CreateDirectory( _installPath );

            string file = _installPath + @"data.7z";

            // The file is written inside Invoke, so the write and the install both run on the UI
            // thread.
            this.Dispatcher.Invoke( () =>
            {
                using ( BinaryWriter writer = new BinaryWriter( new FileStream( file, FileMode.Create ) ) )
                    writer.Write( dataDownloaded );

                this.ProgressBar_rect.Width = 248;
                InstallUpdate( file );
            } );
        }

        public void InstallUpdate( string file )
        {
            try
            {
                // Running instances are ended before the archive is unpacked into their folder.
                KillProcess();

                // unpack the 7z file that was downloaded
                string fullName = file.Replace( System.IO.Path.GetFileName( file ), "" );

                PackageManager pm = new PackageManager();
                pm.window = this;
                pm.BeginUnpack( file, fullName );
            }
            catch
            {
                if ( !_isSilent )
                    MessageBox.Show( "The update could not be installed.", "Error" );
                Close();
            }
        }

        private void Cancel_btn_Click( object sender, RoutedEventArgs e )
        {
            Close();
        }

        public string FormatBytes( long bytes )
        {
            string[] Suffix = { "GB", "MB", "KB", "B" };

            long max = ( long ) Math.Pow( 1024, Suffix.Length - 1 );
            foreach ( string order in Suffix )
            {
                // Tries GB, then MB, KB and B until bytes is strictly greater than that unit. For
                // example, 1536 gives "1.5 KB", while exactly 1024 gives "1024 B".
                if ( bytes > max )
                    return String.Format( "{0} {1}", ( decimal ) bytes / max, order );
                max /= 1024;
            }

            return "0 B";
        }

        public void KillProcess()
        {
            Process[] processes = Process.GetProcesses();

            for ( int i = 0; i < processes.Length; i++ )
            {
                Process process = processes[i];

                // Names must match exactly, and a failed Kill, such as a process that has already
                // exited, is ignored.
                if ( process.ProcessName == "EDR Load Out" )
                {
                    try
                    {
                        process.Kill();
                    }
                    catch { }
                }
            }
        }

        public void StartProcess()
        {
            try
            {
                // The path is built from App.AppPath, and any error starting the program is
                // ignored.
                Process.Start( App.AppPath + "\\EDR Load Out.exe" );
            }
            catch { }
        }

        private void Window_Loaded_1( object sender, RoutedEventArgs e )
        {
            StartUpdate();
        }
    }
}
