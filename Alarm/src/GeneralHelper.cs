/*
 * Downloads a URL as text. It returns an empty string when the URL is empty or when any step
 * fails. The static Proxy, when set, applies to every request made here.
 */
using System;
using System.IO;
using System.Net;
using System.Text;



namespace Alarm
{
    public static class GeneralHelper
    {
        public static WebProxy Proxy;

        public static string GetXml(string url)
        {
            if (string.IsNullOrEmpty(url)) return string.Empty;
            var webClient = new WebClient();

            if (Proxy != null)
            {
                webClient.Proxy = Proxy;
            }

            webClient.Headers["User-Agent"] =
                   "Mozilla/4.0 (Compatible; Windows NT 5.1; MSIE 8.0) (compatible; MSIE 8.0; Windows NT 5.1;)";

            StreamReader restClientOpenRead = null;
            try
            {
                restClientOpenRead = new StreamReader(webClient.OpenRead(url));
                var firstLine = restClientOpenRead.ReadLine();
                // When the first line names an encoding, the response is requested a second time
                // and decoded with that encoding. For a declaration such as encoding="utf-8",
                // skipping the 10 characters of encoding=" leaves utf-8 before the closing quote.
                if (firstLine != null && firstLine.Contains("encoding"))
                {
                    var enc = firstLine.Substring(firstLine.IndexOf("encoding") + 10);
                    enc = enc.Substring(0, enc.IndexOf('\"'));
                    firstLine = string.Empty;
                    restClientOpenRead.Close();
                    restClientOpenRead = new StreamReader(webClient.OpenRead(url), Encoding.GetEncoding(enc));

                }

                return firstLine + restClientOpenRead.ReadToEnd();

            }
            catch (Exception)
            {
                return string.Empty;
            }
            finally
            {
                // Closing the reader closes the response stream and frees its connection.
                if (restClientOpenRead != null) restClientOpenRead.Close();
                webClient.Dispose();
            }
        }
    }
}
