// STAND-IN: a small replacement for the maker's update web service, which cannot be had here.
// It is an HTTP server on 127.0.0.1 that answers the two SOAP operations the program's
// LeakTestWsSoapClient sends (I2LeakTest2, I2LeakTest3), reads the packet id from the request
// decrypted with the project's CompUncomp, and serves the newest "I2 EMMA Setup *" file and the
// newest "link_s_*.bin" firmware from the folder it is given.
// Start: dotnet run --project stubs/UpdateService -- <port> <folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace DordeVan.Stubs;

public static class UpdateService
{
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly XNamespace Tempuri = "http://tempuri.org/";

    public static void Main(string[] args)
    {
        using HttpListener listener = Start(int.Parse(args[0]), args[1]);
        Console.WriteLine("Update service stand-in on http://127.0.0.1:" + args[0] + "/ serving " + args[1]);
        Task.Delay(-1).Wait();
    }

    public static HttpListener Start(int port, string folder)
    {
        HttpListener listener = new();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); } catch (Exception) { return; }
                Answer(context, folder);
            }
        });
        return listener;
    }

    static void Answer(HttpListenerContext context, string folder)
    {
        XElement request = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
        // The request's s is en("RGS\t<user>\t<password>\t<packet id>").
        string[] fields = new CompUncomp().de(request.Element(Tempuri + "s").Value).Split('\t');
        string packetId = fields[^1];
        string setup = Newest(folder, "I2 EMMA Setup *", 3), firmware = Newest(folder, "link_s_*.bin", 0);

        XElement result;
        if (request.Name.LocalName == "I2LeakTest2")
        {
            string reply = packetId == "271213" ? Path.GetFileName(setup) + "\t" + Path.GetFileName(firmware) : "";
            result = new XElement(Tempuri + "I2LeakTest2Response", new XElement(Tempuri + "I2LeakTest2Result", reply));
        }
        else
        {
            string file = packetId == "271212" ? setup : packetId == "271214" ? firmware : "";
            byte[] bytes = file.Length > 0 ? File.ReadAllBytes(file) : [];
            result = new XElement(Tempuri + "I2LeakTest3Response", new XElement(Tempuri + "I2LeakTest3Result", Convert.ToBase64String(bytes)));
        }
        byte[] body = Encoding.UTF8.GetBytes(new XDocument(new XElement(Soap + "Envelope", new XElement(Soap + "Body", result))).ToString());
        context.Response.ContentType = "text/xml; charset=utf-8";
        context.Response.OutputStream.Write(body);
        context.Response.Close();
    }

    /// <summary>
    /// The newest file whose name fits pattern, by the numbers in its name compared in order
    /// (the last `last` of them when last is not 0), or "" when there is none.
    /// </summary>
    static string Newest(string folder, string pattern, int last)
    {
        return Directory.GetFiles(folder, pattern, new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive })
            .Select(f => (file: f, version: Regex.Matches(Path.GetFileName(f), @"\d+").Select(m => int.Parse(m.Value)).TakeLast(last == 0 ? int.MaxValue : last).ToArray()))
            .OrderByDescending(v => v.version, Comparer<int[]>.Create((a, b) => a.Zip(b, (x, y) => x.CompareTo(y)).FirstOrDefault(c => c != 0, a.Length.CompareTo(b.Length))))
            .Select(v => v.file).FirstOrDefault() ?? "";
    }
}
