/*
 * Tests that the installer fetches its payload over HTTP from a server started inside the test: a
 * manifest whose chunks are joined into one zip, a single payload.zip found through
 * setup_config.ini, and an address where nothing listens. Serve runs a loopback HttpListener on a
 * port picked by FreeAddress. Each test points the installer at that address before Install drives
 * the wizard. The using block stops the listener once the form is done with it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class DownloadTests : SetupTest
{
    /// <summary>
    /// Binding to port 0 lets the OS pick an unused port, which is read and released at once. The
    /// returned address ends in a slash, as HttpListener prefixes require.
    /// </summary>
    private static string FreeAddress()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return "http://127.0.0.1:" + port + "/";
    }

    // A static file server on this machine: the named files, 404 for anything else.
    private static HttpListener Serve(Dictionary<string, byte[]> files, out string address)
    {
        address = FreeAddress();
        var listener = new HttpListener();
        listener.Prefixes.Add(address);
        listener.Start();
        // The serving loop runs on a pool thread so the test thread stays free to pump the form.
        // GetContext throws once the listener is closed by the using block, and that ends the
        // loop.
        ThreadPool.QueueUserWorkItem(delegate
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch { return; }
                byte[] body;
                // The request path without its leading slash is the lookup key, so "/payload.001"
                // finds "payload.001".
                if (files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out body))
                {
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else context.Response.StatusCode = 404;
                context.Response.Close();
            }
        });
        return listener;
    }

    [Fact]
    public void ManifestChunksAreDownloadedJoinedAndExtracted()
    {
        byte[] zip = ZipBytes("YouTube_Downloader.exe", "app", "lib/core.dll", "core");
        // For a 1000-byte zip, part is 333, so the chunks hold bytes 0–332, 333–665 and 666–999;
        // the last chunk takes the remainder.
        int part = zip.Length / 3;
        var files = new Dictionary<string, byte[]>
        {
            { "manifest.json", Encoding.UTF8.GetBytes("{ \"total_size\": " + zip.Length + ", \"chunks\": [ { \"name\": \"payload.001\" }, { \"name\": \"payload.002\" }, { \"name\": \"payload.003\" } ] }") },
            { "payload.001", zip.Take(part).ToArray() },
            { "payload.002", zip.Skip(part).Take(part).ToArray() },
            { "payload.003", zip.Skip(2 * part).ToArray() },
        };
        string address;
        using (Serve(files, out address))
        {
            // Dispose resets CustomUrl after the test.
            Program.CustomUrl = address;
            using (var form = Install(En)) Assert.True(OnDonePage(form, En));
        }
        Assert.Equal("app", File.ReadAllText(InTarget("YouTube_Downloader.exe")));
        Assert.Equal("core", File.ReadAllText(InTarget("lib/core.dll")));
    }

    [Fact]
    public void WithoutManifestPayloadZipIsDownloadedWithProgressFromTheConfiguredAddress()
    {
        var files = new Dictionary<string, byte[]> { { "payload.zip", ZipBytes("YouTube_Downloader.exe", "app") } };
        var details = new List<string>();
        string address;
        using (Serve(files, out address))
        {
            File.WriteAllText(BesideExe("setup_config.ini"), "lang=en\r\nurl=" + address + "\r\n");
            // Before Install is clicked, the label showing the Connecting text is hooked so every
            // text it later takes is recorded.
            using (var form = Install(En, before: f => Find<Label>(f, l => l.Text == En.Connecting).TextChanged += (s, e) => details.Add(((Label)s).Text)))
                Assert.True(OnDonePage(form, En));
        }
        Assert.Equal("app", File.ReadAllText(InTarget("YouTube_Downloader.exe")));
        // At least one progress text must end in megabytes.
        Assert.Contains(details, d => d.EndsWith(" MB"));
    }

    [Fact]
    public void UnreachableServerShowsTheErrorAndTheFirstPageAgain()
    {
        // Nothing listens on this fresh address, so connecting fails.
        Program.CustomUrl = FreeAddress();
        var captions = new List<string>();
        // The timer closes the error box and records its caption. Install returns once the action
        // button is enabled again.
        using (CloseMessageBoxes(captions))
        using (var form = Install(En))
        {
            // Exactly one message box, with the error title, is expected.
            Assert.Equal(new[] { En.ErrorTitle }, captions);
            // The folder box is visible again, so the wizard is back on its first page.
            Assert.True(Find<TextBox>(form, t => true).Visible);
        }
        Assert.Empty(Directory.GetFiles(Target, "*", SearchOption.AllDirectories));
    }
}
