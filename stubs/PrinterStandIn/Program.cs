// Stand-in for the printer, which is a device and is not rebuilt: a small embedded web server on this
// machine's loopback only (HTTPS 443 with a self-signed certificate made at start, HTTP 80, raw TCP 9100).
// It serves the pages that HPWSDevice reads, built from its settings (appsettings.json beside it, each
// overridable on the command line, e.g. --SerialNumber X), keeps what is PUT or POSTed under its path,
// and prints what arrives on the raw port.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Connections;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var settings = builder.Configuration;

using var key = RSA.Create(2048);
using var selfSigned = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
    .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
var certificate = X509CertificateLoader.LoadPkcs12(selfSigned.Export(X509ContentType.Pfx), null);

builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.ListenLocalhost(443, listen => listen.UseHttps(certificate));
    kestrel.ListenLocalhost(80);
    kestrel.ListenLocalhost(9100, listen => listen.Run(async connection =>
    {
        using var data = new MemoryStream();
        await connection.Transport.Input.AsStream().CopyToAsync(data);
        Console.WriteLine($"raw data, {data.Length} bytes: {Encoding.UTF8.GetString(data.ToArray())}");
    }));
});

var app = builder.Build();
var kept = new ConcurrentDictionary<string, string>();

string Strong(string id) => $"<tr><td>{id}</td><td><strong id=\"{id}\">{settings[id]}</strong></td></tr>\n";

app.Run(async context =>
{
    var request = context.Request;
    var path = request.Path.Value!;
    var page = path switch
    {
        "/hp/device/InternalPages/Index" when request.Query["id"] == "ConfigurationPage" =>
            "<html><body><table>\n" + Strong("ProductName") + Strong("ModelNumber") + Strong("SerialNumber")
            + Strong("ServiceID") + Strong("FirmwareDatecode") + "</table></body></html>",
        "/jd_diag.htm" =>
            $"<html><body><table><tr><td>Hardware Address:</td><td >{settings["HardwareAddress"]}</td></tr></table></body></html>",
        "/hp/device/tab_info.hpx" =>
            new XElement("TabInfo", new XElement("Tab", new XAttribute("id", "HPWebServices"),
                new XElement("TabLink", settings["TabLink"]))).ToString(),
        _ => null
    };
    if (page != null)
    {
        await context.Response.WriteAsync(page);
        return;
    }

    var password = settings["Password"];
    if (!string.IsNullOrEmpty(password)
        && request.Headers.Authorization != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:" + password)))
    {
        context.Response.StatusCode = 401;
        context.Response.Headers.WWWAuthenticate = "Basic";
        return;
    }
    switch (request.Method)
    {
        case "PUT":
        case "POST":
            kept[path] = await new StreamReader(request.Body).ReadToEndAsync();
            break;
        case "GET":
            if (kept.TryGetValue(path, out var body))
            {
                await context.Response.WriteAsync(body);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            break;
        case "DELETE":
            if (!kept.TryRemove(path, out _))
            {
                context.Response.StatusCode = 404;
            }
            break;
    }
});

app.Run();
