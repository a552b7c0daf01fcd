/*
 * Starts the update service on a free loopback port over a fresh temporary folder for each test
 * and points the client settings at it. It then checks that the service client gets back the
 * newest installer and firmware names and contents. Other tests capture a cloud upload with their
 * own listener to check the decrypted payload layout, and round-trip the text, byte and zip
 * helpers.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using DordeVan;
using DordeVan.Properties;
using DordeVan.Stubs;
using Xunit;

namespace DordeVan.Tests;

public class ServiceTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "DordeVanService", Guid.NewGuid().ToString("N"));
    readonly HttpListener listener;
    static readonly byte[] Rgs = { (byte)'R', (byte)'G', (byte)'S', 0 };

    public ServiceTests()
    {
        Directory.CreateDirectory(folder);
        // Binding to port 0 lets the system pick a free port, and the listener is stopped so
        // UpdateService can take that port.
        TcpListener free = new(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        listener = UpdateService.Start(port, folder);
        // The default address, on the free port.
        Settings1.Default.ServiceUrl = new UriBuilder((string)Settings1.Default.Properties["ServiceUrl"].DefaultValue) { Port = port }.ToString();
    }

    /// <summary>
    /// Closing the listener after each test frees the port for the next one.
    /// </summary>
    public void Dispose() => listener.Close();

    Task<string> AskVersions() => new WismgWebService().UploadByteArrayAsync(Rgs, 271213, "YOUR_SERVICE_KEY", "EMMA APPLICATION");

    [Fact]
    public async Task VersionQueryAndDownloadsServeTheNewestFiles()
    {
        File.WriteAllText(Path.Combine(folder, "I2 EMMA Setup 1.9.0.msi"), new string('a', 200));
        File.WriteAllText(Path.Combine(folder, "I2 EMMA Setup 1.10.2.msi"), new string('b', 200));
        File.WriteAllText(Path.Combine(folder, "link_s_3_9.bin"), new string('c', 200));
        File.WriteAllText(Path.Combine(folder, "link_s_3_12.bin"), new string('d', 200));
        File.WriteAllText(Path.Combine(folder, "link_s_3_13.zip"), "not firmware");

        // Version 1.10.2 must win over 1.9.0, and 3_12 over 3_9, so versions are compared as
        // numbers rather than as text. The higher-numbered .zip is ignored because only .bin files
        // count as firmware.
        Assert.Equal("I2 EMMA Setup 1.10.2.msi\tlink_s_3_12.bin", await AskVersions());
        WismgWebService client = new();
        // Code 271212 returns the newest installer's bytes, and code 271214 returns the newest
        // firmware's bytes.
        Assert.Equal(new string('b', 200), Encoding.UTF8.GetString(await client.GetMsiAsync(Rgs, 271212, "YOUR_SERVICE_KEY", "EMMA APPLICATION")));
        Assert.Equal(new string('d', 200), Encoding.UTF8.GetString(await client.GetMsiAsync(Rgs, 271214, "YOUR_SERVICE_KEY", "EMMA APPLICATION")));
    }

    [Fact]
    public async Task WithNoFirmwareTheReplyNamesNone()
    {
        File.WriteAllText(Path.Combine(folder, "I2 EMMA Setup 1.0.1.msi"), "x");

        string[] fn = (await AskVersions()).Split('\t');
        Assert.Equal("I2 EMMA Setup 1.0.1.msi", fn[0]);
        Assert.False(fn[1].StartsWith("link_s_"));
    }

    [Fact]
    public async Task CloudUploadKeepsTheCustomerAtItsFixedPlace()
    {
        // The service listener is stopped and its prefix taken over, so the test reads the SOAP
        // request itself.
        listener.Stop();
        using HttpListener own = new();
        own.Prefixes.Add(listener.Prefixes.Single());
        own.Start();
        TestData td = new((int)TESTS.T209);
        // Empty strings give every text line the same small size, which makes the payload length
        // predictable.
        Array.Fill(td.Sdata, "");
        td.customer.Sdata[0] = "";
        td.Idata[(int)TestData.INDATAS.WSID] = 7;

        Task upload = new Utils().SaveCloudAsync(td);
        HttpListenerContext context = await own.GetContextAsync();
        string ba = XDocument.Load(context.Request.InputStream).Descendants(XName.Get("ba", "http://tempuri.org/")).Single().Value;
        context.Response.ContentType = "text/xml";
        // A minimal empty response lets SaveCloudAsync complete, so the await below can finish.
        context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>"
            + "<I2LeakTest2Response xmlns=\"http://tempuri.org/\"><I2LeakTest2Result/></I2LeakTest2Response></s:Body></s:Envelope>"));
        context.Response.Close();
        await upload;

        // Header 57, 10 + 10 empty text lines, 400 numeric bytes, then the customer: deleted flag, WSID, lab, 8 lines.
        byte[] sent = new CompUncomp().decryptByteArray(Convert.FromBase64String(ba));
        // With each empty text line taking one byte, 57 + 20 + 400 = 477 puts the deleted flag at
        // 477, so WSID starts at 478.
        Assert.Equal(494, sent.Length);
        Assert.Equal(7, BitConverter.ToInt32(sent, 478));
    }

    [Fact]
    public void StoredPasswordRoundTripsAndForeignTextComesBack()
    {
        CompUncomp cu = new();
        string stored = cu.en("secret pass");
        Assert.NotEqual("secret pass", stored);
        Assert.Equal("secret pass", cu.de(stored));
        // Empty input, and text that en did not produce, both come back unchanged.
        Assert.Equal("", cu.de(""));
        Assert.Equal("YOUR_SERVICE_KEY", cu.de("YOUR_SERVICE_KEY"));
        Assert.Equal(Rgs, cu.decryptByteArray(cu.en(Rgs)));
    }

    [Fact]
    public void UzipGivesBackWhatWasZipped()
    {
        MemoryStream ms = new();
        // leaveOpen keeps the MemoryStream usable after the archive is disposed. The archive
        // finishes writing the zip on dispose, so ToArray must come after this block.
        using (ZipArchive zip = new(ms, ZipArchiveMode.Create, true))
        using (Stream entry = zip.CreateEntry("list").Open())
            entry.Write(Encoding.UTF8.GetBytes("Project A\tOne\nProject B\tTwo"));

        Assert.Equal("Project A\tOne\nProject B\tTwo", Encoding.UTF8.GetString(new CompUncomp().Uzip(ms.ToArray())));
    }
}
