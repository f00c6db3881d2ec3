/*
 * Downloads the text at a URL and returns it as one string, or an empty string for an empty URL or
 * any failure. The static Proxy, when set, is applied to every request. The first line is checked
 * for an encoding declaration; when one is found, the URL is fetched a second time and read with
 * that encoding.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;

namespace Weather
{
    public static class GeneralHelper
    {
        public static WebProxy Proxy;
        public static string GetXml(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return (string.Empty);
            }

            var wc = new WebClient();
            if (Proxy != null)
            {
                wc.Proxy = Proxy;
            }

            wc.Headers["User-Agent"] = "Mozilla/4.0 (Compatible; Windows NT 5.1; MSIE 8.0) (compatible; MSIE 8.0; Windows NT 5.1;)";

            StreamReader sr = null;
            try
            {
                sr = new StreamReader(wc.OpenRead(url));

                string line1 = sr.ReadLine();

                if (line1.Contains("encoding"))
                {
                    // Skips the word and the =" after it: in encoding="utf-8" the offset of
                    // encoding plus 10 lands on u, and the next line cuts at the closing quote.
                    string encoding = line1.Substring(line1.IndexOf("encoding") + 10);
                    encoding = encoding.Substring(0, encoding.IndexOf('"'));
                    sr.Close();
                    sr = new StreamReader(wc.OpenRead(url), Encoding.GetEncoding(encoding));
                    // The refetched stream starts over from the first line, so the old copy is
                    // dropped to avoid returning it twice.
                    line1 = "";
                }

                return (line1 + sr.ReadToEnd());
            }
            catch (Exception)
            {
                return (string.Empty);
            }
            finally
            {
                // Closing the reader closes the response stream and frees its connection.
                if (sr != null) sr.Close();
            }
        }
    }
}
