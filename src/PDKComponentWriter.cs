/*
 * Converts between release data held in a DataSet and a manifest XML document of SoftwareComponent
 * elements under one root node. Write builds the document through
 * GenerateSoftwareComponentXmlDocument. That method walks each row of the release table and
 * follows DataRelations set up by PDKTableRelations to child tables for devices, PCI data,
 * dependencies, subcomponents, systems, operating systems, service packs, languages and reserved
 * data. Read goes the other way: it loads a manifest, fills a new DataSet for each
 * SoftwareComponent, removes duplicate rows, relates the tables and stores the result in the field
 * that Write uses. Several values are reshaped on read and restored on write, so both directions
 * must change together.
 */
using System;
using System.Collections;
using System.Xml;
using System.Data;
using System.IO;

using Interfaces.Write_Objects;

using Utilities;
using Utilities.PDK;


namespace Writers
{
	/// <summary>
	/// Summary description for PDKComponentWriter.
	/// </summary>
	public class PDKComponentWriter: WriterBase
	{
		/// <summary>
		/// The DataSet that Write serializes and that Read replaces. Generation only works once its
		/// tables are related, because the writer navigates child rows by relation name.
		/// </summary>
		private DataSet m_dsData;
		/// <summary>
		/// Name of the release table. It is both the root of the relations and the table that gets
		/// one row per SoftwareComponent. It stays "None" only if no name is ever supplied.
		/// </summary>
		private string	m_strReleaseDataTableName = "None";

		/// <summary>
		/// Private, so every outside caller has to supply a release table name and a DataSet (which
		/// may be null).
		/// </summary>
		private PDKComponentWriter()
		{}

		/// <summary>
		/// A null DataSet leaves the writer able only to Read. Write throws until RelatedDataSet is
		/// set.
		/// </summary>
		public PDKComponentWriter(string strReleaseDataTableName, DataSet dsData)
		{
			m_strReleaseDataTableName = strReleaseDataTableName;
			if( dsData != null)
			{
				// Works on a copy, so the relations added next are attached to this writer's
				// DataSet and not to the caller's.
				m_dsData = dsData.Copy();
				// Relations are built right away because GenerateSoftwareComponentXmlDocument
				// calls GetChildRows by relation name on this DataSet.
				PDKTableRelations.RelatePDKDataTables(strReleaseDataTableName,ref m_dsData );	
			}
		}

		~PDKComponentWriter()
		{
		}



		/// <summary>
		/// Changing this after construction does not rebuild relations. The new name must match a
		/// table that is already related in RelatedDataSet.
		/// </summary>
		public string PrimaryTableName
		{
			get
			{
				return m_strReleaseDataTableName;
			}
			set
			{
				m_strReleaseDataTableName = value;
			}
		}

		/// <summary>
		/// The setter stores the DataSet as given, without the copy and relation step the
		/// constructor performs. A DataSet assigned here must already be related for Write to find
		/// child rows.
		/// </summary>
		public DataSet RelatedDataSet
		{
			get
			{
				return m_dsData;
			}
			set
			{
				m_dsData = value;
			}
		}



		/// <summary>
		/// Builds the whole XML in memory first, then creates the target's folder if needed and
		/// saves over strTarget.
		/// </summary>
		public override void Write( string strTarget)
		{
			if( m_dsData == null )
				throw( new ArgumentNullException( "null RelatedDataSet, PDK Components Writer needs RelatedDataSet object to write documents, otherwise it can only read them. Please set RelatedDataSet object"));

			XmlDocument component = GenerateSoftwareComponentXmlDocument();

			string strDir = Path.GetDirectoryName(strTarget);
			// Path.GetDirectoryName returns an empty string for a bare file name, so the length
			// check skips folder creation when the target is in the current directory.
			if( strDir.Length > 0 && !Directory.Exists( strDir) )
				Directory.CreateDirectory(strDir);

			component.Save(strTarget);
		}

		/// <summary>
		/// Returns null when the file has no Manifest/SoftwareComponent nodes, and leaves the
		/// previous DataSet untouched in that case. Otherwise it replaces m_dsData with freshly
		/// read data and returns it.
		/// </summary>
		public override DataSet Read( string strTarget)
		{
			XmlDocument xdoc = new XmlDocument();
			xdoc.Load(strTarget);

			XmlNodeList softwareComponents = xdoc.SelectNodes("Manifest/SoftwareComponent");

			if( softwareComponents.Count <= 0 )
				return null;

			// A fresh set of empty tables. Anything previously held in m_dsData is discarded once
			// at least one component is found.
			m_dsData = CreateEmptyPDKDataSet();

			foreach( XmlNode softwareComponent in softwareComponents )
			{
				DataTable dtReleaseData = m_dsData.Tables[ m_strReleaseDataTableName];
				// The row starts with HasSystems and HasOSes set to "0". It is added to the table
				// before the flags are known, and the flags are raised on the live row afterwards.
				DataRow newRelease = CreateReleaseFileRow( dtReleaseData, softwareComponent); 

				dtReleaseData.Rows.Add( newRelease );
				// Reads Device children into the components, component info, PCI, dependency and
				// subcomponent tables. The same DataSet instance comes back.
				m_dsData = ReadDeviceNodeData( m_dsData, softwareComponent );

				// The writer later emits SupportedOperatingSystems only when this flag is "1", so
				// the flag must reflect whether any OS node was read.
				if( ReadSupportedOperatingSystemsData( m_dsData, softwareComponent) )
					newRelease["HasOSes"] = "1";

				if( ReadSupportedSystemsData( m_dsData, softwareComponent ) )
					newRelease["HasSystems"] = "1";

				// Reserved rows go into a table that is created on first use, so a manifest
				// without Reserved data never gains that table.
				ReadReservedData( m_dsData, softwareComponent );
			}

			//The data will be duplicated when we did a multiple selection work.
			//Hence return the distinct table set
			for( int i= m_dsData.Tables.Count -1 ; i>=0 ; i-- )
			{
				// Walking backwards keeps the loop correct. Each processed table is removed at i
				// and its distinct copy appended at the end, beyond the indices still to visit, so
				// every original table is handled exactly once.
				DataTable dtOrg = m_dsData.Tables[i];
				// Tables without columns are skipped, since a distinct copy of them would carry
				// nothing.
				if( dtOrg.Columns.Count ==0)
					continue;

				DataTable dtDistinct = TableOperations.SelectDistinct( dtOrg, dtOrg.Columns);
				m_dsData.Tables.RemoveAt(i);
				m_dsData.Tables.Add( dtDistinct );
			}

			// Relations are rebuilt only after the distinct copies have replaced the originals, so
			// they point at the tables that are actually kept.
			PDKTableRelations.RelatePDKDataTables( m_strReleaseDataTableName, ref m_dsData);
			return m_dsData;
		}


		/// <summary>
		/// Returns a document holding only the root node when there is no DataSet. Otherwise it
		/// appends one SoftwareComponent per release row. Child order is: the header children from
		/// GenCatalogSoftwareComponent, SupportedDevices, optional SupportedSystems, optional
		/// SupportedOperatingSystems, ImportantInfo, Criticality, then optional Reserved.
		/// </summary>
		public XmlDocument GenerateSoftwareComponentXmlDocument()
		{	
			// The document is created through a shared helper for UTF-16. The root comes from
			// PDKUtilities, so root naming and attributes live outside this class.
			XmlDocument xmlDoc = Utilities.XmlUtilites.GenerateEmptyUTF16XmlDocument();

			XmlNode catalog = PDKUtilities.CreatePDKDocumentRootNode( xmlDoc );
			xmlDoc.AppendChild( catalog );

			if( m_dsData == null )
				return xmlDoc;

			DataSet pdkDataSet = m_dsData;
			DataTable dtReleases = pdkDataSet.Tables[ m_strReleaseDataTableName];

			foreach( DataRow release in dtReleases.Rows )
			{
				XmlNode softwareComponent = GenCatalogSoftwareComponent( release, xmlDoc );

				//Start Modifications to generate output version independent tags. 
				//These are for the new manifest versions.

				ArrayList alSupportedDevices = CreateSupportedDevicesAndSystemsNode( release, pdkDataSet, xmlDoc );

				//The devices are required to be containing all the smaller nodes PCIInfo, Prereqs, SubComponent and Display. Hence they should have already been appeneded.
				//All, the rest of the nodes need to be appended.
				foreach( XmlNode node in alSupportedDevices )
				{
					softwareComponent.AppendChild( node );
				}

				XmlNode supportedOSes = CreateSupportedOperatingSystems( release, pdkDataSet, xmlDoc );
				if(supportedOSes !=null)
				{
					softwareComponent.AppendChild( supportedOSes );
				}

				softwareComponent.AppendChild( GetManifestImportantInfo( release, xmlDoc) );
				softwareComponent.AppendChild( GetCriticality( release, xmlDoc ) );

				// Null when the DataSet has no Reserved table or this release has no reserved
				// rows. Nothing is appended in that case.
				ArrayList alReservedNodes = CreateReservedNode( release, pdkDataSet, xmlDoc );
				if(alReservedNodes != null)
				{
					foreach( XmlNode node in alReservedNodes )
					{
						softwareComponent.AppendChild( node );
					}
				}
				
				// Both clean-ups run on the finished component before it is attached to the
				// catalog. They therefore see every CDATA section and the final Name/Display text.
				RecursiveCDataStripSearch( softwareComponent );
				TrimNameText(softwareComponent);
				catalog.AppendChild( softwareComponent );
			}
			return xmlDoc;
		}

		/// <summary>
		/// Depth-first over the node and all its descendants. In each CDATA section, every double
		/// quote is replaced by a space, so a title with quoted words keeps its length but loses
		/// the quotes. The node passed in is returned unchanged in identity.
		/// </summary>
		private static XmlNode RecursiveCDataStripSearch(XmlNode node)
		{
			if(node.NodeType == XmlNodeType.CDATA)
			{
				string xmlData = node.InnerText;
				node.InnerText = xmlData.Replace('"',' ');
			}

			XmlNodeList list = node.ChildNodes;
			foreach(XmlNode n in list)
				RecursiveCDataStripSearch(n);
			
			return node;
		}

		/// <summary>
		/// Caps Name/Display at 255 characters. Longer text keeps its first 251 characters and
		/// gains "...", so for example a 300-character title becomes 254 characters. A log line
		/// names the release being trimmed.
		/// </summary>
		private static void TrimNameText(XmlNode component)
		{
			XmlAttribute releaseIDNode = component.Attributes["releaseID"];
			XmlNode displayNode = component.SelectSingleNode( "Name/Display" );

			// IData supports only 255 characters
			if( displayNode != null & displayNode.InnerText.Length > 255 )
			{
				Logger.WriteLine("\t Trimming text for release: " + releaseIDNode.Value);
				string xmlData = displayNode.InnerText;
				xmlData = xmlData.Remove(251, xmlData.Length - 251);
				xmlData = xmlData + "...";
				displayNode.InnerText = xmlData;
			}
		}

		/// <summary>
		/// Formats the time as the sortable "s" pattern with invariant culture, then appends the
		/// local zone's UTC offset for that instant. The offset comes from TimeSpan.ToString, such
		/// as "05:30:00" or "-08:00:00". A plus sign is added only when no minus is present, and
		/// the last three characters (the ":00" seconds) are cut, giving "+05:30" or "-08:00". A
		/// zero offset ends up as "+00:00".
		/// </summary>
		public static string GetDateTime( System.DateTime dateTime )
		{
			// Add TimeZone Value
			TimeZone tz = TimeZone.CurrentTimeZone;

			string strDateTime = dateTime.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo);

			string strOffset = tz.GetUtcOffset(dateTime).ToString();
			if ( strOffset.StartsWith("-") )
			{
				// Offset is already prefixed with negative sign. Do not preceed
				strDateTime += strOffset;
			}
			else // Need to add the positive sign 
			{
				strDateTime += "+" + strOffset;
			}

			// Remove the redundant 0's after the colon. '+05:30:00' ==> '+05:30'
			strDateTime = strDateTime.Substring(0, strDateTime.Length - 3);
			return strDateTime;
		}


		public static DateTime GetDateTime( string strDateTime )
		{
			throw( new Exception( "Function not Implemented" ) );
		}



		//--------------------------------PDK Objects Read----------------------------------------//


		private bool ReadSupportedSystemsData( DataSet dsData, XmlNode softwareComponent)
		{
			// Only called from Read, where the DataSet comes from CreateEmptyPDKDataSet, so both
			// system tables are expected to exist.
			DataTable dtReleaseSystems = dsData.Tables[ PDKTableRelations.ReleaseSystemTableName ];
			DataTable dtReleaseSystemDependencies = dsData.Tables[ PDKTableRelations.ReleaseSystemDependenciesTableName ];
			bool bHasSupportedSystems = false;
			string strReleaseID = softwareComponent.Attributes[ "releaseID"].Value;

			// Each Brand supplies the release, brand and display name fields. Each Model under it
			// becomes its own row that copies those brand fields and adds BIOSID and ModelName. A
			// Brand with no Model produces no row, yet still sets the return flag to true.
			XmlNodeList brandsList = softwareComponent.SelectNodes( "./SupportedSystems/Brand");
			foreach( XmlNode brand in brandsList )
			{
				DataRow newRelease = dtReleaseSystems.NewRow();
				bHasSupportedSystems = true;

				AddValue( newRelease , "ReleaseID", strReleaseID);

				string strBrandID = brand.Attributes["key"].Value;
				AddValue( newRelease , "BrandID", strBrandID);

				string strBrandPrefix = brand.Attributes["prefix"].Value;	
				AddValue( newRelease , "BrandAbbrev", strBrandPrefix);

				XmlNode brandNameNode = brand.SelectSingleNode( "./Display" );
				string strBrandName = brandNameNode.InnerText;
				AddValue( newRelease , "BrandName", strBrandName);

				XmlNodeList modelsList = brand.SelectNodes("./Model");
				foreach( XmlNode model in modelsList )
				{
					DataRow newReleaseRow = dtReleaseSystems.NewRow();

					// Clones the brand-level values column by column into the model row, so every
					// model row carries the full brand data.
					TableOperations.createRowClone( newRelease , newReleaseRow, dtReleaseSystems.Columns );

					string strBiosID = model.Attributes["systemID"].Value;
					AddValue( newReleaseRow , "BIOSID", strBiosID);

					XmlNode modelNameNode = model.SelectSingleNode( "./Display" );
					string strModelName = modelNameNode.InnerText;
					AddValue( newReleaseRow , "ModelName", strModelName);

					dtReleaseSystems.Rows.Add( newReleaseRow );

					//now append the dependencies for this row
					AddReleaseSystemDependencies( dtReleaseSystemDependencies, model);
				}
			}
			

			return bHasSupportedSystems;
		}

		private void AddReleaseSystemDependencies( DataTable dtReleaseSystemDependencies, XmlNode modelNode )
		{
			// The Model sits three levels below SoftwareComponent (Model, Brand,
			// SupportedSystems), which is why ParentNode is taken three times to reach releaseID.
			string strReleaseID = modelNode.ParentNode.ParentNode.ParentNode.Attributes["releaseID"].Value;
			string strBiosID = modelNode.Attributes["systemID"].Value;

			XmlNodeList dependencies =modelNode.SelectNodes("./Dependency");
			foreach( XmlNode dependency in dependencies )
			{
                string componentType = dependency.Attributes["componentType"].Value;
                string deviceID = dependency.Attributes["componentID"].Value;

                // A BIOS dependency with componentID "159" is stored in the release-level
                // dependency table, not the per-system one. That table is reached through the
                // owning DataSet. On write such BIOS entries come back through GetDependencies
                // onto each Model of a BIOS release.
                if (componentType == "BIOS" && deviceID.Equals("159"))
                {
                    //skip 159 components so no duplicates are written to releaseSystemDependenciesTable
                    AddDependencyRow( dtReleaseSystemDependencies.DataSet.Tables[PDKTableRelations.ReleaseDependenciesTableName],
												dependency,strReleaseID);
                }
                else
                {
                    // All other dependencies are keyed by release and BIOSID.
                    // GetSystemDependencies later selects them by that BIOSID for FRMW releases.
                    DataRow newDependencyRow = dtReleaseSystemDependencies.NewRow();
				    AddValue( newDependencyRow , "TypeCode", componentType);
				    AddValue( newDependencyRow , "ReleaseID", strReleaseID);	//ReleaseToSystemToDependency
				    AddValue( newDependencyRow , "BIOSID", strBiosID);
				    AddValue( newDependencyRow , "DeviceID", deviceID);

				    string strVersion = dependency.Attributes["version"].Value;
				    AddValue( newDependencyRow , "Version", strVersion);

				    XmlNode projectTypeDescriptionNode = dependency.SelectSingleNode( "./Display" );
				    string strDescription = projectTypeDescriptionNode.InnerText;
				    AddValue( newDependencyRow , "ProjectTypeDescription", strDescription);

				    dtReleaseSystemDependencies.Rows.Add(newDependencyRow);
                }
			}
		}

		/// <summary>
		/// Public and static so it can run on any DataSet with the OS tables. It sets the
		/// ReleaseOSes primary key before reading, because AddReleaseOSData looks rows up with
		/// Rows.Find, which needs that key. Returns true if at least one OperatingSystem node was
		/// processed.
		/// </summary>
		public static bool ReadSupportedOperatingSystemsData( DataSet dsData, XmlNode softwareComponent)
		{
			DataTable dtReleaseOSes = dsData.Tables[ PDKTableRelations.ReleaseOSesTableName];
			DataTable dtReleaseOSLanguages = dsData.Tables[PDKTableRelations.ReleaseOSLanguagesTableName];
			DataTable dtReleaseServicePacks = dsData.Tables[PDKTableRelations.ReleaseServicePacksTableName ];
			PDKTableRelations.AddPrimaryKeysToTable( ref dsData, PDKTableRelations.strArrReleaseOSesPrimaryKeyColumnNames , PDKTableRelations.ReleaseOSesTableName );

			bool bHasOSComponents = false;

			XmlNodeList osNodeList = softwareComponent.SelectNodes( "./SupportedOperatingSystems/OperatingSystem");

			//Try if by chance the document only has target OSs.
			if( osNodeList == null || osNodeList.Count == 0 )
				osNodeList = softwareComponent.SelectNodes( "./TargetOSes/OperatingSystem");		
					
			foreach( XmlNode os in osNodeList )
			{
				bHasOSComponents = true;

				// Each OS node feeds three tables: the OS row itself, an optional service pack row
				// parsed from its display text, and one row per supported language.
				AddReleaseOSData( dtReleaseOSes, os);
				AddReleaseServicePackData( dtReleaseServicePacks, os);
				AddReleaseLanguagesData( dtReleaseOSLanguages, os) ;
			}
			return bHasOSComponents;
		}


		/// <summary>
		/// One row per Language under SupportedLanguages, keyed by release and osCode. The language
		/// code comes from the lang attribute and the name from the element text.
		/// </summary>
		public static void AddReleaseLanguagesData( DataTable dtReleaseLanguages, XmlNode osNode )
		{
			string strReleaseID = osNode.ParentNode.ParentNode.Attributes["releaseID"].Value;
			string strOSCode = osNode.Attributes["osCode"].Value;

			XmlNodeList languageList = osNode.SelectNodes("./SupportedLanguages/Language");
			foreach( XmlNode languageNode in languageList )
			{
				DataRow newLanguageRow = dtReleaseLanguages.NewRow();

				AddValue( newLanguageRow, "ReleaseID", strReleaseID);
				AddValue( newLanguageRow, "OSCode", strOSCode);

				string strLanguage = languageNode.Attributes["lang"].Value;
				AddValue( newLanguageRow, "LanguageCode", strLanguage);

				string strLanguageName = languageNode.InnerText;
				AddValue( newLanguageRow, "LanguageName", strLanguageName);
				
				dtReleaseLanguages.Rows.Add( newLanguageRow );
				
			}
		}

		/// <summary>
		/// Takes the service pack from the OS display text. For "Some OS, requires Service Pack 2",
		/// pos points at the comma. Adding the marker length (10) plus one skips ", requires" and
		/// the following space, leaving SPCode "Service Pack 2". Text without the marker adds no
		/// row.
		/// </summary>
		public static void AddReleaseServicePackData( DataTable dtReleaseServicePacks, XmlNode osNode )
		{
			string strDescription = osNode.SelectSingleNode( "./Display" ).InnerText;
			
			string strMarker = ", requires";

			int pos = strDescription.IndexOf( strMarker );

			//Don't create a new Service Pack if the OS Description doesnt say that it requires one eg. Windows Longhorn
			if(  -1 == pos )
				return;
			
			DataRow newServicePack = dtReleaseServicePacks.NewRow();

			//skip the offset
			pos += strMarker.Length + 1;

			//substring the Service Pack Name
			strDescription = strDescription.Substring( pos, strDescription.Length - pos );
			AddValue( newServicePack, "SPCode", strDescription);

			string strReleaseID = osNode.ParentNode.ParentNode.Attributes["releaseID"].Value;
			AddValue( newServicePack, "ReleaseID", strReleaseID);

			string strOSCode = osNode.Attributes["osCode"].Value;
			AddValue( newServicePack, "OSCode", strOSCode);

			dtReleaseServicePacks.Rows.Add( newServicePack );
			
		}

		/// <summary>
		/// Stores the display text only up to ", requires". Reading "Some OS, requires Service Pack
		/// 2" gives OSDescription "Some OS", and text without the marker is kept whole.
		/// CreateOperatingSystemsNode later rebuilds the suffix from the service pack table.
		/// </summary>
		public static void AddReleaseOSData( DataTable dtReleaseOSes, XmlNode osNode )
		{
			string strReleaseID = osNode.ParentNode.ParentNode.Attributes["releaseID"].Value;
			string strOSCode = osNode.Attributes["osCode"].Value;

			string strDescription = osNode.SelectSingleNode( "./Display" ).InnerText;
			
			string strMarker = ", requires";
			int pos = strDescription.IndexOf( strMarker );

			//we can toss the rest of the marker, since we just want the OS description.
			if(  -1 == pos )
				pos = strDescription.Length;
			
			//substring the OS Description
			strDescription = strDescription.Substring(0, pos);
			
			string strOSVendor = osNode.Attributes["osVendor"].Value;
			string strMajorVersion = "";
			// majorVersion is optional and becomes an empty string when absent. An empty
			// MajorVersion later switches the writer into its reduced OS output.
			if(osNode.Attributes["majorVersion"] != null)
				strMajorVersion = osNode.Attributes["majorVersion"].Value;

			//
			//	Check to see if we have already inserted this OS into the table.
			//
			string[] keys = new string[5] {strReleaseID, strOSCode, strOSVendor ,strDescription, strMajorVersion};
			DataRow drExistingOS = dtReleaseOSes.Rows.Find(keys);

			if( drExistingOS == null )
			{
				drExistingOS = dtReleaseOSes.NewRow();

				AddValue( drExistingOS, "ReleaseID", strReleaseID);
				AddValue( drExistingOS, "OSCode", strOSCode);
				AddValue( drExistingOS, "OSVendor", strOSVendor );
				AddValue( drExistingOS, "OSDescription", strDescription);
				AddValue( drExistingOS, "MajorVersion", strMajorVersion);

				dtReleaseOSes.Rows.Add( drExistingOS );
			}

			// Minor version and architecture are written even on a reused row, so the last
			// matching OS node wins. A missing attribute stores "none", which the writer treats as
			// absent and skips on output.
			if(osNode.Attributes["minorVersion"] != null)
			{
				string strMinorVersion = osNode.Attributes["minorVersion"].Value;
				AddValue( drExistingOS, "MinorVersion", strMinorVersion);
			}
			else
				AddValue( drExistingOS, "MinorVersion", "none");

			if(osNode.Attributes["osArch"] != null)
			{
				string strArch = osNode.Attributes["osArch"].Value;
				AddValue( drExistingOS, "OSArch", strArch);
			}
			else
				AddValue( drExistingOS, "OSArch", "none");
		}






		/// <summary>
		/// Each Device under SupportedDevices feeds the five device-related tables. The
		/// table-returning helpers hand back the same instances they were given, so the
		/// reassignments do not switch tables.
		/// </summary>
		private DataSet ReadDeviceNodeData( DataSet dsData, XmlNode softwareComponent)
		{
			DataTable dtData = dsData.Tables[PDKTableRelations.ReleaseComponentsTableName];
			DataTable dtComponentInfo = dsData.Tables[PDKTableRelations.ComponentInfoTableName];
			DataTable dtPCIData = dsData.Tables[PDKTableRelations.PCIDataTableName];
			DataTable dtReleaseDependencies = dsData.Tables[PDKTableRelations.ReleaseDependenciesTableName];
			DataTable dtReleaseSubComponents = dsData.Tables[PDKTableRelations.SubComponentsTableName];

			XmlNodeList deviceNodeList = softwareComponent.SelectNodes("./SupportedDevices/Device");
			foreach( XmlNode deviceNode in deviceNodeList )
			{
				dtData = AddReleaseComponentRows(dtData, deviceNode);
				dtComponentInfo = AddComponentInfoRows(dtComponentInfo, deviceNode);	 //read embedded node
				dtPCIData = AddPCIDataRows(dtPCIData, deviceNode);
				AddReleaseDependencyRows( dtReleaseDependencies, deviceNode );	 //read prereqs nodes
				AddSubComponentsRows( dtReleaseSubComponents, deviceNode );		//subcomp nodes
			}

			return dsData;
		}

		private void AddSubComponentsRows(DataTable dtSubComponents, XmlNode deviceNode)
		{
			// Device sits two levels below SoftwareComponent (Device, SupportedDevices), hence the
			// double ParentNode to reach releaseID.
			string strReleaseID = deviceNode.ParentNode.ParentNode.Attributes[ "releaseID"].Value;
			string strDeviceID = deviceNode.Attributes["componentID"].Value;

			// One row per SubComponent child, tied to both the release and the owning device's
			// componentID. GetSubComponents filters on that DeviceID when writing.
			XmlNodeList subComponentNodeList = deviceNode.SelectNodes( "./SubComponent");
			
			foreach( XmlNode subComponentNode in subComponentNodeList )
			{
				DataRow newSubComponentRow = dtSubComponents.NewRow();
				AddValue( newSubComponentRow, "ReleaseID", strReleaseID);
				AddValue( newSubComponentRow, "DeviceID", strDeviceID);

				string strSubComponentName = subComponentNode.Attributes["subComponentID"].Value;
				AddValue( newSubComponentRow, "SubComponentName", strSubComponentName);

				string strSubComponentVersion = subComponentNode.Attributes["version"].Value;
				AddValue( newSubComponentRow, "SubComponentVersion", strSubComponentVersion);

				XmlNode firmwareDescriptionNode = subComponentNode.SelectSingleNode( "./Display");
				string strFirmwareDescription = firmwareDescriptionNode.InnerText;
				AddValue( newSubComponentRow, "FirmwareDesc", strFirmwareDescription);

				dtSubComponents.Rows.Add( newSubComponentRow );
			}
		}

		/// <summary>
		/// Shared by device dependencies and the BIOS "159" system dependencies. subComponentID is
		/// optional and stored as an empty string when missing, which GetDependencies then leaves
		/// off the written element.
		/// </summary>
		private void AddDependencyRow( DataTable dtReleaseDependencies, XmlNode dependencyNode, string strReleaseID)
		{
			DataRow newDependencyRow = dtReleaseDependencies.NewRow();
			AddValue( newDependencyRow, "ReleaseID", strReleaseID);

			string strPrereqDeviceID = dependencyNode.Attributes["componentID"].Value;
			AddValue( newDependencyRow, "PrereqDeviceID", strPrereqDeviceID);

			string strPrereqTypeCode = dependencyNode.Attributes["componentType"].Value;
			AddValue( newDependencyRow, "PrereqTypeCode", strPrereqTypeCode);

			string strPrereqVersion = dependencyNode.Attributes["version"].Value;
			AddValue( newDependencyRow, "PrereqVersion", strPrereqVersion);

			if(dependencyNode.Attributes["subComponentID"] != null)
			{
				string strPrereqSubDeviceID = dependencyNode.Attributes["subComponentID"].Value;
				AddValue( newDependencyRow, "PrereqSubComponentName", strPrereqSubDeviceID);
			}
			else AddValue(newDependencyRow, "PrereqSubComponentName", "");
			
			XmlNode projectTypeDescriptionNode = dependencyNode.SelectSingleNode( "./Display" );
			string strDescription = projectTypeDescriptionNode.InnerText;
			AddValue( newDependencyRow, "ProjectTypeDescription", strDescription);

			dtReleaseDependencies.Rows.Add(newDependencyRow);
		}

		private void AddReleaseDependencyRows( DataTable dtReleaseDependencies, XmlNode deviceNode )
		{
			XmlNodeList dependencyNodeList = deviceNode.SelectNodes("./Dependency");
			string strReleaseID = deviceNode.ParentNode.ParentNode.Attributes[ "releaseID"].Value;

			foreach( XmlNode dependencyNode in dependencyNodeList )
			{
				AddDependencyRow(dtReleaseDependencies, dependencyNode, strReleaseID);
			}
		}

		/// <summary>
		/// One row per device linking release and componentID. CreateSupportedDevicesAndSystemsNode
		/// walks these rows as children of the release.
		/// </summary>
		private DataTable AddReleaseComponentRows( DataTable dtData, XmlNode deviceNode)
		{
			string strReleaseID = deviceNode.ParentNode.ParentNode.Attributes[ "releaseID"].Value;
			string strDeviceID = deviceNode.Attributes[ "componentID"].Value;

			DataRow drNewRow = dtData.NewRow();

			drNewRow = AddValue( drNewRow, "ReleaseID", strReleaseID);
			drNewRow = AddValue( drNewRow, "DeviceGenID", strDeviceID);

			dtData.Rows.Add( drNewRow );
			
			return dtData;
		}


		/// <summary>
		/// PCI rows are keyed only by the device's componentID, not by release, so the same device
		/// under two releases yields identical rows until Read's distinct pass collapses them.
		/// </summary>
		private DataTable AddPCIDataRows( DataTable dtData, XmlNode device )
		{
			string strDeviceID = device.Attributes[ "componentID"].Value;
			XmlNodeList pciNodeList = device.SelectNodes("./PCIInfo");

			foreach ( XmlNode pciNode in pciNodeList )
			{
				DataRow drData = dtData.NewRow();

				string strPCIDeviceID = pciNode.Attributes[ "deviceID"].Value;
				string strPCIVendorID = pciNode.Attributes[ "vendorID"].Value;
				string strPCISubsystemID = pciNode.Attributes[ "subDeviceID"].Value;
				//Prepend a 0 when the number of characters is odd
				
				int iLength = strPCISubsystemID.Length;
				// Pads an odd-length subsystem ID with a leading zero so it spans whole bytes, for
				// example "1A3" becomes "01A3". IDs of even length are stored unchanged.
				if(iLength%2 != 0 )
					strPCISubsystemID = "0"+strPCISubsystemID;
				
				string strPCISubsystemVendorID = pciNode.Attributes["subVendorID"].Value;
				

				drData = AddValue( drData, "DeviceGenID", strDeviceID);
				drData = AddValue( drData, "PCIDeviceID", strPCIDeviceID);
				drData = AddValue( drData, "PCIVendorID", strPCIVendorID);
				drData = AddValue( drData, "PCISubsystemID", strPCISubsystemID);
				drData = AddValue( drData, "PCISubsystemVendorID", strPCISubsystemVendorID);

				dtData.Rows.Add( drData );				
			}
			return dtData;
		}


		private DataTable AddComponentInfoRows( DataTable dtData, XmlNode device )
		{
			string strDeviceID = device.Attributes[ "componentID"].Value;
			// The embedded flag arrives as "1" or something else and is stored as "True" or
			// "False". CreateDeviceNode converts it back to "1"/"0".
			string strEmbedded = device.Attributes["embedded"].Value;
			
			if(strEmbedded.Equals("1"))
				strEmbedded = "True";
			else strEmbedded = "False"; 
			
			string strDeviceName = device.SelectSingleNode("./Display").InnerText;

			DataRow drNewRow = dtData.NewRow();

			drNewRow = AddValue( drNewRow, "DeviceGenID", strDeviceID);
			drNewRow = AddValue( drNewRow, "Embedded", strEmbedded);
			drNewRow = AddValue( drNewRow, "DeviceName", strDeviceName);

			dtData.Rows.Add( drNewRow );

			return dtData;
		}


		/// <summary>
		/// Builds the release row from SoftwareComponent attributes and child nodes. Several values
		/// are reshaped here and undone in GenCatalogSoftwareComponent and its helpers, so those
		/// two sides must stay in step.
		/// </summary>
		private DataRow CreateReleaseFileRow( DataTable dtReleaseFiles , XmlNode softwareComponent )
		{
			DataRow newReleaseFile = dtReleaseFiles.NewRow();

			string strReleaseID = softwareComponent.Attributes[ "releaseID"].Value;
			newReleaseFile = AddValue( newReleaseFile, "ReleaseID", strReleaseID);

			string strFilePath = softwareComponent.Attributes[ "path" ].Value;
			
			// Splits path at the last forward slash. "a/b/c.exe" gives FileName "c.exe" and
			// SubFilelibDir "a/b", while a path without a slash gives an empty folder. The writer
			// joins them again with '/'.
			int slashMarker = strFilePath.LastIndexOf('/');
			string strFileName;

			if( -1 == slashMarker )
			{
				strFileName = strFilePath;
				strFilePath = "";
			}
			else
			{
				strFileName = strFilePath.Substring(slashMarker+1);
				strFilePath = strFilePath.Substring(0,slashMarker);
			}

			newReleaseFile =  AddValue( newReleaseFile, "FileName", strFileName);
			
			newReleaseFile = AddValue( newReleaseFile, "SubFilelibDir", strFilePath);

			string strFileType = softwareComponent.Attributes[ "packageType" ].Value;
			newReleaseFile = AddValue( newReleaseFile, "FileTypeCode", strFileType);

			string strMD5Hash = softwareComponent.Attributes[ "hashMD5"].Value;
			newReleaseFile = AddValue( newReleaseFile, "MD5Hash", strMD5Hash);

			string strReleaseCreateTime = softwareComponent.Attributes[ "dateTime" ].Value; 
			// Parsed and re-rendered with the current culture's default format, then stored as
			// ExternalPromoDate. GenCatalogSoftwareComponent parses it again under the same
			// culture, and that value overrides the creation time.
			strReleaseCreateTime = System.DateTime.Parse(strReleaseCreateTime).ToString();

			//Start Modifications to read output version independent tags. 
			//These are for the new manifest versions.
			string strVendorVersion = softwareComponent.Attributes[ "vendorVersion" ].Value;
			newReleaseFile = AddValue( newReleaseFile, "VendorVersion", strVendorVersion);

			string strTorritixVersion = softwareComponent.Attributes[ "torritixVersion" ].Value;
			newReleaseFile = AddValue( newReleaseFile, "TorritixVersion", strTorritixVersion);

			string strComponentType = softwareComponent.SelectSingleNode( "./ComponentType" ).Attributes[ "value" ].Value;
			newReleaseFile = AddValue( newReleaseFile, "TypeCode", strComponentType);

			string strProjectTypeDescription = softwareComponent.SelectSingleNode( "./ComponentType/Display" ).InnerText;
			newReleaseFile = AddValue( newReleaseFile, "ProjectTypeDescription", strProjectTypeDescription);

			string strCriticality = softwareComponent.SelectSingleNode( "./Criticality" ).Attributes[ "value" ].Value;
			newReleaseFile = AddValue( newReleaseFile, "Urgency", strCriticality);
		
			string strCriticalityDescription = softwareComponent.SelectSingleNode( "./Criticality/Display" ).InnerText;
			
			//Updates Critical and Definition
			int dashMarker   = strCriticalityDescription.IndexOf('-');
			string	criticalityDesc = strCriticalityDescription.Substring(0, dashMarker);
			newReleaseFile = AddValue( newReleaseFile, "UrgencyDescription", criticalityDesc);
			
			string criticalityDef =  strCriticalityDescription.Substring(dashMarker+1);
			newReleaseFile = AddValue( newReleaseFile, "UrgencyDefinition", criticalityDef);

			string strShortTitle = softwareComponent.SelectSingleNode( "./Name/Display" ).InnerText;

			string strBriefDescription = softwareComponent.SelectSingleNode( "./Description/Display" ).InnerText;
			// A description equal to the title is stored as empty. CreateDescriptionNode
			// substitutes the title when the description is empty, so the written output is the
			// same.
			if( strBriefDescription.Equals( strShortTitle) )
				strBriefDescription = "";

			newReleaseFile = AddValue( newReleaseFile, "BriefDescription", strBriefDescription);

			string strReleaseType = softwareComponent.SelectSingleNode( "./LUCategory" ).Attributes[ "value" ].Value;
			// The placeholders "NONE" and "Not Available" are stored as empty strings.
			// CreateLUCategoryNode restores them when writing.
			if( strReleaseType.Equals( "NONE" ) )
				strReleaseType="";

			newReleaseFile = AddValue( newReleaseFile, "CategoryName", strReleaseType );

			string strPluginDescription = softwareComponent.SelectSingleNode( "./LUCategory/Display" ).InnerText;
			if( strPluginDescription.Equals( "Not Available") )
				strPluginDescription="";

			newReleaseFile =AddValue( newReleaseFile, "PluginDescription", strPluginDescription);

 			string strSubCode = softwareComponent.SelectSingleNode( "./Category" ).Attributes[ "value" ].Value;
			newReleaseFile =AddValue( newReleaseFile, "SubCode", strSubCode );

			string strLibraryName = softwareComponent.SelectSingleNode( "./Category/Display" ).InnerText;
			newReleaseFile =AddValue( newReleaseFile, "LibraryName", strLibraryName );

			newReleaseFile = AddValue( newReleaseFile, "ExternalPromoDate",strReleaseCreateTime );

			newReleaseFile = AddValue( newReleaseFile, "ShortName", strShortTitle );

			// Both flags start at "0". Read raises them on the added row once systems or OSes are
			// found.
			newReleaseFile = AddValue( newReleaseFile, "HasSystems", "0" );
			newReleaseFile = AddValue( newReleaseFile, "HasOSes", "0" );

			return newReleaseFile;
		}

		/// <summary>
		/// Creates the default table layout, with the release table named after this writer's
		/// configured name, so Read can look it up by m_strReleaseDataTableName.
		/// </summary>
		private DataSet CreateEmptyPDKDataSet()
		{
			DataSet pdkDataSet = new DataSet();
			PDKTableRelations.AddDefaultComponentTablesToDataSet( m_strReleaseDataTableName , ref pdkDataSet );

			return pdkDataSet;
		}


		/// <summary>
		/// Returns the row it was given, which is what allows the chained drNewRow = AddValue(...)
		/// style used throughout.
		/// </summary>
		public static DataRow AddValue( DataRow drRow, string strColumnName, string strValue)
		{
			TableOperations.AddValueToDataRow( ref drRow, strColumnName, strValue);
			return drRow;
		}


		/// <summary>
		/// Builds the SoftwareComponent element with its attributes and its Name, ComponentType,
		/// Description, LUCategory and Category children. Device, OS and other nodes are appended
		/// later by the caller.
		/// </summary>
		private XmlNode GenCatalogSoftwareComponent(DataRow drReleaseFileData, XmlDocument doc)
		{
			XmlElement catalogSoftwareComponent = doc.CreateElement("SoftwareComponent");			

			string strReleaseID = drReleaseFileData[ "ReleaseID" ].ToString().Trim();		// Version schemeID
			string strPackageType = drReleaseFileData["FileTypeCode"].ToString().Trim();	//Type of package
			// The package type code "BEW" is written as "LWXP". All other codes pass through
			// unchanged.
			if( strPackageType == "BEW")
				strPackageType = "LWXP";
				
			string strFileName = drReleaseFileData["FileName"].ToString().Trim();

			// Rejoins the folder and file name split apart in CreateReleaseFileRow. An empty
			// folder leaves just the file name.
			string strLocationPath = "";

			if( drReleaseFileData["SubFilelibDir"].ToString().Trim().Length > 0)
				strLocationPath = drReleaseFileData["SubFilelibDir"].ToString().Trim()+'/' + strFileName;
			else
				strLocationPath = strFileName;

			string strMD5Hash = drReleaseFileData["MD5Hash"].ToString().Trim();
			
			// Creation time resolves in three steps: the current time, then a ReleaseCreateTime
			// column if the table has one, then ExternalPromoDate if it is non-empty. The last
			// available source wins.
			string strReleaseCreateTime = System.DateTime.Now.ToString();
			if(drReleaseFileData.Table.Columns.Contains("ReleaseCreateTime") )
				strReleaseCreateTime = drReleaseFileData[ "ReleaseCreateTime" ].ToString().Trim();			

			string strExternalPromoDate = drReleaseFileData["ExternalPromoDate"].ToString().Trim();
			if( strExternalPromoDate.Length > 0)
				strReleaseCreateTime = strExternalPromoDate;

			string strVendorVersion = drReleaseFileData[ "VendorVersion" ].ToString().Trim();
			string strTorritixVersion = drReleaseFileData[ "TorritixVersion" ].ToString().Trim();
			string strShortName = drReleaseFileData[ "ShortName" ].ToString().Trim();

			//Use these to generate references to itself
			//strComponentType, strBriefDescription, strLibraryName, etc.
			string strTypeCode = drReleaseFileData["TypeCode"].ToString().Trim();
			string strTypeDescription = drReleaseFileData [ "ProjectTypeDescription" ].ToString().Trim();
			string strBriefDescription = drReleaseFileData[ "BriefDescription" ].ToString().Trim();
			string strCategoryName = drReleaseFileData[ "CategoryName" ].ToString().Trim();
			string strPluginDescription = drReleaseFileData[ "PluginDescription" ].ToString().Trim();
			string strSubCode = drReleaseFileData[ "SubCode" ].ToString().Trim();
			string strCategory = drReleaseFileData[ "LibraryName" ].ToString().Trim();
		
			catalogSoftwareComponent.SetAttribute( "schemaVersion", "1.0" );
			// packageID and releaseID both carry the release ID.
			catalogSoftwareComponent.SetAttribute("packageID", strReleaseID );
			catalogSoftwareComponent.SetAttribute("releaseID", strReleaseID );
			catalogSoftwareComponent.SetAttribute("hashMD5", strMD5Hash );
			catalogSoftwareComponent.SetAttribute("path", strLocationPath );

			// The same parsed time yields two attributes: releaseDate as month name, day and year
			// in invariant culture, and dateTime in the sortable-with-offset form from
			// GetDateTime.
			string strReleaseDate = System.DateTime.Parse(strReleaseCreateTime).ToString( "MMMM dd, yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo );
			strReleaseCreateTime = GetDateTime( System.DateTime.Parse(strReleaseCreateTime) );
				
			catalogSoftwareComponent.SetAttribute("dateTime", strReleaseCreateTime );
			catalogSoftwareComponent.SetAttribute("releaseDate", strReleaseDate );
			catalogSoftwareComponent.SetAttribute("vendorVersion", strVendorVersion );
			catalogSoftwareComponent.SetAttribute("torritixVersion", strTorritixVersion);
			catalogSoftwareComponent.SetAttribute("packageType", strPackageType );



			catalogSoftwareComponent.AppendChild( CreateNameNode( strShortName, doc) );
			catalogSoftwareComponent.AppendChild( CreateComponentTypeNode( strTypeCode, strTypeDescription, doc) );
			catalogSoftwareComponent.AppendChild( CreateDescriptionNode( strBriefDescription, strShortName, doc) );
			catalogSoftwareComponent.AppendChild( CreateLUCategoryNode( strCategoryName, strPluginDescription, doc) );
			catalogSoftwareComponent.AppendChild( CreateCategoryNode( strSubCode, strCategory, doc) );
	
			return catalogSoftwareComponent;
		}


		/// <summary>
		/// Name, ComponentType, Description, LUCategory and Category all share one shape: an
		/// element holding a Display child with lang "en" whose text is a CDATA section.
		/// </summary>
		private XmlNode CreateNameNode( string strShortName, XmlDocument doc )
		{
			XmlElement nameNode = doc.CreateElement("Name");
			XmlElement displayNode = doc.CreateElement("Display");
			displayNode.SetAttribute("lang","en");

			XmlCDataSection nameCData = doc.CreateCDataSection( strShortName);
			displayNode.AppendChild( nameCData );
			
			nameNode.AppendChild( displayNode );
			return nameNode;
		}

		private XmlNode CreateComponentTypeNode( string strComponentType, string strProjectTypeDescription, XmlDocument doc )
		{
			XmlElement componentTypeNode = doc.CreateElement("ComponentType");
			componentTypeNode.SetAttribute("value",strComponentType);

			XmlElement displayNode = doc.CreateElement("Display");
			displayNode.SetAttribute("lang","en");

			XmlCDataSection projectTypeDescriptionCData = doc.CreateCDataSection( strProjectTypeDescription );
			displayNode.AppendChild( projectTypeDescriptionCData );

			componentTypeNode.AppendChild( displayNode );
			return componentTypeNode;
		}

		/// <summary>
		/// Falls back to the short title when the brief description is empty. This undoes
		/// CreateReleaseFileRow clearing a description that equalled the title.
		/// </summary>
		public static XmlNode CreateDescriptionNode( string strBriefDescription, string strShortTitle, XmlDocument doc )
		{
			string strDescription = strShortTitle;
			if( strBriefDescription.Length!=0)
				strDescription = strBriefDescription;

			XmlElement descriptionNode = doc.CreateElement("Description");
			XmlElement displayNode = doc.CreateElement("Display");
			displayNode.SetAttribute("lang","en");

			XmlCDataSection briefDescriptionCData = doc.CreateCDataSection( strDescription);
			displayNode.AppendChild( briefDescriptionCData );

			descriptionNode.AppendChild( displayNode );
			return descriptionNode;
		}
		private XmlNode CreateLUCategoryNode( string strCategory, string strPlugin, XmlDocument doc )
		{
			// Empty values are written as the "NONE" and "Not Available" placeholders, reversing
			// what CreateReleaseFileRow stored on read.
			if( strCategory.Length == 0 )
				strCategory = "NONE";

			if( strPlugin.Length == 0 )
				strPlugin = "Not Available";

			XmlElement categoryNode = doc.CreateElement("LUCategory");
			categoryNode.SetAttribute("value", strCategory );

			XmlElement displayNode = doc.CreateElement("Display");
			displayNode.SetAttribute( "lang", "en" );

			XmlCDataSection categoryDescriptionCData = doc.CreateCDataSection( strPlugin );
			displayNode.AppendChild( categoryDescriptionCData );

			categoryNode.AppendChild( displayNode );
			return categoryNode;
		}

		private XmlNode CreateCategoryNode( string strCategory, string strCategoryName, XmlDocument doc )
		{
			XmlElement categoryNode = doc.CreateElement("Category");
			categoryNode.SetAttribute("value", strCategory );

			XmlElement displayNode = doc.CreateElement("Display");
			displayNode.SetAttribute( "lang", "en" );

			XmlCDataSection categoryDescriptionCData = doc.CreateCDataSection( strCategoryName );
			displayNode.AppendChild( categoryDescriptionCData );

			categoryNode.AppendChild( displayNode );
			return categoryNode;
		}



		//----------------------------Start of Embedded Devices-----------------------------------//


		private XmlNode CreateDeviceNode( DataRow drReleaseRow, DataRow drDeviceRow, DataSet dsData, XmlDocument doc, ref bool bIsEmbedded)
		{
			// Uses only the first ComponentInfo child row of the device, reached through the
			// relation named after the component info table.
			DataRow[] devicesRows = drDeviceRow.GetChildRows( PDKTableRelations.ComponentInfoTableName );
			DataRow infoRecord = devicesRows[0];

			string strEmbedded = infoRecord["Embedded"].ToString().Trim();
			// Accepts both the "True"/"False" form stored by Read and other stored forms. "0" or
			// empty means not embedded, and any other value counts as embedded.
			if(	strEmbedded.Equals( "True" ) || strEmbedded.Equals( "False" ) )
				strEmbedded = strEmbedded.Equals( "True" )?"1":"0";
			else strEmbedded = (strEmbedded.Equals("0")||strEmbedded.Equals("" ))?"0":"1";

			if(strEmbedded.Equals("1"))
				bIsEmbedded = true;
			else bIsEmbedded = false;

			string strDeviceID = infoRecord["DeviceGenID"].ToString().Trim();

			XmlElement deviceNode = doc.CreateElement( "Device" );
			deviceNode.SetAttribute( "componentID", strDeviceID );
			deviceNode.SetAttribute( "embedded", strEmbedded );

			XmlNode[] pciNodes = CreatePCIDataNodes( infoRecord, dsData, doc );
			if( pciNodes != null )
			{
				foreach( XmlNode pciNode in pciNodes )
					deviceNode.AppendChild( pciNode );
			}

			XmlElement displayNode = doc.CreateElement( "Display" );
			displayNode.SetAttribute( "lang", "en" );

			XmlCDataSection displayCDataNode = doc.CreateCDataSection( infoRecord["DeviceName"].ToString().Trim() );
			displayNode.AppendChild( displayCDataNode );
			deviceNode.AppendChild( displayNode );


			// Dependencies are matched to this device by PrereqDeviceID. BIOS-type ones are left
			// out here because CreateSupportedSystemsNode places them under each Model instead.
			ArrayList alDependencies = GetDependencies( drReleaseRow, drDeviceRow["DeviceGenID"].ToString().Trim(),dsData, doc );
			foreach( XmlElement dependencyElement in alDependencies )
			{
				if(!dependencyElement.Attributes["componentType"].Value.Equals("BIOS"))
				{
					deviceNode.AppendChild( dependencyElement );
				}
			}

			//subcomponent node
			ArrayList alSubComponents = GetSubComponents( drDeviceRow["DeviceGenID"].ToString().Trim(), drReleaseRow, dsData, doc );
			if( alSubComponents != null )
			{
				foreach( XmlElement subCompElement in alSubComponents )
				{
					deviceNode.AppendChild( subCompElement );
				}
			}
			
			return deviceNode;
		}


		/// <summary>
		/// Returns null when the device has no PCI child rows. Otherwise it returns one PCIInfo
		/// element per row, in child-row order.
		/// </summary>
		private XmlNode[] CreatePCIDataNodes( DataRow drDeviceData, DataSet dsData, XmlDocument doc )
		{
			DataRow[] drPCIDevices = drDeviceData.GetChildRows( PDKTableRelations.PCIDataTableName );
			if( drPCIDevices.Length == 0 )
				return null;

			XmlElement[] pciNodes = new XmlElement[ drPCIDevices.Length ];
			int iCount = 0;
			foreach( DataRow drPCI in drPCIDevices )
			{
				pciNodes[iCount] = doc.CreateElement( "PCIInfo" );
				pciNodes[ iCount ].SetAttribute("deviceID", drPCI[ "PCIDeviceID" ].ToString().Trim() );
				pciNodes[ iCount ].SetAttribute("vendorID", drPCI[ "PCIVendorID" ].ToString().Trim() );
				pciNodes[ iCount ].SetAttribute("subDeviceID", drPCI[ "PCISubsystemID" ].ToString().Trim() );
				pciNodes[ iCount ].SetAttribute("subVendorID", drPCI[ "PCISubsystemVendorID" ].ToString().Trim() );

				iCount++;
			}

			return pciNodes;
		}




		/// <summary>
		/// Returns the SupportedDevices element first and, when HasSystems is "1" and system rows
		/// exist, a SupportedSystems element second. The caller appends them in that order.
		/// </summary>
		private ArrayList CreateSupportedDevicesAndSystemsNode( DataRow drReleaseData, DataSet dsData, XmlDocument doc )
		{	
			ArrayList returnNodes = new ArrayList();

			DataRow[] drDevices = drReleaseData.GetChildRows( PDKTableRelations.ReleaseComponentsTableName );
			XmlElement devicesSupported = doc.CreateElement( "SupportedDevices" );

			//hold onto the isembededed property. This will get used to indicate if all the devices are embedded.
			//for a BIOS...
			bool bIsEmbedded = false;
			foreach( DataRow drDevice in drDevices )
			{
				XmlNode deviceNode = CreateDeviceNode( drReleaseData, drDevice, dsData, doc, ref bIsEmbedded );

				if( deviceNode != null )
				{
					devicesSupported.AppendChild( deviceNode );
					// A BIOS release lists a single device: the loop stops after the first device
					// node is appended.
					if( drReleaseData["TypeCode"].ToString().Trim().Equals( "BIOS" ) )
						break;
				}
			}
			returnNodes.Add( devicesSupported );

			string strHasSystems = drReleaseData["HasSystems"].ToString().Trim();
																	
			//if the package has systems, add the supported systems node.
			if(strHasSystems.Equals("1") )
			{
				XmlNode systemsSupportedNode = CreateSupportedSystemsNode( drReleaseData, dsData, doc );
				if(systemsSupportedNode!=null)
					returnNodes.Add( systemsSupportedNode );
			}
			return returnNodes;

		}

		//--------------------------------------OS's-----------------------------------------------//

		private static string EscapeFilterValue( string strValue )
		{
			if( strValue == null )
				return null;
			return strValue.Replace( "'", "''" );
		}

		/// <summary>
		/// Builds one OperatingSystem element per ReleaseOSes row of the release. Returns null when
		/// that table is missing, and an empty container when no row matches. The node name is a
		/// parameter, so the same builder serves SupportedOperatingSystems and any other OS list
		/// with the same shape.
		/// </summary>
		public static XmlNode CreateOperatingSystemsNode( string strNodeName, string strReleaseID, DataSet dsData, XmlDocument doc )
		{
			if(! dsData.Tables.Contains( PDKTableRelations.ReleaseOSesTableName ) )
				return null;

			XmlNode supportedOSes = doc.CreateElement( strNodeName );
			DataTable dtReleaseOSes = dsData.Tables[ PDKTableRelations.ReleaseOSesTableName ];
			DataRow[] releaseOSes = dtReleaseOSes.Select("ReleaseID='"+EscapeFilterValue(strReleaseID)+"'");

			foreach( DataRow drOS in releaseOSes )
			{
				XmlElement osNode = doc.CreateElement( "OperatingSystem" );

				string strOsCode = drOS["OSCode"].ToString().Trim();
				if( !String.IsNullOrEmpty( strOsCode ) )
					osNode.SetAttribute( "osCode", strOsCode);

				string strOsVendor = drOS["OSVendor"].ToString().Trim();
				if( !String.IsNullOrEmpty( strOsVendor ) )
					osNode.SetAttribute( "osVendor", strOsVendor);

				string strMajorVersion = drOS["MajorVersion"].ToString().Trim();
				string strMinorVersion = drOS["MinorVersion"].ToString().Trim();
				// A non-empty major version selects full output: version attributes, service pack
				// attributes, architecture, CDATA display text and languages. Without it only the
				// codes and plain-text display are written.
				if( !String.IsNullOrEmpty( strMajorVersion ) )
				{
					osNode.SetAttribute( "majorVersion", strMajorVersion);

					// The "none" placeholder stored by AddReleaseOSData means no minor version, so
					// the attribute is omitted. The comparison ignores case.
					if(!strMinorVersion.ToLower().Equals("none"))
						osNode.SetAttribute( "minorVersion", strMinorVersion);
				}

				string strServicePackVersion = "";
				string strServicePackDescription = "";

				if( !String.IsNullOrEmpty( strMajorVersion ) )
				{
					// spMajorVersion is the number found in the service pack name, or "0" when
					// there is not exactly one service pack row. spMinorVersion is always written
					// as "0".
					GenerateServicePackValue(strReleaseID, drOS, dsData, ref strServicePackVersion, ref strServicePackDescription );
					osNode.SetAttribute( "spMajorVersion", strServicePackVersion);
					osNode.SetAttribute( "spMinorVersion", "0");
					
					string strOSArch = drOS["OSArch"].ToString().Trim();
					if(strOSArch != "none")
						osNode.SetAttribute("osArch", strOSArch);
				}

			
				string strOsDescription = drOS["OSDescription"].ToString();
				// Rebuilds the text that AddReleaseOSData trimmed. "Some OS" with service pack
				// "Service Pack 2" becomes "Some OS, requires Service Pack 2". Nothing is appended
				// when the version resolved to "0".
				if( !String.IsNullOrEmpty( strServicePackDescription ) && !strServicePackVersion.Equals("0") )
				{
					strOsDescription = strOsDescription + ", requires " + strServicePackDescription;
				}

				XmlElement osDisplayNode = doc.CreateElement( "Display" );
				osDisplayNode.SetAttribute( "lang", "en" );
				
				XmlCDataSection osDescriptionCData = doc.CreateCDataSection( strOsDescription );

				// CDATA is used only in full output. The reduced form sets plain InnerText, which
				// the XML writer escapes instead.
				if( !String.IsNullOrEmpty( strMajorVersion ) )
					osDisplayNode.AppendChild( osDescriptionCData );
				else
					osDisplayNode.InnerText = strOsDescription;

				osNode.AppendChild( osDisplayNode );
		
				if(  !String.IsNullOrEmpty( strMajorVersion ))
				{
					XmlNode osLanguagesNode = GetOSLangs( drOS["OSCode"].ToString().Trim(), strReleaseID, dsData, doc );
					if(osLanguagesNode!=null)
						osNode.AppendChild( osLanguagesNode );
				}

				supportedOSes.AppendChild( osNode );
			}
			return supportedOSes;
		}

		/// <summary>
		/// Emits the OS list only when Read, or whoever filled the row, set HasOSes to "1".
		/// Otherwise it returns null and the caller skips the node.
		/// </summary>
		private XmlNode CreateSupportedOperatingSystems( DataRow drData, DataSet dsData, XmlDocument doc)
		{
			string strHasOSes = drData[ "HasOSes"].ToString().Trim();

			if(! strHasOSes.Equals("1" ) )
				return null;

			string strReleaseID = drData["ReleaseID"].ToString().Trim();

			return CreateOperatingSystemsNode( "SupportedOperatingSystems", strReleaseID, dsData, doc );
		}



		/// <summary>
		/// Returns null when there is no language table. Otherwise it returns a SupportedLanguages
		/// element, possibly empty, holding the rows that match both the release and the given OS
		/// code.
		/// </summary>
		public static XmlNode GetOSLangs( string strOSCode, string strReleaseID, DataSet dsData, XmlDocument doc )
		{
			XmlElement languagesNode = doc.CreateElement( "SupportedLanguages" );

			if(! dsData.Tables.Contains( PDKTableRelations.ReleaseOSLanguagesTableName ) )
				return null;

			DataTable dtReleaseOSLanguages = dsData.Tables[ PDKTableRelations.ReleaseOSLanguagesTableName ];
			DataRow[] osLangs = dtReleaseOSLanguages.Select( "ReleaseID='"+EscapeFilterValue(strReleaseID)+"'" );

			foreach( DataRow drOSLang in osLangs )
			{
				if( drOSLang[ "OSCode" ].ToString().Trim().Equals( strOSCode ) )
				{
					XmlElement language = doc.CreateElement( "Language" );
					
					language.SetAttribute( "lang", drOSLang[ "LanguageCode"].ToString().Trim() );
					XmlNode languageName = doc.CreateTextNode( drOSLang[ "LanguageName" ].ToString() );					
					language.AppendChild( languageName );

					languagesNode.AppendChild( language );
				}
			}
			return languagesNode;
		}


		/// <summary>
		/// Fills both outputs only when exactly one service pack row matches the OS code and
		/// release. Zero or several matches set the version to "0" and leave the description as
		/// passed in.
		/// </summary>
		public static void GenerateServicePackValue( string strReleaseID, DataRow drData, DataSet dsData, ref string strServicePackVersion, ref string strServicePackDescription )
		{
			DataRow[] drServicePacks = null;
			if(dsData.Tables.Contains( PDKTableRelations.ReleaseServicePacksTableName ) )
			{
				DataTable dtReleaseServicePacks = dsData.Tables[PDKTableRelations.ReleaseServicePacksTableName];
				string strOSCode =  drData["OSCode"].ToString().Trim();
				drServicePacks = dtReleaseServicePacks.Select("OSCode='"+EscapeFilterValue(strOSCode)+"' AND ReleaseID='"+EscapeFilterValue(strReleaseID)+"'");
			}

			if( drServicePacks != null && drServicePacks.Length == 1 )
			{
				strServicePackDescription = drServicePacks[0]["SPCode"].ToString();
				strServicePackVersion = GetServicePackVersionFromDescription( strServicePackDescription);
			}
			else
				strServicePackVersion = "0";
		}

		/// <summary>
		/// Takes the first run of digits in the name. "Service Pack 2" gives "2" and "SP12a" gives
		/// "12".
		/// </summary>
		public static string GetServicePackVersionFromDescription( string strServicePackDescription )
		{
			System.Text.RegularExpressions.Regex digitPattern = new System.Text.RegularExpressions.Regex(@"\d+");
			string strVersion = digitPattern.Match( strServicePackDescription ).Captures[0].Value;
			return strVersion;
		}

		//----------------------------------------------------------------------
		//DESC:	This function will create the ImportantInfo node with the URL
		// details of the associated release.
		//----------------------------------------------------------------------
		private XmlNode GetManifestImportantInfo( DataRow drData, XmlDocument doc )
		{			
			// The URL attribute is a fixed support address with the release ID placed in its query
			// string.
			XmlElement importantInfo = doc.CreateElement( "ImportantInfo" );

			string strReleaseId = drData["ReleaseID"].ToString().Trim();
			importantInfo.SetAttribute("URL", "http://support.vendor.example/support/downloads/format.aspx?releaseid=" + strReleaseId + "&c=us&l=en&s=gen" + "&cs" );

			return importantInfo;
		}

		//----------------------------------------------------------------------
		//DESC:	This function will gather the criticality details from the 
		// release data and create a Criticality XML node.
		//----------------------------------------------------------------------
		private XmlNode GetCriticality( DataRow drData, XmlDocument doc )
		{			
			// Rejoins the two halves that CreateReleaseFileRow split at the first dash.
			string strCriticality = drData["Urgency"].ToString().Trim();
			string strCriticalityDescription = drData["UrgencyDescription"].ToString().Trim();
			string strCriticalityDefinition = drData["UrgencyDefinition"].ToString().Trim();

			XmlElement criticality = doc.CreateElement( "Criticality" );
			criticality.SetAttribute( "value", strCriticality );

			XmlElement criticalityDisplay = doc.CreateElement( "Display" );
			criticalityDisplay.SetAttribute( "lang", "en" );

			XmlCDataSection criticalityCData = doc.CreateCDataSection( strCriticalityDescription + "-" + strCriticalityDefinition );
			criticalityDisplay.AppendChild( criticalityCData );
			criticality.AppendChild( criticalityDisplay );

			return criticality;
		}

		/// <summary>
		/// Description : Gets all the sub-components under given device & in that specific release 
		/// Input : 1) string 2) drReleaseData 3) dsData 4) doc
		/// Output : Arraylist of subcomponents
		/// </summary>
		private ArrayList GetSubComponents( string strDeviceID, DataRow drReleaseData, DataSet dsDataTables, XmlDocument doc)
		{
			// Takes every subcomponent row of the release and keeps those whose DeviceID equals
			// the given device. Returns null when the release has no subcomponent rows at all, but
			// an empty list when rows exist and none match.
			DataRow[] drSubcomponents=drReleaseData.GetChildRows(PDKTableRelations.SubComponentsTableName);
			if(drSubcomponents.Length==0)
				return null;

			ArrayList subComponentNodes=new ArrayList();
			for(int i=0;i<drSubcomponents.Length;i++)
			{
				DataRow drSubComponent=drSubcomponents[i];
				string strDeviceIdForSubComponent= drSubComponent["DeviceID"].ToString().Trim();
				if(!strDeviceIdForSubComponent.Equals(strDeviceID))
				{	//skip it.
					drSubcomponents[i]=null;
					continue;
				}
				XmlElement subComponentNode=doc.CreateElement("SubComponent");
				subComponentNode.SetAttribute("subComponentID",drSubComponent["SubComponentName"].ToString().Trim());
				subComponentNode.SetAttribute("version",drSubComponent["SubComponentVersion"].ToString().Trim());

				XmlElement subComponentDisplay=doc.CreateElement("Display");
				subComponentDisplay.SetAttribute("lang","en");
				
				XmlCDataSection cdataSection=doc.CreateCDataSection(drSubComponent["FirmwareDesc"].ToString().Trim());
				subComponentDisplay.AppendChild(cdataSection);
				subComponentNode.AppendChild(subComponentDisplay);
				subComponentNodes.Add(subComponentNode);
			}

			return subComponentNodes;
		}


		/// <summary>
		/// Returns null when the release has no system rows. In the first pass, one Brand element
		/// is created per distinct BrandID and BrandAbbrev pair, in first-seen order. In the second
		/// pass, each system row becomes a Model attached to its matching Brand, and the brands are
		/// appended to SupportedSystems last.
		/// </summary>
		private XmlNode CreateSupportedSystemsNode( DataRow drReleaseData, DataSet dsData, XmlDocument doc )
		{
			DataRow[] drSystems = drReleaseData.GetChildRows( PDKTableRelations.ReleaseSystemTableName );
			if( drSystems.Length == 0 ) return null;

			XmlElement systemsSupported = doc.CreateElement( "SupportedSystems" );
			systemsSupported.SetAttribute("display", "1");//this value means this should be displayed to user.

			ArrayList brandKeys = new ArrayList();
			ArrayList brandNodes = new ArrayList();
			foreach( DataRow drSystem in drSystems )
			{
				string strBrandID = drSystem["BrandID"].ToString().Trim();
				string strBrandPrefix = drSystem["BrandAbbrev"].ToString().Trim();

				// The de-duplication key is the brand ID and prefix joined as one string. For
				// example, ID "7" and prefix "XP" give the key "7XP".
				string strBrandKey = strBrandID + strBrandPrefix;
				if(!brandKeys.Contains(strBrandKey))
				{
					XmlElement brandnode = doc.CreateElement("Brand");
					brandnode.SetAttribute("key",strBrandID);
					brandnode.SetAttribute("prefix",strBrandPrefix);

					XmlElement displaynode = doc.CreateElement("Display");
					displaynode.SetAttribute("lang","en");

					XmlCDataSection displayDataSection = doc.CreateCDataSection( drSystem["BrandName"].ToString().Trim() );
					displaynode.AppendChild(displayDataSection);

					brandnode.AppendChild(displaynode);
					brandKeys.Add(strBrandKey);
					brandNodes.Add(brandnode);
				}
			}


			foreach( DataRow drSystem in drSystems )
			{
				XmlElement modelNode = doc.CreateElement("Model");
				//retrieve the modelid, 
				//pad the bios id with a leading 0 when its length is odd
				string strBIOSID = drSystem["BIOSID"].ToString().Trim();
				int iLength = strBIOSID.Length;
				
				// Pads an odd-length BIOS ID with a leading zero, so "1F3" is written as "01F3".
				// The padding affects only the attribute; the dependency lookup below still uses
				// the stored value.
				if(iLength%2 != 0 )
					strBIOSID = "0"+strBIOSID;
				
				modelNode.SetAttribute("systemID",strBIOSID);

				XmlElement displaynode = doc.CreateElement("Display");
				displaynode.SetAttribute("lang","en");

				XmlCDataSection displayDataSection = doc.CreateCDataSection( drSystem["ModelName"].ToString().Trim() );
				displaynode.AppendChild(displayDataSection);

				modelNode.AppendChild(displaynode);
				// Write the Dependencies
				if( drReleaseData[ "TypeCode" ].ToString().Trim().Equals( "BIOS" ) )
				{
					// For a BIOS release, every release-level dependency of type BIOS is copied
					// under each Model. Passing a null device ID makes GetDependencies return all
					// dependencies of the release.
					ArrayList alBiosDependencies = GetDependencies( drReleaseData, null , dsData, doc );
					foreach( XmlElement biosDependency in alBiosDependencies )
					{
						if(biosDependency.Attributes["componentType"].Value.Equals("BIOS"))
							modelNode.AppendChild( biosDependency );
					}
				}

				//Some BIOSes can also have type FRMW and Dependencies
				if( drReleaseData[ "TypeCode" ].ToString().Trim().Equals( "FRMW" ) )
				{
					//System Dependency node, 
					ArrayList alSystemDependencies = GetSystemDependencies( drReleaseData, drSystem["BIOSID"].ToString().Trim(), dsData, doc );
					foreach( XmlElement systemDependency in alSystemDependencies )
					{
						modelNode.AppendChild( systemDependency );
					}
				}

				string strBrandID = drSystem["BrandID"].ToString().Trim();
				string strBrandPrefix = drSystem["BrandAbbrev"].ToString().Trim();
				XmlElement checkNode= null; 

				// Finds the Brand created for this row's ID and prefix in the first pass. Both
				// passes read the same rows, so a matching brand exists.
				foreach(object brd in brandNodes)
				{
					checkNode = (XmlElement) brd;
					if( strBrandID.Equals( checkNode.Attributes["key"].Value)  && strBrandPrefix.Equals(checkNode.Attributes["prefix"].Value))
						break;
				}
				checkNode.AppendChild(modelNode);
			}
			foreach(XmlElement brandNode in brandNodes)
			{
				systemsSupported.AppendChild(brandNode);
			}
			return systemsSupported;
		}


		/// <summary>
		/// Follows the relation named after the release dependency table. When that relation is
		/// missing it returns an empty list rather than null, so callers can loop over the result
		/// without checks. A null device ID selects every dependency of the release.
		/// </summary>
		private ArrayList GetDependencies( DataRow drReleaseRow, string strDeviceID, DataSet dsData, XmlDocument doc )
		{
			DataRelation dataRelation = dsData.Relations[ PDKTableRelations.ReleaseDependenciesTableName ];
			if( dataRelation == null )
				return new ArrayList();

			DataRow[] dependencies = drReleaseRow.GetChildRows( dataRelation );

			ArrayList dependencyNodes = new ArrayList();
			foreach( DataRow dependency in dependencies )
			{
				string strPrereqDeviceID = dependency["PrereqDeviceID"].ToString().Trim();
				if(strPrereqDeviceID.Equals(strDeviceID)||strDeviceID==null)
				{
					XmlElement dependencyElement = doc.CreateElement( "Dependency" );
					dependencyElement.SetAttribute( "componentType", dependency[ "PrereqTypeCode" ].ToString().Trim());
					dependencyElement.SetAttribute( "componentID", dependency[ "PrereqDeviceID" ].ToString().Trim());
					// The subComponentID attribute is written only for a non-empty stored name.
					// AddDependencyRow stores an empty string when the attribute was missing on
					// read.
					if(dependency["PrereqSubComponentName"]!=null && dependency["PrereqSubComponentName"].ToString()!="")
						dependencyElement.SetAttribute( "subComponentID", dependency[ "PrereqSubComponentName" ].ToString());
					dependencyElement.SetAttribute( "version", dependency[ "PrereqVersion" ].ToString().Trim());

					XmlElement dependencyDesc = doc.CreateElement( "Display" );
					dependencyDesc.SetAttribute( "lang", "en");

					XmlCDataSection descCData = doc.CreateCDataSection( dependency[ "ProjectTypeDescription" ].ToString().Trim());
					dependencyDesc.AppendChild( descCData );

					dependencyElement.AppendChild( dependencyDesc );

					dependencyNodes.Add( dependencyElement );
				}
			}
			return dependencyNodes;
		}
		

		/// <summary>
		/// Same pattern as GetDependencies, but it uses the system dependency relation, filters on
		/// BIOSID, and has no subcomponent attribute. A null system ID selects all rows.
		/// </summary>
		private ArrayList GetSystemDependencies( DataRow drReleaseRow, string strSystemID, DataSet dsData, XmlDocument doc )
		{
			DataRelation dataRelation = dsData.Relations[ PDKTableRelations.ReleaseSystemDependenciesTableName ];
			if( dataRelation == null )
				return new ArrayList();

			DataRow[] dependencies = drReleaseRow.GetChildRows( dataRelation );

			ArrayList dependencyNodes = new ArrayList();
			foreach( DataRow dependency in dependencies )
			{
				string strBiosID = dependency["BIOSID"].ToString().Trim();
				if(strBiosID.Equals(strSystemID)||strSystemID==null)
				{
					XmlElement dependencyElement = doc.CreateElement( "Dependency" );
					dependencyElement.SetAttribute( "componentType", dependency[ "TypeCode" ].ToString().Trim());
					dependencyElement.SetAttribute( "componentID", dependency[ "DeviceID" ].ToString().Trim());
					dependencyElement.SetAttribute( "version", dependency[ "Version" ].ToString().Trim());

					XmlElement dependencyDesc = doc.CreateElement( "Display" );
					dependencyDesc.SetAttribute( "lang", "en");

					XmlCDataSection descCData = doc.CreateCDataSection( dependency[ "ProjectTypeDescription" ].ToString().Trim());
					dependencyDesc.AppendChild( descCData );

					dependencyElement.AppendChild( dependencyDesc );

					dependencyNodes.Add( dependencyElement );
				}
			}
			return dependencyNodes;
		}


		/// <summary>
		/// Each Reserved/Data text becomes a row keyed by the release. The table is created in the
		/// DataSet the first time a Data node appears.
		/// </summary>
		private void ReadReservedData( DataSet dsData, XmlNode softwareComponent )
		{
			DataTable dtReservedNodes=null;

			string strReleaseID = softwareComponent.Attributes["releaseID"].Value;
			XmlNodeList reservedDataNodes = softwareComponent.SelectNodes("./Reserved/Data");
			foreach( XmlNode reservedDataNode in reservedDataNodes )
			{
				
				if( !dsData.Tables.Contains(PDKTableRelations.ReservedNodeTableName))
				{
					PDKTableRelations.AddReservedNodeTabletoDataSet(ref dsData);
					dtReservedNodes = dsData.Tables[ PDKTableRelations.ReservedNodeTableName];
				}
				else
				{
					dtReservedNodes = dsData.Tables[ PDKTableRelations.ReservedNodeTableName];
				}
				DataRow newReservedRow = dtReservedNodes.NewRow();
				AddValue( newReservedRow, "ReleaseID", strReleaseID);
				AddValue( newReservedRow, "SystemGenID", reservedDataNode.InnerText);
				dtReservedNodes.Rows.Add( newReservedRow );
			}
		}

		/// <summary>
		/// Returns null when the DataSet has no reserved table or the release has no reserved rows.
		/// Otherwise it builds a Reserved element holding one Data child per row.
		/// </summary>
		private ArrayList CreateReservedNode( DataRow drReleaseData, DataSet dsData, XmlDocument doc )
		{
			if(!dsData.Tables.Contains(PDKTableRelations.ReservedNodeTableName))
			{
				return null;
			}

			ArrayList returnNodes = new ArrayList();

			DataTable dtReservedNode = dsData.Tables[ PDKTableRelations.ReservedNodeTableName];
			// The release ID is trimmed and quote-escaped before it goes into the Select filter
			// string.
			DataRow[] drReservedInfo = dtReservedNode.Select("ReleaseID = '"+EscapeFilterValue(drReleaseData[ "ReleaseID"].ToString().Trim())+"'");
			
			if( drReservedInfo.Length == 0 ) return null;

			XmlElement reservedNode = doc.CreateElement( "Reserved" );
			
			foreach( DataRow drReservedRow in drReservedInfo )
			{
				string reservedData = drReservedRow["SystemGenID"].ToString().Trim();
				XmlElement dataNode = doc.CreateElement( "Data" );
				dataNode.AppendChild( doc.CreateTextNode(reservedData) );
				reservedNode.AppendChild(dataNode);

				returnNodes.Add( reservedNode );
			}
			return returnNodes;

		}

		/// <summary>
		/// Appends only when the node is not null.
		/// </summary>
		private void AppendChild( XmlElement element, XmlNode appendee )
		{
			if( appendee != null )
				element.AppendChild( appendee );
		}


	}
}
