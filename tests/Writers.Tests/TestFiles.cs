using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace Writers.Tests
{
	/// <summary>
	/// The sample files, temporary folders and update packages that the tests work on.
	/// </summary>
	internal static class TestFiles
	{
		public static string Data(string strName)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", strName);
		}

		public static string Catalog
		{
			get { return Data("Catalog.xml"); }
		}

		public static string NewFolder()
		{
			string strFolder = Path.Combine(Path.GetTempPath(), "writers-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(strFolder);
			return strFolder;
		}

		/// <summary>
		/// Saves a changed copy of the sample catalog and gives its path.
		/// </summary>
		public static string EditedCatalog(Action<XmlDocument> edit)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Catalog);
			edit(doc);
			string strPath = Path.Combine(NewFolder(), "Edited.xml");
			doc.Save(strPath);
			return strPath;
		}

		public static string WriteText(string strText)
		{
			string strPath = Path.Combine(NewFolder(), "Manifest.xml");
			File.WriteAllText(strPath, strText);
			return strPath;
		}

		/// <summary>
		/// A Linux update package: a script header, the archive marker line ending in CRLF, then
		/// a tar.gz holding Package.xml.
		/// </summary>
		public static string LinuxPackage(string strName)
		{
			string strWork = NewFolder();
			File.Copy(Data("Package.xml"), Path.Combine(strWork, "Package.xml"));
			string strArchive = Path.Combine(strWork, "p.tar.gz");
			Process tar = Process.Start(new ProcessStartInfo("tar", "-czf \"" + strArchive + "\" -C \"" + strWork + "\" Package.xml") { UseShellExecute = false });
			tar.WaitForExit();

			string strPackage = Path.Combine(NewFolder(), strName);
			using (FileStream output = File.Create(strPackage))
			{
				byte[] header = System.Text.Encoding.ASCII.GetBytes("#!/bin/sh\necho install\nexit 0\n#####Startofarchive#####\r\n");
				output.Write(header, 0, header.Length);
				byte[] archive = File.ReadAllBytes(strArchive);
				output.Write(archive, 0, archive.Length);
			}
			return strPackage;
		}

		/// <summary>
		/// A Windows update package: a zip holding Package.xml, named .exe.
		/// </summary>
		public static string WindowsPackage(string strName)
		{
			string strPackage = Path.Combine(NewFolder(), strName);
			using (ZipArchive zip = ZipFile.Open(strPackage, ZipArchiveMode.Create))
				zip.CreateEntryFromFile(Data("Package.xml"), "Package.xml");
			return strPackage;
		}
	}
}
