using System;
using System.Net;
using System.IO;
using System.Text;
namespace Weather
{
    public static class GeneralHelper
    {
        
        public static WebProxy Proxy;

        /// <summary>
        /// Returns an empty string for an empty url or any failure while downloading or decoding.
        /// </summary>
        public static string GetXml(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }
            else
            {


                System.Net.WebClient c = new System.Net.WebClient();
                if (Proxy != null) c.Proxy = Proxy;
                c.Headers["User-Agent"] = "Mozilla/4.0 (Compatible; Windows NT 5.1; MSIE 8.0) (compatible; MSIE 8.0; Windows NT 5.1;)";


                StreamReader r = null;
                try
                {
                    r = new StreamReader(c.OpenRead(url));
                    string raw = r.ReadLine();
                    if (raw.Contains("encoding"))
                    {
                        // Skips the text "encoding" and the two characters after it (the equals
                        // sign and opening quote), so the name starts at its first letter.
                        string encoding = raw.Substring(raw.IndexOf("encoding") + 10);
                        encoding = encoding.Substring(0, encoding.IndexOf('"'));
                        r.Close();
                        // The stream is opened a second time so the whole body, first line
                        // included, is decoded with the declared encoding; raw is cleared so that
                        // line is not returned twice.
                        r = new StreamReader(c.OpenRead(url), Encoding.GetEncoding(encoding));
                        raw = "";
                    }
                    return (raw + r.ReadToEnd());
                }
                catch (Exception)
                {
                    return string.Empty;
                }
                finally
                {
                    // Closing the reader closes the response stream and frees its connection.
                    if (r != null) r.Close();
                }
            }
        }
}
}
