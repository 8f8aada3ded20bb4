using System;
using System.IO;
using System.Data;
using System.Xml;
using TableOperations = Utilities.TableOperations;
using PDK = Utilities.PDK;

namespace Writers
{
	/// <summary>
	/// Converts between the InventoryComponent entries of a catalog manifest and a single DataTable
	/// whose name is set by PrimaryTableName.
	/// </summary>
	public class PDKInvColWriter:Interfaces.Write_Objects.WriterBase
	{
		#region Constructors

		private DataSet m_dsData;
		private string m_strInvColTableName = "None";

        //can't do anything with this, someone can't create us without data
		private PDKInvColWriter()
		{

		}

		public PDKInvColWriter(string strInvColTableName, DataSet dsData)
		{
			this.m_strInvColTableName = strInvColTableName;
			if(dsData != null)
			{
				// The writer keeps its own copy, so changes the caller makes to dsData after
				// construction are not written out.
				m_dsData = dsData.Copy();
			}
		}

        ~PDKInvColWriter()
        {
            
        }
		#endregion 

        /// <summary>
        /// Gets or sets the name of the table holding the InventoryComponent data
        /// </summary>
        public string PrimaryTableName
        {
            get { return m_strInvColTableName; }
            set { m_strInvColTableName = value; }
        }

		#region Public Methods & Other Interface Members

        /// <summary>
        /// Writes the InventoryComponent data to a destination XML file on disk
        /// </summary>
        /// <param name="strTarget">The path to the destination XML file. If the path does not exist, the writer will attempt to create it</param>
        public override void Write(string strTarget)
        {
            //if there is no data to Write throw an argument exception
            if (m_dsData == null)
            {
                throw new System.ArgumentNullException("null RelatedDataSet, PDK InvCol Writer needs RelatedDataSet object to write documents, otherwise it can only read them. Please set RelatedDataSet object");
            }

            //using the data provided in the constructor we generate a 
            //document with that data
            XmlDocument catalog;
            // Writing a DataSet without the named table still succeeds and saves a manifest
            // holding only the root node.
            catalog = GenerateInvColXmlDocument();

            //get the folder that the target resides in
            //if it doesn't exist attempt to create it
            string strDirectory = System.IO.Path.GetDirectoryName(strTarget);
            // A bare file name gives an empty directory, which means the current folder, so
            // nothing is created for it.
            if (!System.IO.Directory.Exists(strDirectory) && strDirectory.Length != 0)
            {
                System.IO.Directory.CreateDirectory(strDirectory);
            }

            //lets save the document we generated to the destination
            catalog.Save(strTarget);

        }

        /// <summary>
		/// Reads the catalog
		/// </summary>
		/// <param name="strTarget">The location of the XMLfile on disk</param>
		/// <returns>A DataSet representing the contents of the InvCol</returns>
        public override DataSet Read(string strTarget)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(strTarget);

            // Only direct InventoryComponent children of a root Manifest element are read; entries
            // nested deeper are ignored.
            XmlNodeList nodes = doc.SelectNodes("Manifest/InventoryComponent");

            if (nodes.Count > 0)
            {
                m_dsData = new DataSet();
            }
            else
            {
                // A manifest with no entries clears any earlier data and returns null, so callers
                // must supply their own empty table.
                m_dsData = new DataSet();
                return null;
            }

            //create a datatable to hold the Inv Col Data
            DataTable dtInvCol = PDK.PDKTableRelations.CreateInvColDataTable();
            // The table is renamed so that the lookup inside the loop and later writes find it
            // under PrimaryTableName.
            dtInvCol.TableName = m_strInvColTableName;
            m_dsData.Tables.Add(dtInvCol);

            //iterate and add all the Inv Col data to the InvCol table
            foreach (XmlNode node in nodes)
            {
                DataTable dtData = m_dsData.Tables[m_strInvColTableName];
                DataRow row = CreateInvColRow(dtData, node);
                dtData.Rows.Add(row);
            }

            return m_dsData;
        }

        /// <summary>
        /// Generates a PDK formatted XmlDocument containing the InventoryComponent
        /// data stored in <see cref="PDKInvColWriter"/>
        /// </summary>
        /// <returns>A PDK formatted XmlDocument containing the InventoryComponent
        /// data stored in <see cref="PDKInvColWriter"/></returns>
        public XmlDocument GenerateInvColXmlDocument()
        {
            // The root node from CreatePDKDocumentRootNode has to be appended before entries are
            // added, because callers later select Manifest/InventoryComponent from this document.
            XmlDocument doc = Utilities.XmlUtilites.GenerateEmptyUTF16XmlDocument();
            
            //Write the root node (which will contain all other nodes)
            XmlNode root = Utilities.PDK.PDKUtilities.CreatePDKDocumentRootNode(doc);
            doc.AppendChild(root);

            //if the InvCol table is present, iterate over it and append
            //an InventoryComponent for each row
            //else return a doc containing just a root node
            if(m_dsData.Tables.Contains(m_strInvColTableName))
            {
                DataTable dt = m_dsData.Tables[m_strInvColTableName];
 
                //iterate over the rows, adding them into the destination XMLdoc
                //nodes
                foreach(DataRow dr in dt.Rows)
                {
                    XmlNode invColComponent = GenInvColComponent(dr, doc);
                    root.AppendChild(invColComponent);
                }
            }

            //return the completed XMLDocument containing the contents of our DataSet
            return doc;
        }
		#endregion Public Methods

        /// <summary>
        /// Generates a PDK Catalog formatted date/time value
        /// </summary>
        /// <param name="dateTime">DateTime object representing the date/time that should be converted
        /// into a PDK date time value in the form "yyyy-MM-ddTHH:mm:ss+HH:mm"</param>
        /// <returns>a string containing a PDK date/time formatted value in the form "yyyy-MM-ddTHH:mm:ss+HH:mm"</returns>
        public static string GetDateTime(DateTime dateTime)
        {
            // The offset comes from the machine's current time zone and is evaluated at the given
            // date, so daylight saving applies to that date and not to today.
            TimeZone localZone = TimeZone.CurrentTimeZone;
            string localTime = dateTime.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            string localOffset = localZone.GetUtcOffset(dateTime).ToString();

            // TimeSpan.ToString already puts a minus sign on negative offsets, so only positive
            // ones need a plus sign added.
            if (localOffset.StartsWith("-"))
            {
                localTime = localTime + localOffset;
            }
            else
            {
                localTime = localTime + "+" + localOffset;
            }
            // This drops the trailing ":ss" of the offset. For example, 2008-03-04T05:06:07 with
            // an offset of 01:00:00 becomes "2008-03-04T05:06:07+01:00:00", which is cut to
            // "2008-03-04T05:06:07+01:00".
            localTime = localTime.Substring(0, localTime.Length - 3);

            return localTime;
        }

        #region Create & Populate DataRow Objects

        /// <summary>
        /// Every attribute read here is required. A missing one makes Attributes[...] return null,
        /// and reading its Value then throws.
        /// </summary>
        private DataRow CreateInvColRow(DataTable dtInvColTable, XmlNode invColComponent)
        {
            DataRow row = dtInvColTable.NewRow();

            string strReleaseID;
            string strHashMD5;
            string strPath;
            string strDateTime;
            string strReleaseDate;
            string strVendorVersion;
            string strTorritixVersion;
            string strOSCode;

            //fill in releaseID
            strReleaseID = invColComponent.Attributes["releaseID"].Value;
            row = AddValue(row, "ReleaseID", strReleaseID);

            //fill in hashMD5
            strHashMD5 = invColComponent.Attributes["hashMD5"].Value;
            row = AddValue(row, "MD5Hash", strHashMD5);
            
            //fill in path
            strPath = invColComponent.Attributes["path"].Value;
            row = AddValue(row, "Path", strPath);
            // The path must contain a '/'. Entries without one stop the whole read with an
            // ArgumentException.
            int lastIndex = strPath.LastIndexOf('/');
            if (-1 == lastIndex)
            {
                throw new ArgumentException("Error, your catalog appears to have flat elements. This reader only supports structured catalogs with full paths.");
            }

            //fill in Date time
            strDateTime = invColComponent.Attributes["dateTime"].Value;
            // Parsing and then formatting stores the date in the current culture's default format.
            // The value must parse again in that same culture when it is written back.
            DateTime parsedDateTime = DateTime.Parse(strDateTime);
            strDateTime = parsedDateTime.ToString();
            row = AddValue(row, "DateTime", strDateTime);

            //fill in realease date
            strReleaseDate = invColComponent.Attributes["releaseDate"].Value;
            // Any time part of the releaseDate is kept in the row here, and it is removed again
            // only when the entry is written.
            DateTime releaseDateTime = DateTime.Parse(strReleaseDate);
            strReleaseDate = releaseDateTime.ToString();
            row = AddValue(row, "ReleaseDate", strReleaseDate);

            //fill in vendor version
            strVendorVersion = invColComponent.Attributes["vendorVersion"].Value;
            row = AddValue(row, "VendorVersion", strVendorVersion);

            //fill in Torritix Version
            strTorritixVersion = invColComponent.Attributes["torritixVersion"].Value;
            row = AddValue(row, "TorritixVersion", strTorritixVersion);

            strOSCode = invColComponent.Attributes["osCode"].Value;
            row = AddValue(row, "OSCode", strOSCode);

            return row;
        }

        #endregion

        /// <summary>
        /// This builds an empty component-table DataSet under the inventory table name.
        /// </summary>
        private DataSet CreateEmptyPDKDataSet()
        {
            DataSet ds = new DataSet();
            PDK.PDKTableRelations.AddDefaultComponentTablesToDataSet(m_strInvColTableName, ref ds);
            return ds;
        }

		#region Helper Methods
        /// <summary>
        /// Adds the provided strValue to the provided DataRow in a column with name strColName
        /// </summary>
        /// <param name="drRow">The destination DataRow</param>
        /// <param name="strColumnName">The column name to add the value to</param>
        /// <param name="strValue">The string value to add to the provided row</param>
        /// <returns>the DataRow object provided after modifications where applied</returns>
		private DataRow AddValue(DataRow drRow, string strColumnName, string strValue)
		{
            // The row is passed by reference to the helper and then returned, so callers can keep
            // assigning the result.
            TableOperations.AddValueToDataRow(ref drRow, strColumnName, strValue);
			return drRow;
		}

		/// <summary>
		/// Generates an InventoryComponent XML node from the data provided in the DataRow
		/// and the document that the InventoryComponent will be inserted in.
		/// </summary>
		/// <param name="drInvColData">The DataRow containing the InventoryComponent data</param>
		/// <param name="doc">The XmlDocument that will contain the soon to be
		/// created InventoryComponent</param>
		/// <returns>A populated, but detached XML representation of the InventoryComponent</returns>
        private XmlNode GenInvColComponent(DataRow drInvColData, XmlDocument doc)
        {
            XmlElement inventoryComponent = doc.CreateElement("InventoryComponent");
            
            // ToString on a DBNull cell gives an empty string, so optional columns are written as
            // empty attributes. The two date columns would then fail to parse.
            string strReleaseID = drInvColData["ReleaseID"].ToString().Trim();
            string strHashMD5 = drInvColData["MD5Hash"].ToString().Trim();
            string strPath = drInvColData["Path"].ToString().Trim();
            string strOSCode = drInvColData["OSCode"].ToString().Trim();
            string strDateTime = drInvColData["DateTime"].ToString().Trim();
            string strReleaseDate = drInvColData["ReleaseDate"].ToString().Trim();
            string strVendorVersion = drInvColData["VendorVersion"].ToString().Trim();
            string strTorritixVersion = drInvColData["TorritixVersion"].ToString().Trim();

			//we need to strip the time away from the RD, per pdk spec
			strReleaseDate = DateTime.Parse(strReleaseDate).ToString("MMMM dd, yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            //we need to reformat the DateTIme into PDK format
            DateTime dateTime = DateTime.Parse(strDateTime);
            strDateTime = PDKInvColWriter.GetDateTime(dateTime);

            // The schema version is fixed at 1.0 and is not stored in the row.
            inventoryComponent.SetAttribute("schemaVersion", "1.0");
            inventoryComponent.SetAttribute("releaseID", strReleaseID);
            inventoryComponent.SetAttribute("hashMD5", strHashMD5);
            inventoryComponent.SetAttribute("path", strPath);
            inventoryComponent.SetAttribute("dateTime", strDateTime);
            inventoryComponent.SetAttribute("releaseDate", strReleaseDate);
            inventoryComponent.SetAttribute("vendorVersion", strVendorVersion);
            inventoryComponent.SetAttribute("torritixVersion", strTorritixVersion);
            inventoryComponent.SetAttribute("osCode", strOSCode);

			return inventoryComponent;
        }
	    #endregion
	}
}
