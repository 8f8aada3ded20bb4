/*
 * Tests PDKBundleWriter against the sample catalog. The tests cover reading bundles with their
 * systems, OSes and contents, choosing the OS column from the vendor, writing packages in order
 * with BIOS last, and keeping bundle files inside the target folder.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using Utilities.PDK;
using Xunit;

namespace Writers.Tests
{
	public class PDKBundleWriterTests
	{
		private static DataSet Read(string strPath)
		{
			// The writer is built with no DataSet because it is used here only for reading.
			return new PDKBundleWriter(PDKTableRelations.BundlesTableName, null).Read(strPath);
		}

		[Fact]
		public void Read_GivesOneRowPerBundleWithSystemsOSesAndContents()
		{
			DataSet ds = Read(TestFiles.Catalog);

			DataRow bundle = ds.Tables[PDKTableRelations.BundlesTableName].Rows.Cast<DataRow>().Single();
			// The sample's single bundle has a Windows OS, so the OS column holds
			// PDKBundles.WindowsBundle.
			Assert.Equal(new object[] { "B100", "bundles/B100.xml", "Server Bundle", "043F", PDKBundles.WindowsBundle },
				new[] { bundle["BundleID"], bundle["path"], bundle["Display"], bundle["BIOSID"], bundle["OS"] });
			Assert.Equal("S100", ds.Tables[PDKTableRelations.ReleaseSystemTableName].Rows.Cast<DataRow>().Single()["ModelName"]);
			Assert.Equal("B100", ds.Tables[PDKTableRelations.ReleaseOSesTableName].Rows.Cast<DataRow>().Single()["ReleaseID"]);
			// Read order puts the BIOS package first, while the write test expects it last.
			Assert.Equal(new[] { "BIOS_S100_A02.exe", "NIC_DRV_A01.exe" },
				bundle.GetChildRows(PDKTableRelations.BundleContentsRelationName).Select(r => r["FileName"].ToString()));
		}

		[Fact]
		public void Read_OtherVendorsMakeALinuxBundle()
		{
			// Changing only the OS vendor of the bundle's target OS turns its OS column into the
			// Linux value.
			string strPath = TestFiles.EditedCatalog(doc =>
				((XmlElement)doc.SelectSingleNode("//TargetOSes/OperatingSystem")).SetAttribute("osVendor", "Torritix"));

			Assert.Equal(PDKBundles.LinuxBundle, Read(strPath).Tables[PDKTableRelations.BundlesTableName].Rows[0]["OS"]);
		}

		[Fact]
		public void Read_WithoutBundlesGivesNull()
		{
			Assert.Null(Read(TestFiles.WriteText("<Manifest/>")));
		}

		/// <summary>
		/// BIOS packages are found by the release table, by the relation to a release table of
		/// another name, or by the file name when neither is there.
		/// </summary>
		[Theory]
		[InlineData(PDKTableRelations.FileInfoTableName)]
		[InlineData("Components")]
		[InlineData(null)]
		public void Write_ListsBiosPackagesLast(string strComponentsTable)
		{
			// A null theory value reads only the bundle sections. Otherwise PDKCatalogWriter reads
			// the whole catalog with the given components table name.
			DataSet ds = strComponentsTable == null ? Read(TestFiles.Catalog)
				: new PDKCatalogWriter(PDKTableRelations.BundlesTableName, strComponentsTable, null).Read(TestFiles.Catalog);
			string strTarget = Path.Combine(TestFiles.NewFolder(), "Bundles.xml");

			new PDKBundleWriter(PDKTableRelations.BundlesTableName, ds).Write(strTarget);

			XmlDocument doc = new XmlDocument();
			doc.Load(strTarget);
			Assert.Equal(new[] { "NIC_DRV_A01.exe", "BIOS_S100_A02.exe" },
				doc.SelectNodes("Manifest/SoftwareBundle/Contents/Package").Cast<XmlElement>().Select(e => e.GetAttribute("path")));
			// The written OS display joins the OS description and its service pack into one text.
			Assert.Equal("Windows Server 2003, requires Service Pack 2", doc.SelectSingleNode("//TargetOSes/OperatingSystem/Display").InnerText);
		}

		[Fact]
		public void WriteBundleXml_SavesEachBundleUnderTheFolderAndSkipsPathsOutsideIt()
		{
			DataSet ds = Read(TestFiles.Catalog);
			DataTable bundles = ds.Tables[PDKTableRelations.BundlesTableName];
			// The row is added by position. Its path "../Escaped.xml" points one level above the
			// output folder.
			bundles.Rows.Add("B200", "2026-11-25T09:00:00+00:00", "1.0", "../Escaped.xml", "Escaping Bundle");
			string strParent = TestFiles.NewFolder();
			string strFolder = Path.Combine(strParent, "out");

			PDKBundleWriter.WriteBundleXml(strFolder, ds);

			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(strFolder, "bundles", "B100.xml"));
			Assert.Equal("B100", ((XmlElement)doc.SelectSingleNode("SoftwareBundle")).GetAttribute("bundleID"));
			// Nothing may be written beside the output folder, even though the B100 bundle is
			// saved under it.
			Assert.False(File.Exists(Path.Combine(strParent, "Escaped.xml")));
		}
	}
}
