/*
 * Shows a search box over a background picture and opens a Bing web search for the entered text.
 * On load, the stored settings choose either a user-picked local image or the current image from
 * Bing's archive feed. The Bing path first shows the cached copy under SettingsFolder\Bing, then
 * downloads a fresh one on a background thread and swaps it in through the Dispatcher. Images go
 * through LoadDecodedThumbnail, whose null result on failure lets callers fall back to the bundled
 * bkg.jpg. Focus changes on the text box run the Extend and Contract storyboards.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Weather;
using System.Threading;
using System.Windows.Media;
using System.IO;
using MetroSidebarTile;
using System.Windows.Input;
using System.Xml;
using System.Diagnostics;

namespace WebSearch
{
    public partial class MainControl : System.Windows.Controls.UserControl
    {
        SettingsManager _settingsManager = new SettingsManager();
        public static string AppPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        
        public SettingsWindow _settingsWindow = new SettingsWindow();
        /// <summary>
        /// Holds "1" when the custom background is in use and "0" otherwise; the download thread
        /// reads it again before replacing the image.
        /// </summary>
        string _iscustome;
        /// <summary>
        /// Path of the chosen background file, assigned only when the stored setting is non-empty.
        /// </summary>
        string _file;

        public MainControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Custom mode needs both isCustome equal to "1" and a non-empty file; any other
        /// combination runs the Bing path. Refresh calls this again after the settings window
        /// saves.
        /// </summary>
        public void Load()
        {
              string file = _settingsManager.GetSetting("file");
              string iscustome = _settingsManager.GetSetting("isCustome");

              if (!string.IsNullOrEmpty(iscustome) && iscustome == "1")
              {
                  _iscustome = "1";
              }
              else
              {
                  _iscustome = "0";
              }

              if (!string.IsNullOrEmpty(file))
              {
                  _file = file;
              }
              else
              {
                  // Custom mode without a file has nothing to show, so it drops to the online
                  // path.
                  _iscustome = "0";
              }

              if (_iscustome == "1")
              {
                  LoadLocal();
              }
              else
              {
                  LoadOnline();
              }
               
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _settingsManager.ID = this;
            try
            {
                // A missing or unreadable icon is ignored so the control still loads.
                search_img.Source = new BitmapImage(new Uri(_settingsManager.Path + "icon.png", UriKind.Absolute));
            }
            catch
            {
            }

            Load();
        }

        /// <summary>
        /// Falls back to the bundled bkg.jpg when the chosen file is missing or fails to load,
        /// including when it does not decode as an image.
        /// </summary>
        private void LoadLocal()
        {
            try
            {
                if (File.Exists(_file))
                {
                    // LoadDecodedThumbnail returns null instead of throwing, so ?? moves on to the
                    // bundled image when the chosen file does not decode.
                    this.bkg_img.Source = LoadDecodedThumbnail(_file, 264) ?? LoadDecodedThumbnail(_settingsManager.Path + "bkg.jpg", 264);
                }
                else
                {
                    this.bkg_img.Source = LoadDecodedThumbnail(_settingsManager.Path + "bkg.jpg", 264);
                }
            }
            catch
            {
                try
                {
                    this.bkg_img.Source = LoadDecodedThumbnail(_settingsManager.Path + "bkg.jpg", 264);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Shows the cached Bing image at once, or the bundled one, and then refreshes the cache
        /// off the UI thread so the download does not block the control.
        /// </summary>
        private void LoadOnline()
        {
            try
            {
                
                    if (File.Exists(_settingsManager.SettingsFolder + "Bing\\bkg.jpg"))
                    {
                        this.bkg_img.Source = LoadDecodedThumbnail(_settingsManager.SettingsFolder + "Bing\\bkg.jpg", 264) ?? LoadDecodedThumbnail(_settingsManager.Path + "bkg.jpg", 264);
                    }
                    else
                    {
                        this.bkg_img.Source = LoadDecodedThumbnail(_settingsManager.Path + "bkg.jpg", 264);
                    }
                
            }
            catch
            {

            }

            // IsBackground lets the process exit without waiting for the download. The image is
            // set through Dispatcher.Invoke because bkg_img belongs to the UI thread.
            new Thread(() =>
            {
                try
                {
                    // _iscustome is checked after the download because the user may have switched
                    // to a custom background while it ran.
                    if (GetBackground() && _iscustome != "1")
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.bkg_img.Source = LoadDecodedThumbnail(_settingsManager.SettingsFolder + "Bing\\bkg.jpg", 264);
                        }));
                    }
                }
                catch
                {
                }
            })
            { IsBackground = true }.Start();
        }
        
        
        public void Refresh()
         {                      
            Load();                                                                         
         }

        private void me_Unloaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void Search_txtbx_GotFocus(object sender, RoutedEventArgs e)
        {
            
            // A missing resource key yields null here, and Begin then throws.
            Storyboard extend = (Storyboard)this.Resources["Extend"];
            extend.Begin();
        }

        private void Search_txtbx_LostFocus(object sender, RoutedEventArgs e)
        {
 
            Storyboard contract = (Storyboard)this.Resources["Contract"];
            contract.Begin();
        }

        /// <summary>
        /// Saves the current Bing image to SettingsFolder\Bing\bkg.jpg and returns true when that
        /// file is usable. The cache counts as current when its length equals the response
        /// ContentLength, and then no bytes are read. Any exception, including a failed lookup of
        /// the image name, yields false.
        /// </summary>
        public bool GetBackground()
        {
            bool result = false;
            System.Net.WebResponse webResponse = null;
            try
            {
                if (!Directory.Exists(_settingsManager.SettingsFolder + "Bing\\"))
                {
                    Directory.CreateDirectory(_settingsManager.SettingsFolder + "Bing\\");
                }

                // GetBackgroundName returns a site-relative path, so it is appended to the host.
                string URL = "http://www.bing.com" + GetBackgroundName();
                string fileName = _settingsManager.SettingsFolder + "Bing\\bkg.jpg";

                System.Net.HttpWebRequest webrequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(URL);
                webResponse = webrequest.GetResponse();
                // ContentLength is -1 when the server sends none; Convert.ToInt32(-1) then makes
                // ReadBytes throw, and the outer catch leaves the result false.
                long size = webResponse.ContentLength;
                
                // check if file exist
                byte[] receivedBytes;
                if (File.Exists(fileName))
                {
                    // check the file size
                    FileInfo info = new FileInfo(fileName);
                    // Equal lengths are taken as the same image; for example, a 250000-byte file
                    // and a 250000-byte response skip the download.
                    if (info.Length != size)
                    {
                        Stream receiveStream = webResponse.GetResponseStream();
                        using (BinaryReader b = new BinaryReader(receiveStream))
                        {
                            receivedBytes = b.ReadBytes(Convert.ToInt32(size));
                            b.Close();
                        }
                        receiveStream.Close();
                        webResponse.Close();

                        // FileMode.Create truncates the old cache file before the new bytes are
                        // written.
                        FileStream stream = new FileStream(fileName, FileMode.Create);
                        using (BinaryWriter writer = new BinaryWriter(stream))
                        {
                            try
                            {
                                writer.Write(receivedBytes);

                                // IsValidImage reads the written file back from its start.
                                if (IsValidImage(writer.BaseStream)) 
                                {                                    
                                    result = true;
                                }
                                else
                                {
                                    // The invalid file stays on disk; the next LoadOnline still
                                    // tries it and falls back to bkg.jpg when it does not decode.
                                    result = false;
                                }
                            }
                            catch
                            {                           
                                result = false;
                            }
                            finally
                            {
                               stream.Close();
                               writer.Close();							
                            }
                        }
                     }
                    else
                    {
                        result = true;
                    }
                }
                else
                {
                    // With no cache yet, the same read, write and check run as in the branch
                    // above.
                    Stream receiveStream = webResponse.GetResponseStream();
                    using (BinaryReader b = new BinaryReader(receiveStream))
                    {
                        receivedBytes = b.ReadBytes(Convert.ToInt32(size));
                        b.Close();
                    }
                    receiveStream.Close();
                    webResponse.Close();

                    FileStream stream = new FileStream(fileName, FileMode.Create);
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        try
                        {
                            writer.Write(receivedBytes);
                            if (IsValidImage(writer.BaseStream))
                            {                                
                                result = true;
                            }
                            else
                            {                                
                                result = false;
                            }
                        }
                        catch
                        {
                            result = false;
                        }
                        finally
                        {
                            stream.Close();
                            writer.Close();
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // The response is closed on every path, also when the cache is current or a read
                // throws.
                if (webResponse != null)
                    webResponse.Close();
            }
            return result;
        }

        /// <summary>
        /// Accepts only streams that System.Drawing decodes as JPEG, BMP, GIF or PNG. An empty
        /// stream or any decode error returns false.
        /// </summary>
        public static bool IsValidImage(Stream imageStream)
        {
            try
            {
                if (imageStream.Length > 0)
                {
                    // Decoding starts at the stream's position, which a writer leaves at the end.
                    imageStream.Position = 0;
                    using (System.Drawing.Image newImage = System.Drawing.Image.FromStream(imageStream))
                        return newImage.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg)
                            || newImage.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Bmp)
                            || newImage.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Gif)
                            || newImage.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Png);

                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a frozen bitmap decoded to decodeSize pixels wide, with the height scaled to
        /// keep the aspect ratio; for example, 1920x1200 at 264 becomes 264x165. A relative path,
        /// missing file or decode error gives null, which callers use to fall back.
        /// </summary>
        public static BitmapSource LoadDecodedThumbnail(string filename, int decodeSize)
        {
            BitmapImage img = new BitmapImage();
            try
            {
                img.BeginInit();
                img.UriSource = new Uri(filename);
                // OnLoad reads the whole file during EndInit, so the file is not held open and the
                // cache can be rewritten later.
                img.CacheOption = BitmapCacheOption.OnLoad;                
                img.DecodePixelWidth = decodeSize;
                img.EndInit();
                // Freezing makes the bitmap read-only and usable from threads other than the one
                // that created it.
                img.Freeze();
                
            }
            catch (Exception) { img = null; }
            return img;
        }

        private void bkg_img_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Moving focus out of the text box fires LostFocus, which runs the Contract
            // storyboard.
            this.Search_txtbx.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
        }

        private void Search_txtbx_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Search_txtbx.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
            }

            // Escape only leaves the box, while Enter also starts the search.
            if (e.Key == Key.Return)
            {
                this.Search_txtbx.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                VisitBing();
            }
        }
        
        /// <summary>
        /// Opens a Bing search for the box text through the shell's handler for http URLs; blank or
        /// whitespace-only text does nothing. Process.Start runs on a background thread, and its
        /// failures are ignored.
        /// </summary>
        public void VisitBing()
        {

            string search = Search_txtbx.Text;

            if (!string.IsNullOrWhiteSpace(search))
            {
                new Thread(() =>
                    {
                        try
                        {
                            Process.Start("http://www.bing.com/search?q=" + MainControl.UrlEncode(search));
                        }
                        catch
                        {
                        }
                    }) { IsBackground = true }.Start(); 
            }

        }
        
        private void search_img_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Search_txtbx.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
            VisitBing();
        }

        /// <summary>
        /// Percent-encodes a query value: every escape's hex digits are uppercased, ( ) $ ! * ' are
        /// escaped too, and %7E goes back to ~. For example, a b(c)'s becomes a%20b%28c%29%27s.
        /// Null or empty input gives an empty string.
        /// </summary>
        public static string UrlEncode(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            
            value = Uri.EscapeDataString(value);

            // Only pairs written with lowercase letters change; for example, %2f becomes %2F.
            value = Regex.Replace(value, "(%[0-9a-f][0-9a-f])", c => c.Value.ToUpper());

            value = value.Replace("(", "%28")
                .Replace(")", "%29").Replace("$", "%24")
                .Replace("!", "%21").Replace("*", "%2A")
                .Replace("'", "%27");

            value = value.Replace("%7E", "~");
            return value;
        }


        /// <summary>
        /// Fetches the feed through GetXml and returns the text of /images/image/url. An empty
        /// response makes LoadXml throw, and a missing node throws on InnerXml; GetBackground
        /// catches both.
        /// </summary>
        public string GetBackgroundName()
        {

            XmlDocument doc = new XmlDocument();
            // A null resolver keeps LoadXml from fetching external DTDs or entities.
            doc.XmlResolver = null;
            doc.LoadXml(GeneralHelper.GetXml("http://www.bing.com/HPImageArchive.aspx?format=xml&idx=0&n=1&mkt=en-US"));
            return doc.SelectSingleNode("/images/image/url").InnerXml;
        }
        
        /// <summary>
        /// The search icon takes clicks only when the text has a non-whitespace character, while
        /// the italic placeholder hides as soon as any character, even a space, is typed.
        /// </summary>
        private void Search_txtbx_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(Search_txtbx.Text))
            {
                search_img.IsHitTestVisible = true;
            }
            else
            {
                search_img.IsHitTestVisible = false;
            }

            if (!string.IsNullOrEmpty(Search_txtbx.Text))
            {
                SearchItalic_txtblck.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                SearchItalic_txtblck.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}
