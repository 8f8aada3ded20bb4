/*
 * Tests reading inventory component entries from a catalog manifest into a named DataSet table,
 * and writing such a DataSet back to XML. The write test feeds the result of a read into a new
 * writer.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using Utilities.PDK;
using Xunit;

namespace Writers.Tests
{
	public class PDKInvColWriterTests
	{
		private static DataSet Read(string strPath)
		{
			return new PDKInvColWriter(PDKTableRelations.InvColTableName, null).Read(strPath);
		}

		[Fact]
		public void Read_GivesOneRowPerInventoryComponent()
		{
			DataRow row = Read(TestFiles.Catalog).Tables[PDKTableRelations.InvColTableName].Rows[0];

			// The three text columns are compared as one array, so one assertion covers them all.
			Assert.Equal(new object[] { "INV01", "inventory/invcol.exe", "WIN" }, new[] { row["ReleaseID"], row["Path"], row["OSCode"] });
			Assert.Equal(new DateTime(2026, 11, 20), DateTime.Parse(row["ReleaseDate"].ToString()));
		}

		[Fact]
		public void Read_RejectsFlatPathsAndGivesNullWithoutEntries()
		{
			// The edited copy gives the component a path with no folder part, which Read must
			// reject.
			string strFlat = TestFiles.EditedCatalog(doc =>
				((XmlElement)doc.SelectSingleNode("Manifest/InventoryComponent")).SetAttribute("path", "invcol.exe"));

			Assert.Throws<ArgumentException>(() => Read(strFlat));
			Assert.Null(Read(TestFiles.WriteText("<Manifest/>")));
		}

		[Fact]
		public void Write_CreatesTheFolderAndWritesTheEntries()
		{
			// The "new" folder does not exist yet, so this checks that Write creates it.
			string strTarget = Path.Combine(TestFiles.NewFolder(), "new", "InvCol.xml");

			new PDKInvColWriter(PDKTableRelations.InvColTableName, Read(TestFiles.Catalog)).Write(strTarget);

			XmlElement entry = (XmlElement)new XmlDocument { InnerXml = File.ReadAllText(strTarget) }.SelectSingleNode("Manifest/InventoryComponent");
			Assert.Equal("0123456789abcdef0123456789abcdef", entry.GetAttribute("hashMD5"));
			// The date is written as month name, day and year.
			Assert.Equal("November 20, 2026", entry.GetAttribute("releaseDate"));
			Assert.Throws<ArgumentNullException>(() => new PDKInvColWriter(PDKTableRelations.InvColTableName, null).Write(strTarget));
		}
	}
}
