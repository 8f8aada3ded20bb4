using System;
using System.IO;
using System.Data;
using System.Xml;
using PDK = Utilities.PDK;

namespace Writers
{
	/// <summary>
	/// Combines the bundle, component and inventory writers into one Manifest document. Plain XML
	/// is read and written directly, and .cab files go through a temporary directory.
	/// </summary>
	public class PDKCatalogWriter:Interfaces.Write_Objects.WriterBase
	{
        #region Fields & Constructors
        string m_strDescription = "";

		private PDKBundleWriter m_BundleWriter;
		private PDKComponentWriter m_ComponentWriter;
        private PDKInvColWriter m_InvColWriter;
        private string m_strReleaseID;
        private string m_strBaseLocation;
        private string m_strDate;
        private string m_strName;
        private bool m_bClient;

        public PDKCatalogWriter()
		{
			// A writer created without data can only Read, because the inner writers throw when
			// they have nothing to write.
			Init(PDK.PDKTableRelations.BundlesTableName, PDK.PDKTableRelations.FileInfoTableName, PDK.PDKTableRelations.InvColTableName, null);
		}

		public PDKCatalogWriter(DataSet dsData)
		{
			Init(PDK.PDKTableRelations.BundlesTableName, PDK.PDKTableRelations.FileInfoTableName, PDK.PDKTableRelations.InvColTableName, dsData);
		}

		public PDKCatalogWriter(string strBundlesTable, string strComponentsTable, DataSet dsData)
		{
			Init(strBundlesTable, strComponentsTable, PDK.PDKTableRelations.InvColTableName, dsData);
		}

        public PDKCatalogWriter(string strBundlesTable, string strComponentsTable, string strInvColTable, DataSet dsData)
        {
            Init(strBundlesTable, strComponentsTable, strInvColTable, dsData);
        }

        /// <summary>
        /// All three inner writers share the same DataSet, and each one takes its own copy of it.
        /// </summary>
        private void Init(string strBundlesTable, string strComponentsTable, string strInvColTable, DataSet dsData)
        {
            m_InvColWriter = new PDKInvColWriter(strInvColTable, dsData);
            m_BundleWriter = new PDKBundleWriter(strBundlesTable, dsData);
            m_ComponentWriter = new PDKComponentWriter(strComponentsTable, dsData);

            if (dsData != null && dsData.Tables.Contains(PDK.PDKTableRelations.CatalogInfoTableName))
            {
                // Only the first catalog info row is used. An existing table with no rows throws
                // here.
                DataRow drCatalogInfo = dsData.Tables[PDK.PDKTableRelations.CatalogInfoTableName].Rows[0];

                //fill in manifest info values
                BaseLocation = drCatalogInfo["BaseLocation"].ToString();
                ReleaseID = drCatalogInfo["ReleaseID"].ToString();
                this.Name = drCatalogInfo["name"].ToString();
                this.Description = drCatalogInfo["Description"].ToString();
            }
        }
        #endregion

        #region Public Methods & Othert Interface Members
        /// <summary>
		/// Reads the catalog
		/// </summary>
		/// <param name="strTarget">The location of the XMLfile</param>
		/// <returns>A DataSet representing the contents of the XMLCatalog</returns>
		public override DataSet Read(string strTarget)
		{
            string extractedTarget = strTarget;
			FileInfo catalogFile = new System.IO.FileInfo(strTarget);
			Utilities.PDK.TemporaryDirectory tempDir = null;
			if(catalogFile.Exists)
			{
				if(catalogFile.Extension.ToLower() == ".cab")
				{
					tempDir = new Utilities.PDK.TemporaryDirectory();
					Utilities.PDK.CabUtilities.ExtractCab(strTarget, tempDir);
                    // Inside a cab the catalog is looked for as Catalog.xml first and then as the
                    // cab's base name with .xml. The first file that exists is used.
                    extractedTarget = string.Format(@"{0}\{1}", tempDir.TempDirectoryString, "Catalog.xml");
					FileInfo extractedInfo = new System.IO.FileInfo(extractedTarget);
					if(!extractedInfo.Exists)
					{
						extractedTarget = string.Format(@"{0}\{1}", tempDir.TempDirectoryString, Path.GetFileNameWithoutExtension(catalogFile.FullName) + ".xml");
						extractedInfo = new System.IO.FileInfo(extractedTarget);
						if(!extractedInfo.Exists)
						{
							throw new FileNotFoundException("Catalog File Not Found In Cab", strTarget);
						}
					}
				}
			}
			else
			{
				throw new FileNotFoundException("File not found", strTarget);
			}

            // The manifest attributes are read before the sections so that a document with no
            // Manifest element fails fast with an ArgumentException.
            SetCatalogProperties(extractedTarget);

			DataSet dsBundles = m_BundleWriter.Read(extractedTarget);
			//if the bundles are empty use blank dataset
			if(dsBundles == null)
			{
				// Each empty section is replaced by its default empty tables, so the merge and
				// relation steps below always find the tables they expect.
				dsBundles = new DataSet();
                PDK.PDKTableRelations.AddDefaultBundleTablesToDataSet(PDK.PDKTableRelations.BundlesTableName, ref dsBundles);
			}

            DataSet dsComponents = m_ComponentWriter.Read(extractedTarget);
            //if the components are empty use blank dataset
            if(dsComponents == null)
            {
                dsComponents = new DataSet();
                PDK.PDKTableRelations.AddDefaultComponentTablesToDataSet(PDK.PDKTableRelations.FileInfoTableName, ref dsComponents);
            }

            DataSet dsInvCol = m_InvColWriter.Read(extractedTarget);
            //if the inv col is empty, grap, a blank dataset
            if(dsInvCol == null)
            {
                dsInvCol = new DataSet();
                PDK.PDKTableRelations.AddDefaultInvColTableToDataSet(PDK.PDKTableRelations.InvColTableName, ref dsInvCol);
            }

            //merge the bundle and component datasets
			DataSet dsDataSetTO = Utilities.TableOperations.MergeDataSet(dsBundles, dsComponents, true);

            //merge the inv col into the data too
            dsDataSetTO = Utilities.TableOperations.MergeDataSet(dsDataSetTO, dsInvCol, true);
 
			//create the table relations on the table
			PDK.PDKTableRelations.RelateBundlesToContents(ref dsDataSetTO, this.m_BundleWriter.PrimaryTableName, PDK.PDKTableRelations.BundleContentsRelationName);
			// Relations are created only after every section is merged into one DataSet, since
			// they link tables that came from different readers.
			PDK.PDKTableRelations.RelatePDKDataTables(this.m_ComponentWriter.PrimaryTableName, ref dsDataSetTO);
            PDK.PDKTableRelations.RelateBundleFilesToComponentInfo(ref dsDataSetTO, PDK.PDKTableRelations.BundleContentsRelationName, m_ComponentWriter.PrimaryTableName);
			//add the catalog info into the dataset

			PDK.PDKTableRelations.AddCatalogInfoToDataSet(this.Name, System.IO.Path.GetFullPath(strTarget), this.m_BundleWriter.PrimaryTableName, this.m_ComponentWriter.PrimaryTableName, this.ReleaseID, this.BaseLocation, this.Date, this.Description, ref dsDataSetTO);

			return dsDataSetTO;
		}

		private void SetCatalogProperties(string strTarget)
		{
			XmlDocument manifestDoc = new XmlDocument();
			manifestDoc.Load(strTarget);
			//make sure manifest exists, if not throw an argumenty exception
			XmlNode manifestNode = manifestDoc.SelectSingleNode("./Manifest");
			if(manifestNode == null)
			{
				throw new System.ArgumentException("Manifest Node Not Found, XML Provided Is Not A Properly Formatted Repository");
			}
			// dateTime is required on Manifest, and a missing one throws here. The other
			// attributes are optional and leave earlier values unchanged when absent.
			m_strDate = manifestNode.Attributes["dateTime"].Value;
			
			if(manifestNode.Attributes["releaseID"] != null)
			{
				this.m_strReleaseID = manifestNode.Attributes["releaseID"].Value;
			}
            
            if(manifestNode.Attributes["baseLocation"] != null)
			{
				this.m_strBaseLocation = manifestNode.Attributes["baseLocation"].Value;
			}

            if (manifestNode.Attributes["name"] != null)
            {
                this.m_strName = manifestNode.Attributes["name"].Value;
            }

			//get the description if its there
			XmlNode display = manifestDoc.SelectSingleNode("./Manifest/Description/Display");
			if(display != null)
			{
				// Only the Display text of the description is read back. Write creates this node
				// through PDKComponentWriter.CreateDescriptionNode.
				m_strDescription = display.InnerText;
			}
		}

        public void WriteClient(string strTarget)
        {
            // The flag stays set on this instance after the call.
            this.m_bClient = true;
            this.Write(strTarget);
        }

        public override void Write(string strTarget)
		{
            string workingTarget = strTarget;
            bool bCabFile = false;

            System.IO.FileInfo catalogNew = new System.IO.FileInfo(strTarget);
            Utilities.PDK.TemporaryDirectory tempDir = null;
            if (catalogNew.Extension.ToLower() == ".cab")
            {
                tempDir = new Utilities.PDK.TemporaryDirectory();
                // For a cab target the XML is first saved in a temporary folder under the cab's
                // base name with .xml, and then packed into the cab.
                workingTarget = string.Format(@"{0}\{1}", tempDir.TempDirectoryString, Path.GetFileNameWithoutExtension(catalogNew.FullName) + ".xml");
                bCabFile = true;
            }

            //first generate all three files
            //bundles
            //InvCol
            //Components
            XmlDocument invCol = m_InvColWriter.GenerateInvColXmlDocument();
			XmlDocument bundles = m_BundleWriter.GeneratePDKBundleDocument();
			XmlDocument components = m_ComponentWriter.GenerateSoftwareComponentXmlDocument();
            //create a generic manifest document
			XmlDocument manifest = Utilities.XmlUtilites.GenerateEmptyUTF16XmlDocument();
			XmlElement manifestElement = manifest.CreateElement("Manifest");
			//fill the manifest element
			//with name, releaseID, etc.

            if (this.BaseLocation != null)
            {
				manifestElement.SetAttribute("baseLocation", this.BaseLocation);
            }
            else
            {
				// baseLocation is always written, as an empty string when unset. releaseID and
				// name are left out when they are empty.
				manifestElement.SetAttribute("baseLocation", "");
            }

			// dateTime records when the file was written, not the Date value read from the source
			// catalog.
			manifestElement.SetAttribute("dateTime", Utilities.PDK.PDKUtilities.GetPdkFormattedCurrentTime());
            if (this.ReleaseID != null && this.ReleaseID.Length > 0)
            {
                manifestElement.SetAttribute("releaseID", ReleaseID);
            }
            if (this.Name != null && this.Name.Length > 0)
            {
                manifestElement.SetAttribute("name", Name);
            }
			//append the manifest element to the manifestDoc
			manifest.AppendChild(manifestElement);

            if (!string.IsNullOrEmpty(this.Description))
            {
                XmlNode descNode = PDKComponentWriter.CreateDescriptionNode(this.Description, "", manifest);
                manifestElement.AppendChild(descNode);
            }

			XmlNode rootNode = manifest.SelectSingleNode(@"Manifest");
            //append our invCol Nodes into the root node
            AppendInvColNodes(ref rootNode, invCol);
            //Append all bundle nodes into the root node
			AppendBundleNodes(ref rootNode, bundles);
            //Append all component nodes into the root node
			AppendComponentNodes(ref rootNode, components);
            manifest.Save(workingTarget);

            try
            {
                if (bCabFile)
                {
                    PDK.CabUtilities.CreateCab(strTarget, tempDir);
                }
            }
            catch(Exception ex)
            {
                Utilities.Logger.WriteLine(ex.Message);
                // Rethrowing with "throw ex" resets the stack trace to this method.
                throw ex;
            }
		}

        /// <summary>
        /// Appends all the InvCol Nodes from the procided inv col document
        /// into the procided root node
        /// </summary>
        /// <param name="root">The node to append all the items to</param>
        /// <param name="invColDocument">The document containing the inv Col Nodes </param>
        private void AppendInvColNodes(ref XmlNode root, XmlDocument invColDocument)
        {
            XmlNodeList invColNodes = invColDocument.SelectNodes(@"Manifest/InventoryComponent");
            //get the document that owns the root node
            XmlDocument doc = root.OwnerDocument;
            //iterate over the inv col nodes, appending the items into the destination XMLdoc nodes
            foreach (XmlNode invColNode in invColNodes)
            {
                // The nodes belong to another XmlDocument, so they must be imported with their
                // children before they can be appended.
                XmlNode importedNode = doc.ImportNode(invColNode, true);
                root.AppendChild(importedNode);
            }
        }

        /// <summary>
        /// Appends all the products from the provided bundle document
        /// into the provided root node
        /// </summary>
        /// <param name="root">The node to append all the items to</param>
        /// <param name="bundleDocument">The document containing the software bundles</param>
		private void AppendBundleNodes(ref XmlNode root, XmlDocument bundleDocument)
		{
			//select the bundle nodes
			XmlNodeList bundleNodes = bundleDocument.SelectNodes(@"Manifest/SoftwareBundle");

            //get the document that owns the root node
            XmlDocument doc = root.OwnerDocument;
			
            //iterate over the bundles, appending the items into the destination XMLdoc nodes
			foreach (XmlNode bundleNode in bundleNodes)
			{
                XmlNode importedNode = doc.ImportNode(bundleNode, true);
				root.AppendChild(importedNode);
			}
        }

        /// <summary>
        /// Appends all the components from the provided componentDocument
        /// into the provided root node
        /// </summary>
        /// <param name="root">The node to append all the items to</param>
        /// <param name="componentDocument">The document containing the software components</param>
		private void AppendComponentNodes(ref XmlNode root, XmlDocument componentDocument)
		{
            XmlNodeList componentNodes =  componentDocument.SelectNodes(@"Manifest/SoftwareComponent");

            //get the document that owns the root node
            XmlDocument doc = root.OwnerDocument;
            //iterate over the components, appending the items into the destination XMLdoc nodes
            foreach (XmlNode componentNode in componentNodes)
            {
                XmlNode importedNode = doc.ImportNode(componentNode, true);
                root.AppendChild(importedNode);
            }
        }
      
        #endregion 

        #region Properties

        /// <summary>
        /// Gets or sets the provided release Id that should be associated with this catalog
        /// </summary>
        public string ReleaseID
        {
            get { return m_strReleaseID; }
            set { m_strReleaseID = value; }
        }

        public string BaseLocation
        {
            get { return m_strBaseLocation; }
            set { m_strBaseLocation = value; }
        }

        public string Date
        {
            // Date is read-only. It is set only by Read, from the source manifest's dateTime.
            get { return m_strDate; }
        }

        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }
        public string Description
        {
            get { return m_strDescription; }
            set { m_strDescription = value; }
        }


		#endregion Properties
	}
}
