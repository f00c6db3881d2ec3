/*
 * Turns the shell's icon for a file into a WPF BitmapImage. SHGetFileInfo returns a native icon
 * handle, which is drawn to a GDI+ bitmap, saved as PNG into memory and decoded by WPF. After that
 * the intermediate objects and the handle are released.
 */
namespace Launcher {
    public class IconExtractor {
        private const int SHGFI_ICON = 256;
        private const int SHGFI_SMALLICON = 1;
        private const int SHGFI_LARGEICON = 0;
        [System.Runtime.InteropServices.DllImport("Shell32.dll", EntryPoint = "SHGetFileInfo")]
        public static extern System.IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref Launcher.IconExtractor.SHFILEINFO psfi, int cbFileInfo, uint uFlags);
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern bool DestroyIcon(System.IntPtr hIcon);
        public static System.Windows.Media.Imaging.BitmapImage GetIcon(string file) {
            SHFILEINFO fileInfo = new SHFILEINFO();
            // SHGFI_ICON asks the shell to put an icon handle in hIcon; the struct size tells it
            // the size of the buffer it fills.
            SHGetFileInfo(file, 0, ref fileInfo, System.Runtime.InteropServices.Marshal.SizeOf(fileInfo), SHGFI_ICON);
            System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(fileInfo.hIcon);
            System.Drawing.Bitmap bitmap = icon.ToBitmap();
            System.GC.Collect();

            System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            // PNG keeps the icon's alpha channel through the round trip into WPF.
            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            image.BeginInit();
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            // OnLoad makes EndInit decode the whole image, so the stream can be disposed right
            // after and the image stays usable.
            image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            image.StreamSource = stream;
            // Decoding at the bitmap's own size keeps the icon at its native pixel dimensions.
            image.DecodePixelHeight = bitmap.Height;
            image.DecodePixelWidth = bitmap.Width;
            image.EndInit();
            image.StreamSource.Dispose();
            stream.Dispose();
            // Icon.FromHandle does not own the handle that SHGetFileInfo returned, so it is
            // destroyed here once the bitmap and icon made from it are disposed.
            bitmap.Dispose();
            icon.Dispose();
            DestroyIcon(fileInfo.hIcon);
            System.GC.Collect();
            return image;
        }
        /// <summary>
        /// Managed copy of the native SHFILEINFO; the field order and fixed string lengths must
        /// match the native layout so Marshal.SizeOf and the shell agree.
        /// </summary>
        public struct SHFILEINFO {
            public System.IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szDisplayName;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }
    }
}
