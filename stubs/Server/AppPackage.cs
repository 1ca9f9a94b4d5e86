// Stand-in for the app's update server (the auto-update URL): GET /package (/package/IM560 for that
// model) answers the update package as the app's updater reads it, a zip holding the app's APK. The
// APK is a zip whose AndroidManifest.xml, the text XML it is built from, names the package and its
// version: those of the "appPackage" section of data.json (packageName, versionCode, versionName),
// read at each request.
using System.IO.Compression;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace StubServer;

static class AppPackageServer
{
	static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";

	public static void Attach(ServerHost host, WebApplication app, int basePort)
	{
		IResult Package()
		{
			if (host.Data["appPackage"] is not JObject section)
				return Results.NotFound();
			XElement manifest;
			lock (section)
			{
				manifest = new XElement("manifest", new XAttribute(XNamespace.Xmlns + "android", Android),
					new XAttribute("package", (string)section["packageName"]),
					new XAttribute(Android + "versionCode", (long)section["versionCode"]),
					new XAttribute(Android + "versionName", (string)section["versionName"]));
			}
			var apk = Zip("AndroidManifest.xml", System.Text.Encoding.UTF8.GetBytes(manifest.ToString()));
			return Results.Bytes(Zip(manifest.Attribute("package").Value + ".apk", apk), "application/zip");
		}

		app.MapGet("/package", Package);
		app.MapGet("/package/IM560", Package);
	}

	/// <summary>A zip of one entry.</summary>
	static byte[] Zip(string name, byte[] content)
	{
		var buffer = new MemoryStream();
		using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
		using (var entry = zip.CreateEntry(name).Open())
			entry.Write(content);
		return buffer.ToArray();
	}
}
