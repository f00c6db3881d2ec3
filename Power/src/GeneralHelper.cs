using System.IO;
using System.Net;
using System.Text;

namespace Power
{
    public static class GeneralHelper
    {
        public static WebProxy Proxy;
        public static string GetXml(string url)
        {
            if (string.IsNullOrEmpty(url)) return string.Empty;
            var wc = new WebClient();
            if (Proxy != null)
                wc.Proxy = Proxy;
            wc.Headers["User-Agent"] = "Mozilla/4.0 (Compatible; Windows NT 5.1; MSIE 8.0) (compatible; MSIE 8.0; Windows NT 5.1;)";
            try
            {
                StreamReader sr = new StreamReader(wc.OpenRead(url));

                string line1 = sr.ReadLine();
                string htmlenc;
                if (line1.Contains("encoding"))
                {
                    htmlenc = line1.Substring(line1.IndexOf("encoding") + 10);
                    htmlenc = htmlenc.Substring(0, htmlenc.IndexOf('"'));
                    sr.Close();
                    sr = new StreamReader(wc.OpenRead(url), Encoding.GetEncoding(htmlenc));
                    line1 = "";
                }
                string html = line1 + sr.ReadToEnd();
                sr.Close();
                return html;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
