/*
 * Tests PDKCatalogWriter reading a whole catalog into one DataSet with catalog info, rejecting bad
 * input, writing the client manifest, and packing and unpacking .cab catalogs through gcab.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using Utilities.PDK;
using Xunit;

namespace Writers.Tests
{
	public class PDKCatalogWriterTests
	{
		/// <summary>
		/// Gives the row counts of the bundle, release and InvCol tables in that order. The sample
		/// catalog gives 1, 2, 1.
		/// </summary>
		private static int[] Counts(DataSet ds)
		{
			return new[] { PDKTableRelations.BundlesTableName, PDKTableRelations.FileInfoTableName, PDKTableRelations.InvColTableName }
				.Select(t => ds.Tables[t].Rows.Count).ToArray();
		}

		[Fact]
		public void Read_MergesAllSectionsWithCatalogInfo()
		{
			DataSet ds = new PDKCatalogWriter().Read(TestFiles.Catalog);

			Assert.Equal(new[] { 1, 2, 1 }, Counts(ds));
			DataRow info = ds.Tables[PDKTableRelations.CatalogInfoTableName].Rows[0];
			// The catalog info row holds the manifest's attributes and its description.
			Assert.Equal(new object[] { "Sample Catalog", "CAT01", "downloads.example.test", "A small sample catalog", "2026-12-01T10:00:00+00:00" },
				new[] { info["name"], info["ReleaseID"], info["BaseLocation"], info["Description"], info["Date"] });
			DataRow content = ds.Tables[PDKTableRelations.BundleContentsTableName].Select("FileName='NIC_DRV_A01.exe'").Single();
			// The NIC file in the bundle contents reaches its release R300 through
			// FileInfoRelation.
			Assert.Equal("R300", content.GetChildRows(PDKTableRelations.FileInfoRelationName).Single()["ReleaseID"]);
		}

		[Fact]
		public void Read_RejectsMissingFilesAndXmlWithoutManifest()
		{
			string strFolder = TestFiles.NewFolder();
			// A missing file throws FileNotFoundException, and XML whose root is not Manifest
			// throws ArgumentException.
			Assert.Throws<FileNotFoundException>(() => new PDKCatalogWriter().Read(Path.Combine(strFolder, "none.xml")));
			Assert.Throws<ArgumentException>(() => new PDKCatalogWriter().Read(TestFiles.WriteText("<Catalog/>")));
		}

		[Fact]
		public void WriteClient_WritesTheManifestAndKeepsEveryEntry()
		{
			string strTarget = Path.Combine(TestFiles.NewFolder(), "Out.xml");

			new PDKCatalogWriter(new PDKCatalogWriter().Read(TestFiles.Catalog)).WriteClient(strTarget);

			XmlDocument doc = new XmlDocument();
			doc.Load(strTarget);
			XmlElement manifest = doc.DocumentElement;
			Assert.Equal(new[] { "downloads.example.test", "CAT01", "Sample Catalog" },
				new[] { manifest.GetAttribute("baseLocation"), manifest.GetAttribute("releaseID"), manifest.GetAttribute("name") });
			// The manifest's children must come in the order description, inventory, bundle, then
			// the two components.
			Assert.Equal(new[] { "Description", "InventoryComponent", "SoftwareBundle", "SoftwareComponent", "SoftwareComponent" },
				manifest.ChildNodes.Cast<XmlNode>().Select(n => n.Name));
			// Reading the written file back must give the same counts, so writing loses no entry.
			Assert.Equal(new[] { 1, 2, 1 }, Counts(new PDKCatalogWriter().Read(strTarget)));
		}

		[Fact]
		public void CabCatalogs_ArePackedAndReadBack()
		{
			string strCab = Path.Combine(TestFiles.NewFolder(), "Updates.cab");

			new PDKCatalogWriter(new PDKCatalogWriter().Read(TestFiles.Catalog)).Write(strCab);

			TemporaryDirectory extracted = new TemporaryDirectory();
			CabUtilities.ExtractCab(strCab, extracted);
			// Writing to Updates.cab packs exactly one file, Updates.xml.
			Assert.Equal(new[] { "Updates.xml" }, Directory.GetFiles(extracted.TempDirectoryString).Select(Path.GetFileName));
			Assert.Equal(new[] { 1, 2, 1 }, Counts(new PDKCatalogWriter().Read(strCab)));
		}

		[Fact]
		public void CabCatalogs_WithoutACatalogFileAreRejected()
		{
			TemporaryDirectory content = new TemporaryDirectory();
			File.Copy(TestFiles.Catalog, Path.Combine(content.TempDirectoryString, "Other.xml"));
			string strCab = Path.Combine(TestFiles.NewFolder(), "Updates.cab");
			CabUtilities.CreateCab(strCab, content);

			// A cab named Updates.cab that holds only Other.xml fails with FileNotFoundException,
			// so the catalog inside must carry the cab's base name.
			Assert.Throws<FileNotFoundException>(() => new PDKCatalogWriter().Read(strCab));
		}
	}
}
