using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

public class GetXmlTests
{
    private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");
    private const string Document = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>\n<Items><Item label=\"Café\"/></Items>";

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [Fact]
    public void LauncherDataFileIsDecodedWithItsDeclaredEncoding()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        File.WriteAllBytes(path, Latin1.GetBytes(Document));

        Assert.Contains("label=\"Café\"", Launcher.GeneralHelper.GetXml(path));
        Assert.Equal(string.Empty, Launcher.GeneralHelper.GetXml(""));
    }

    [Fact]
    public void FeedIsDecodedWithItsDeclaredEncoding()
    {
        int port = FreePort();
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        // GetXml reads the address twice when the first line declares an encoding.
        var server = new Thread(() =>
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = Latin1.GetBytes(Document);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (HttpListenerException) { }
            catch (System.ObjectDisposedException) { }
        }) { IsBackground = true };
        server.Start();
        try
        {
            string xml = Weather.GeneralHelper.GetXml("http://127.0.0.1:" + port + "/feed");
            Assert.StartsWith("<?xml", xml);
            Assert.Contains("label=\"Café\"", xml);
        }
        finally
        {
            listener.Close();
        }
    }

    [Fact]
    public void FeedConnectionIsClosedOnceRead()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        bool closedByClient = false;
        // The answer asks for the connection to be closed; the client closes its end only when
        // its reader is closed.
        var server = new Thread(() =>
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                byte[] buffer = new byte[8192];
                stream.Read(buffer, 0, buffer.Length);
                byte[] body = Encoding.ASCII.GetBytes("<Items><Item label=\"Paint\"/></Items>");
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
                stream.ReadTimeout = 5000;
                try { closedByClient = stream.Read(buffer, 0, buffer.Length) == 0; }
                catch (IOException) { }
            }
        });
        server.Start();

        Assert.Contains("label=\"Paint\"", Weather.GeneralHelper.GetXml("http://127.0.0.1:" + port + "/feed"));
        server.Join();
        listener.Stop();
        Assert.True(closedByClient);
    }

    [Fact]
    public void AddressWhereNothingListensGivesEmptyString()
    {
        Assert.Equal(string.Empty, Weather.GeneralHelper.GetXml("http://127.0.0.1:" + FreePort() + "/"));
    }
}
