/*
 * Builds the empty DataTables of the PDK schema, with every column typed as string, and links them
 * with DataRelations. Callers first add tables with the AddDefault and Add methods. They then call
 * the Relate methods, which look tables and columns up by name, so the tables must already be in
 * the DataSet. Both AddDefaultComponentTablesToDataSet and AddDefaultBundleTablesToDataSet add the
 * same four system and OS tables. Calling both on one DataSet would therefore add those table
 * names twice, and DataTableCollection.Add rejects a duplicate name.
 */
using System.Data;

namespace Utilities.PDK
{
	/// <summary>
	/// The PDK table schema: table names, their string columns and the relations between them.
	/// Each relation is named after its child table. Relations are made without constraints,
	/// because bundle rows share the system and OS tables with release rows, and a relation whose
	/// name is already in the DataSet is left as it is.
	/// </summary>
	public static class PDKTableRelations
	{
		#region Table & Relation Names
		/// <summary>
		/// The release, bundle and InvCol tables take their names from the callers' parameters, so
		/// these constants are only the names used when callers pass them, as the tests and example
		/// program do.
		/// </summary>
		public const string FileInfoTableName = "FileInfo";
		public const string ReleaseComponentsTableName = "ReleaseComponents";
		public const string ComponentInfoTableName = "ComponentInfo";
		public const string PCIDataTableName = "PCIData";
		public const string ReleaseDependenciesTableName = "ReleaseDependencies";
		public const string SubComponentsTableName = "SubComponents";
		public const string ReleaseSystemTableName = "ReleaseSystem";
		public const string ReleaseSystemDependenciesTableName = "ReleaseSystemDependencies";
		public const string ReleaseOSesTableName = "ReleaseOSes";
		public const string ReleaseOSLanguagesTableName = "ReleaseOSLanguages";
		public const string ReleaseServicePacksTableName = "ReleaseServicePacks";
		public const string ReservedNodeTableName = "Reserved";
		public const string BundlesTableName = "Bundles";
		public const string BundleContentsTableName = "BundleContents";
		/// <summary>
		/// RelateBundlesToContents names its relation after the contents table it is given, so this
		/// constant matches that relation only when the contents table is called BundleContents.
		/// </summary>
		public const string BundleContentsRelationName = BundleContentsTableName;
		public const string InvColTableName = "InvCol";
		public const string CatalogInfoTableName = "CatalogInfo";
		/// <summary>
		/// The name of the contents-to-release relation stays fixed whatever the release table is
		/// called, so GetChildRows(FileInfoRelationName) finds it under any components table name.
		/// </summary>
		public const string FileInfoRelationName = "FileInfoRelation";
		#endregion

		/// <summary>
		/// The key of the OS table, in the order AddReleaseOSData passes its values to Rows.Find.
		/// </summary>
		public static readonly string[] strArrReleaseOSesPrimaryKeyColumnNames = { "ReleaseID", "OSCode", "OSVendor", "OSDescription", "MajorVersion" };

		#region Table Columns
		/// <summary>
		/// CreateTable adds the columns in array order, so any positional Rows.Add follows these
		/// arrays. For example, a bundle row added as ("B200", time, "1.0", path, display) fills
		/// BundleID, dateTime, BundleVersion, path and Display, and leaves the rest DBNull.
		/// </summary>
		private static readonly string[] strArrFileInfoColumns = { "ReleaseID", "FileName", "SubFilelibDir", "FileTypeCode", "MD5Hash", "VendorVersion", "TorritixVersion", "TypeCode", "ProjectTypeDescription", "Urgency", "UrgencyDescription", "UrgencyDefinition", "BriefDescription", "CategoryName", "PluginDescription", "SubCode", "LibraryName", "ExternalPromoDate", "ShortName", "HasSystems", "HasOSes" };
		private static readonly string[] strArrReleaseComponentsColumns = { "ReleaseID", "DeviceGenID" };
		private static readonly string[] strArrComponentInfoColumns = { "DeviceGenID", "Embedded", "DeviceName" };
		private static readonly string[] strArrPCIDataColumns = { "DeviceGenID", "PCIDeviceID", "PCIVendorID", "PCISubsystemID", "PCISubsystemVendorID" };
		private static readonly string[] strArrReleaseDependenciesColumns = { "ReleaseID", "PrereqDeviceID", "PrereqTypeCode", "PrereqVersion", "PrereqSubComponentName", "ProjectTypeDescription" };
		private static readonly string[] strArrSubComponentsColumns = { "ReleaseID", "DeviceID", "SubComponentName", "SubComponentVersion", "FirmwareDesc" };
		private static readonly string[] strArrReleaseSystemColumns = { "ReleaseID", "BrandID", "BrandAbbrev", "BrandName", "BIOSID", "ModelName" };
		private static readonly string[] strArrReleaseSystemDependenciesColumns = { "ReleaseID", "BIOSID", "TypeCode", "DeviceID", "Version", "ProjectTypeDescription" };
		private static readonly string[] strArrReleaseOSesColumns = { "ReleaseID", "OSCode", "OSVendor", "OSDescription", "MajorVersion", "MinorVersion", "OSArch" };
		private static readonly string[] strArrReleaseOSLanguagesColumns = { "ReleaseID", "OSCode", "LanguageCode", "LanguageName" };
		private static readonly string[] strArrReleaseServicePacksColumns = { "ReleaseID", "OSCode", "SPCode" };
		private static readonly string[] strArrReservedNodeColumns = { "ReleaseID", "SystemGenID" };
		private static readonly string[] strArrBundlesColumns = { "BundleID", "dateTime", "BundleVersion", "path", "Display", "Description", "CategoryDisplay", "BIOSID", "OS", "RevisionHistory" };
		private static readonly string[] strArrBundleContentsColumns = { "BundleID", "FileName" };
		private static readonly string[] strArrInvColColumns = { "ReleaseID", "MD5Hash", "Path", "DateTime", "ReleaseDate", "VendorVersion", "TorritixVersion", "OSCode" };
		private static readonly string[] strArrCatalogInfoColumns = { "name", "ReleaseID", "BaseLocation", "Description", "Path", "BundlesTable", "ComponentsTable", "Date" };
		#endregion

		#region Tables
		/// <summary>
		/// The key columns are set in the order of the name array, and Rows.Find needs its values
		/// in that same order. Setting a key makes those columns unique as a combination and
		/// non-null, so a later Rows.Add that repeats a key, or that leaves a key column DBNull,
		/// throws. With the five-column OS key, two rows that differ only in MinorVersion or OSArch
		/// count as duplicates.
		/// </summary>
		public static void AddPrimaryKeysToTable(ref DataSet dsData, string[] strArrColumnNames, string strTableName)
		{
			DataTable dtTable = dsData.Tables[strTableName];
			DataColumn[] keyColumns = new DataColumn[strArrColumnNames.Length];
			for (int i = 0; i < strArrColumnNames.Length; i++)
				keyColumns[i] = dtTable.Columns[strArrColumnNames[i]];
			dtTable.PrimaryKey = keyColumns;
		}

		/// <summary>
		/// Adds the empty release table under the given name and its child tables, all but the
		/// Reserved table, without relations.
		/// </summary>
		public static void AddDefaultComponentTablesToDataSet(string strReleaseTableName, ref DataSet dsData)
		{
			// The release table gets the FileInfo columns under whatever name the caller passes.
			// The Reserved table is left out and is added only through
			// AddReservedNodeTabletoDataSet.
			dsData.Tables.Add(CreateTable(strReleaseTableName, strArrFileInfoColumns));
			dsData.Tables.Add(CreateTable(ReleaseComponentsTableName, strArrReleaseComponentsColumns));
			dsData.Tables.Add(CreateTable(ComponentInfoTableName, strArrComponentInfoColumns));
			dsData.Tables.Add(CreateTable(PCIDataTableName, strArrPCIDataColumns));
			dsData.Tables.Add(CreateTable(ReleaseDependenciesTableName, strArrReleaseDependenciesColumns));
			dsData.Tables.Add(CreateTable(SubComponentsTableName, strArrSubComponentsColumns));
			dsData.Tables.Add(CreateTable(ReleaseSystemDependenciesTableName, strArrReleaseSystemDependenciesColumns));
			AddSystemAndOSTables(dsData);
		}

		public static void AddReservedNodeTabletoDataSet(ref DataSet dsData)
		{
			dsData.Tables.Add(CreateTable(ReservedNodeTableName, strArrReservedNodeColumns));
		}

		/// <summary>
		/// Adds the empty bundle table under the given name, its contents table, and the system
		/// and OS tables that bundle reading fills.
		/// </summary>
		public static void AddDefaultBundleTablesToDataSet(string strBundlesTableName, ref DataSet dsData)
		{
			dsData.Tables.Add(CreateTable(strBundlesTableName, strArrBundlesColumns));
			dsData.Tables.Add(CreateTable(BundleContentsTableName, strArrBundleContentsColumns));
			// Adds the same system and OS tables as the component path, so bundle tables and
			// component tables cannot both be added to one DataSet.
			AddSystemAndOSTables(dsData);
		}

		/// <summary>
		/// The system and OS tables, which release and bundle rows share.
		/// </summary>
		private static void AddSystemAndOSTables(DataSet dsData)
		{
			dsData.Tables.Add(CreateTable(ReleaseSystemTableName, strArrReleaseSystemColumns));
			dsData.Tables.Add(CreateTable(ReleaseOSesTableName, strArrReleaseOSesColumns));
			dsData.Tables.Add(CreateTable(ReleaseOSLanguagesTableName, strArrReleaseOSLanguagesColumns));
			dsData.Tables.Add(CreateTable(ReleaseServicePacksTableName, strArrReleaseServicePacksColumns));
		}

		/// <summary>
		/// Returns the table without adding it to any DataSet, so the caller decides where it goes.
		/// </summary>
		public static DataTable CreateInvColDataTable()
		{
			return CreateTable(InvColTableName, strArrInvColColumns);
		}

		public static void AddDefaultInvColTableToDataSet(string strInvColTableName, ref DataSet dsData)
		{
			dsData.Tables.Add(CreateTable(strInvColTableName, strArrInvColColumns));
		}

		/// <summary>
		/// Adds the catalog info table with one row holding the given values.
		/// </summary>
		public static void AddCatalogInfoToDataSet(string strName, string strPath, string strBundlesTable, string strComponentsTable, string strReleaseID, string strBaseLocation, string strDate, string strDescription, ref DataSet dsData)
		{
			DataTable dtCatalogInfo = CreateTable(CatalogInfoTableName, strArrCatalogInfoColumns);
			// The values are placed by position in column order (name, ReleaseID, BaseLocation,
			// Description, Path, BundlesTable, ComponentsTable, Date), which differs from the
			// parameter order. For example, strPath lands in the fifth column, Path.
			dtCatalogInfo.Rows.Add(strName, strReleaseID, strBaseLocation, strDescription, strPath, strBundlesTable, strComponentsTable, strDate);
			dsData.Tables.Add(dtCatalogInfo);
		}

		private static DataTable CreateTable(string strTableName, string[] strArrColumnNames)
		{
			// Every column is a string, so flags and numbers are stored as text, such as
			// HasSystems "1" or Embedded "True".
			DataTable dtTable = new DataTable(strTableName);
			foreach (string strColumnName in strArrColumnNames)
				dtTable.Columns.Add(strColumnName, typeof(string));
			return dtTable;
		}
		#endregion

		#region Relations
		/// <summary>
		/// Relates the release table to its child tables, and the device tables to each other.
		/// </summary>
		public static void RelatePDKDataTables(string strReleaseTableName, ref DataSet dsData)
		{
			// Each release child table is related by ReleaseID. The OS, language and service pack
			// tables get no relation here, and their ReleaseID can also hold a bundle ID, as the
			// bundle reader's B100 OS row shows.
			Relate(ref dsData, ReleaseComponentsTableName, strReleaseTableName, "ReleaseID", ReleaseComponentsTableName, "ReleaseID");
			Relate(ref dsData, ReleaseDependenciesTableName, strReleaseTableName, "ReleaseID", ReleaseDependenciesTableName, "ReleaseID");
			Relate(ref dsData, SubComponentsTableName, strReleaseTableName, "ReleaseID", SubComponentsTableName, "ReleaseID");
			Relate(ref dsData, ReleaseSystemTableName, strReleaseTableName, "ReleaseID", ReleaseSystemTableName, "ReleaseID");
			Relate(ref dsData, ReleaseSystemDependenciesTableName, strReleaseTableName, "ReleaseID", ReleaseSystemDependenciesTableName, "ReleaseID");
			// Forms the chain release → ReleaseComponents → ComponentInfo → PCIData over
			// DeviceGenID, so a release row reaches its PCI IDs through three GetChildRows calls.
			Relate(ref dsData, ComponentInfoTableName, ReleaseComponentsTableName, "DeviceGenID", ComponentInfoTableName, "DeviceGenID");
			Relate(ref dsData, PCIDataTableName, ComponentInfoTableName, "DeviceGenID", PCIDataTableName, "DeviceGenID");
		}

		public static void RelateBundlesToContents(ref DataSet dsData, string strBundlesTable, string strContentsTable)
		{
			Relate(ref dsData, strContentsTable, strBundlesTable, "BundleID", strContentsTable, "BundleID");
		}

		public static void RelateBundleFilesToComponentInfo(ref DataSet dsData, string strContentsTable, string strComponentsTable)
		{
			// The parent is the contents table and the child is the release table, joined on
			// FileName, so each bundle content row finds the release rows for its file.
			Relate(ref dsData, FileInfoRelationName, strContentsTable, "FileName", strComponentsTable, "FileName");
		}

		private static void Relate(ref DataSet dsData, string strRelationName, string strParentTable, string strParentColumn, string strChildTable, string strChildColumn)
		{
			// A second call with a name that is already present returns without checking which
			// columns the existing relation joins.
			if (dsData.Relations.Contains(strRelationName))
				return;
			// Passing false creates neither a unique constraint on the parent column nor a foreign
			// key, so parent values may repeat and child rows may have no parent.
			dsData.Relations.Add(strRelationName, dsData.Tables[strParentTable].Columns[strParentColumn], dsData.Tables[strChildTable].Columns[strChildColumn], false);
		}
		#endregion
	}
}
