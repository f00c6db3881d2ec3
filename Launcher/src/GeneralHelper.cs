/*
 * Fetches a text document from a URL or file path with WebClient, honouring an XML encoding
 * declared on its first line, and returns an empty string on any failure.
 */
namespace Launcher {
    public static class GeneralHelper {
        /// <summary>
        /// Shared by every call when set; while null, WebClient keeps its default proxy.
        /// </summary>
        public static System.Net.WebProxy Proxy;
        public static string GetXml(string url) {
            if (string.IsNullOrEmpty(url)) {
                return string.Empty;
            }
            System.Net.WebClient client = new System.Net.WebClient();
            if (Proxy != null) {
                client.Proxy = Proxy;
            }
            client.Headers["User-Agent"] = "Mozilla/4.0 (Compatible; Windows NT 5.1; MSIE 8.0) (compatible; MSIE 8.0; Windows NT 5.1;)";
            System.IO.StreamReader reader = null;
            try {
                reader = new System.IO.StreamReader(client.OpenRead(url));
                string firstLine = reader.ReadLine();
                // For a first line like <?xml version="1.0" encoding="utf-8"?>, skipping 10
                // characters past "encoding" passes =" and the name runs to the next quote, giving
                // utf-8; the source is then read again from the start in that encoding, which is
                // why firstLine is cleared.
                if (firstLine.Contains("encoding")) {
                    string encoding = firstLine.Substring(firstLine.IndexOf("encoding") + 10);
                    encoding = encoding.Substring(0, encoding.IndexOf('"'));
                    reader.Close();
                    reader = new System.IO.StreamReader(client.OpenRead(url), System.Text.Encoding.GetEncoding(encoding));
                    firstLine = "";
                }
                string result = firstLine + reader.ReadToEnd();
                reader.Close();
                return result;
            } catch (System.Exception) {
                return string.Empty;
            } finally {
                // Also closes the file or stream when reading fails, e.g. on an empty file.
                if (reader != null) reader.Close();
            }
        }
    }
}
