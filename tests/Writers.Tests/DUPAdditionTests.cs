/*
 * Tests how DUPAddition reads Linux and Windows update packages into a one-row release DataSet,
 * when it returns null, and how it cuts the archive out of a BIN file.
 */
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using Utilities.PDK;
using Xunit;

namespace Writers.Tests
{
	public class DUPAdditionTests
	{
		private static void AssertPackageRow(string strPackage)
		{
			// Each package must give exactly one FileInfo row. That row holds release R400, the
			// bare file name, the MD5 of the whole file and the package's folder as BaseLocation.
			DataSet ds = new DUPAddition().Read(strPackage);

			DataRow row = ds.Tables[PDKTableRelations.FileInfoTableName].Rows.Cast<DataRow>().Single();
			string strMD5;
			// The hash is computed here independently, over every byte of the package, in the same
			// lower-case hex form as Md5Hash.
			using (MD5 md5 = MD5.Create())
				strMD5 = string.Concat(md5.ComputeHash(File.ReadAllBytes(strPackage)).Select(b => b.ToString("x2")));
			Assert.Equal(new object[] { "R400", Path.GetFileName(strPackage), strMD5, Path.GetDirectoryName(strPackage) },
				new[] { row["ReleaseID"], row["FileName"], row["MD5Hash"], row["BaseLocation"] });
			Assert.Equal("RAID Controller", ds.Tables[PDKTableRelations.ComponentInfoTableName].Rows[0]["DeviceName"]);
		}

		[Fact]
		public void Read_LinuxPackage()
		{
			AssertPackageRow(TestFiles.LinuxPackage("RAID_LNX_A03.BIN"));
		}

		[Fact]
		public void Read_WindowsPackage()
		{
			AssertPackageRow(TestFiles.WindowsPackage("RAID_WIN_A03.exe"));
		}

		[Fact]
		public void Read_EmptyOrMissingPathOrPackageXmlGivesNull()
		{
			// Null is expected for an empty path, for a file that does not exist, and for a zip
			// that has no package XML.
			Assert.Null(new DUPAddition().Read(""));
			Assert.Null(new DUPAddition().Read(Path.Combine(TestFiles.NewFolder(), "none.BIN")));

			string strNoPackageXml = Path.Combine(TestFiles.NewFolder(), "NOPKG.exe");
			using (ZipArchive zip = ZipFile.Open(strNoPackageXml, ZipArchiveMode.Create))
				zip.CreateEntry("readme.txt");
			Assert.Null(new DUPAddition().Read(strNoPackageXml));
		}

		[Fact]
		public void BinaryFileModificationToTarGz_CopiesTheBytesAfterTheLastMarker()
		{
			string strFolder = TestFiles.NewFolder();
			string strInput = Path.Combine(strFolder, "in.BIN");
			string strOutput = Path.Combine(strFolder, "out.tar.gz");
			// The marker appears twice, and copying starts after the line break that follows the
			// last one, so only "ARCHIVE" is written.
			File.WriteAllText(strInput, "#####Startofarchive#####\r\necho\n#####Startofarchive#####\r\nARCHIVE");

			DUPAddition.BinaryFileModificationToTarGz(strInput, strOutput);
			Assert.Equal("ARCHIVE", File.ReadAllText(strOutput));

			// Without any marker the output file is still created, but it is empty.
			File.WriteAllText(strInput, "no marker here");
			DUPAddition.BinaryFileModificationToTarGz(strInput, strOutput);
			Assert.Equal(0, new FileInfo(strOutput).Length);
		}
	}
}
