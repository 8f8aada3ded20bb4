/*
 * Tests PDKComponentWriter against the sample catalog. The tests cover reading releases into the
 * release and child tables, collapsing duplicates, round-tripping through Write, cutting long
 * names and stripping quotes, and the static service pack and date helpers.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Utilities.PDK;
using Xunit;

namespace Writers.Tests
{
	public class PDKComponentWriterTests
	{
		private static DataSet ReadSample()
		{
			return new PDKComponentWriter(PDKTableRelations.FileInfoTableName, null).Read(TestFiles.Catalog);
		}

		private static DataRow Row(DataSet ds, string strTable, string strFilter)
		{
			// Single throws on zero or several matches, so each call also asserts that the filter
			// matches exactly one row.
			return ds.Tables[strTable].Select(strFilter).Single();
		}

		[Fact]
		public void Read_FillsReleaseAndChildTablesAndRelatesThem()
		{
			DataSet ds = ReadSample();

			DataRow bios = Row(ds, PDKTableRelations.FileInfoTableName, "ReleaseID='R200'");
			DataRow nic = Row(ds, PDKTableRelations.FileInfoTableName, "ReleaseID='R300'");
			Assert.Equal("BIOS_S100_A02.exe", bios["FileName"]);
			Assert.Equal("bios", bios["SubFilelibDir"]);
			Assert.Equal("Urgent", bios["UrgencyDescription"]);
			// An empty value comes back as an empty string, not DBNull.
			Assert.Equal("", bios["CategoryName"]);
			// The flags are the strings "1" and "0". The BIOS release has systems but no OSes, and
			// the NIC release has OSes but no systems.
			Assert.Equal(new object[] { "1", "0" }, new[] { bios["HasSystems"], bios["HasOSes"] });
			Assert.Equal(new object[] { "0", "1" }, new[] { nic["HasSystems"], nic["HasOSes"] });

			Assert.Equal("True", Row(ds, PDKTableRelations.ComponentInfoTableName, "DeviceGenID='159'")["Embedded"]);
			Assert.Equal("0A3F", Row(ds, PDKTableRelations.PCIDataTableName, "DeviceGenID='2001'")["PCISubsystemID"]);
			Assert.Equal("Boot agent", Row(ds, PDKTableRelations.SubComponentsTableName, "ReleaseID='R300'")["FirmwareDesc"]);
			Assert.Equal("043F", Row(ds, PDKTableRelations.ReleaseSystemTableName, "ReleaseID='R200'")["BIOSID"]);
			// The BIOS dependency on component 159 goes to the release dependencies table.
			Assert.Equal("A01", Row(ds, PDKTableRelations.ReleaseDependenciesTableName, "ReleaseID='R200'")["PrereqVersion"]);
			// The BIOS prerequisite went to release dependencies, so no system dependency row is
			// made.
			Assert.Empty(ds.Tables[PDKTableRelations.ReleaseSystemDependenciesTableName].Rows);
			Assert.Equal(2, ds.Tables[PDKTableRelations.ReleaseOSesTableName].Select("ReleaseID='R300'").Length);
			Assert.Equal("Windows Server 2003", Row(ds, PDKTableRelations.ReleaseOSesTableName, "OSCode='WIN'")["OSDescription"]);
			Assert.Equal("Service Pack 2", Row(ds, PDKTableRelations.ReleaseServicePacksTableName, "ReleaseID='R300'")["SPCode"]);
			Assert.Equal(2, ds.Tables[PDKTableRelations.ReleaseOSLanguagesTableName].Rows.Count);
			Assert.Equal("SG-77", Row(ds, PDKTableRelations.ReservedNodeTableName, "ReleaseID='R300'")["SystemGenID"]);

			// Walks the relation chain: release R300 to its device row, to its component info, to
			// PCI device 1659.
			DataRow device = nic.GetChildRows(PDKTableRelations.ReleaseComponentsTableName).Single();
			DataRow info = device.GetChildRows(PDKTableRelations.ComponentInfoTableName).Single();
			Assert.Equal("1659", info.GetChildRows(PDKTableRelations.PCIDataTableName).Single()["PCIDeviceID"]);
		}

		[Fact]
		public void Read_CollapsesDuplicateRows()
		{
			string strPath = TestFiles.EditedCatalog(doc =>
			{
				XmlNode nic = doc.SelectSingleNode("Manifest/SoftwareComponent[@releaseID='R300']");
				// Appends a second copy of the whole R300 component, so every R300 row is read
				// twice.
				nic.ParentNode.AppendChild(nic.CloneNode(true));
			});

			DataSet ds = new PDKComponentWriter(PDKTableRelations.FileInfoTableName, null).Read(strPath);

			// The copy adds no rows, so duplicate rows are collapsed in each table.
			Assert.Equal(2, ds.Tables[PDKTableRelations.FileInfoTableName].Rows.Count);
			Assert.Equal(2, ds.Tables[PDKTableRelations.PCIDataTableName].Rows.Count + ds.Tables[PDKTableRelations.SubComponentsTableName].Rows.Count);
			Assert.Equal(2, ds.Tables[PDKTableRelations.ReleaseOSLanguagesTableName].Rows.Count);
		}

		[Fact]
		public void Read_WithoutComponentsGivesNull()
		{
			Assert.Null(new PDKComponentWriter(PDKTableRelations.FileInfoTableName, null).Read(TestFiles.WriteText("<Manifest/>")));
		}

		[Fact]
		public void Write_RoundTripKeepsTheComponents()
		{
			DataSet dsRead = ReadSample();
			string strTarget = Path.Combine(TestFiles.NewFolder(), "sub", "Components.xml");

			new PDKComponentWriter(PDKTableRelations.FileInfoTableName, dsRead).Write(strTarget);
			DataSet dsBack = new PDKComponentWriter(PDKTableRelations.FileInfoTableName, null).Read(strTarget);

			foreach (DataTable table in dsRead.Tables)
			{
				string[] strArrColumns = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
				Func<DataTable, string[]> rows = t => t.Rows.Cast<DataRow>()
					.Select(r => string.Join("|", strArrColumns.Select(c => r[c].ToString()))).OrderBy(s => s).ToArray();
				string[] strArrExpected = rows(table);
				if (table.TableName == PDKTableRelations.FileInfoTableName)
					strArrExpected = strArrExpected.Select(s => s.Replace("\"gigabit\"", " gigabit ")).OrderBy(s => s).ToArray();
				Assert.Equal(strArrExpected, rows(dsBack.Tables[table.TableName]));
			}
		}

		[Fact]
		public void Write_CutsLongNamesAndStripsQuotesFromCData()
		{
			DataSet ds = ReadSample();
			// A 300-character name is cut to 251 characters plus "...", 254 in all.
			ds.Tables[PDKTableRelations.FileInfoTableName].Rows[0]["ShortName"] = new string('n', 300);

			XmlDocument doc = new PDKComponentWriter(PDKTableRelations.FileInfoTableName, ds).GenerateSoftwareComponentXmlDocument();

			string strName = doc.SelectSingleNode("Manifest/SoftwareComponent/Name/Display").InnerText;
			Assert.Equal(new string('n', 251) + "...", strName);
			Assert.Equal("Driver for the onboard  gigabit  controller",
				doc.SelectSingleNode("Manifest/SoftwareComponent[@releaseID='R300']/Description/Display").InnerText);
		}

		[Fact]
		public void Write_WithoutDataSetThrows()
		{
			// Writing with no DataSet throws ArgumentNullException.
			Assert.Throws<ArgumentNullException>(() => new PDKComponentWriter(PDKTableRelations.FileInfoTableName, null).Write(Path.Combine(TestFiles.NewFolder(), "x.xml")));
		}

		[Fact]
		public void GetServicePackVersionFromDescription_TakesTheFirstNumber()
		{
			Assert.Equal("2", PDKComponentWriter.GetServicePackVersionFromDescription("Service Pack 2"));
			// Only the first run of digits counts: "SP10a, then 3" gives "10", not "3".
			Assert.Equal("10", PDKComponentWriter.GetServicePackVersionFromDescription("SP10a, then 3"));
		}

		[Fact]
		public void GetDateTime_GivesTheDateWithItsUtcOffset()
		{
			DateTime date = new DateTime(2008, 3, 4, 5, 6, 7);
			TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset(date);
			// The custom TimeSpan format drops the sign, so the sign is added by hand. For
			// example, an offset of -5 hours gives "-05:00".
			string strExpected = "2008-03-04T05:06:07" + (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString(@"hh\:mm");

			Assert.Equal(strExpected, PDKComponentWriter.GetDateTime(date));
			Assert.Equal(strExpected, PDKInvColWriter.GetDateTime(date));
			// The current time cannot be predicted, so only its shape is checked.
			Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d[+-]\d\d:\d\d$"), PDKUtilities.GetPdkFormattedCurrentTime());
		}
	}
}
