using System;
using System.Threading;
using System.Windows;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Common;

namespace Update
{
    public class PackageManager
    {
        public MainWindow window;

        /// <summary>
        /// Unpacks the 7z archive into the folder, overwriting what is there, on a background
        /// thread; then starts the program and closes the window on the window's dispatcher. A
        /// failure is reported, unless silent, and closes the window.
        /// </summary>
        public void BeginUnpack(string file, string folder)
        {
            new Thread(() =>
            {
                try
                {
                    using (SevenZipArchive archive = SevenZipArchive.Open(file))
                    {
                        archive.WriteToDirectory(folder, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                    }
                    window.Dispatcher.Invoke(new Action(() =>
                    {
                        window.StartProcess();
                        window.Close();
                    }));
                }
                catch
                {
                    window.Dispatcher.Invoke(new Action(() =>
                    {
                        if (!window._isSilent)
                            MessageBox.Show("The update could not be installed.", "Error");
                        window.Close();
                    }));
                }
            }) { IsBackground = true }.Start();
        }
    }
}
