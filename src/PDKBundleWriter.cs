/*
 * Converts bundle data between DataSet tables and bundle XML in both directions. Read parses every
 * Manifest/SoftwareBundle node into three tables: bundles, release systems keyed by ReleaseID, and
 * bundle contents keyed by BundleID. Write puts all bundles under one PDK root document, while
 * WriteBundleXml saves each bundle as its own document at the relative path stored in the bundle,
 * inside a target folder. Both build each bundle element through GenerateBundleNode from m_dsData,
 * which the constructor fills with a copy of the caller's data and Read replaces.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;

using System.Xml;
using Utilities;
using Utilities.PDK;
using Interfaces.Write_Objects;
using ProcessThreads;

namespace Writers
{
    /// <summary>
    /// this class is implemented for creating,
    /// metadata information for the bundles
    /// </summary>
    public class PDKBundleWriter : WriterBase
    {
        #region CONSTRUCTOR
        /// <summary>
        /// constructor which initializes the bundle info
        /// table.
        /// </summary>
        /// <param name="strBundleInfoTable">table name </param>
        /// <param name="dsData">dataset containing bundle information from database</param>
        public PDKBundleWriter(string strBundleInfoTable, DataSet dsData)
        {
            m_strBundleInfoTableName = strBundleInfoTable;
            if (dsData != null)
            {
                // The copy keeps the caller's DataSet unchanged when the contents relation is
                // added, and later edits by the caller do not reach this writer.
                m_dsData = dsData.Copy();
                // The relation is added only when a contents table exists under
                // BundleContentsRelationName. With a null dsData, m_dsData stays null and
                // GeneratePDKBundleDocument returns just the root.
                if (m_dsData.Tables.Contains(PDKTableRelations.BundleContentsRelationName))
                    PDKTableRelations.RelateBundlesToContents(
                        ref m_dsData,
                        m_strBundleInfoTableName,
                        PDKTableRelations.BundleContentsRelationName);
            }
        }
        #endregion

        /// <summary>
        /// writes the bundle metadata xml file
        /// </summary>
        /// <param name="strTarget">path to the output file</param>
        public override void Write(String strTarget)
        {
            // Saves one document holding every bundle row under the PDK root, replacing any file
            // at strTarget.
            XmlDocument doc = GeneratePDKBundleDocument();
            doc.Save(strTarget);
        }

        /// <summary>
        /// reads the bundle XML file.
        /// </summary>
        /// <param name="strTarget">path to the input file</param>
        public override DataSet Read(String strTarget)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(strTarget);

            // The query starts at the document node, so the root element must be Manifest. A file
            // without bundles returns null and leaves m_dsData as it was.
            XmlNodeList listBundles = doc.SelectNodes("Manifest/SoftwareBundle");
            if (listBundles.Count == 0)
                return null;

            // From here the previous working data is discarded and replaced by fresh default
            // bundle tables.
            m_dsData = new DataSet();
            PDKTableRelations.AddDefaultBundleTablesToDataSet(m_strBundleInfoTableName, ref m_dsData);

            DataTable tblBundles = m_dsData.Tables[m_strBundleInfoTableName];
            DataTable tblBundleSys = m_dsData.Tables[PDKTableRelations.ReleaseSystemTableName];
            DataTable tblBundleContents = m_dsData.Tables[PDKTableRelations.BundleContentsRelationName];
            foreach (XmlNode node in listBundles)
            {
                DataRow drBundle = tblBundles.NewRow();
                // bundleID, dateTime, vendorVersion and path are required, because a missing
                // attribute gives a null node and .Value then throws. Name/Display is also
                // required, while Description, Category and RevisionHistory are optional.
                string strBundleID = node.Attributes["bundleID"].Value;
                TableOperations.AddValueToDataRow(ref drBundle, "BundleID", strBundleID);

                string strBundleTimeStamp = node.Attributes["dateTime"].Value;
                TableOperations.AddValueToDataRow(ref drBundle, "dateTime", strBundleTimeStamp);

                string strBundleVersion = node.Attributes["vendorVersion"].Value;
                TableOperations.AddValueToDataRow(ref drBundle, "BundleVersion", strBundleVersion);

                string strBundlePath = node.Attributes["path"].Value;
                TableOperations.AddValueToDataRow(ref drBundle, "path", strBundlePath);

                XmlNode nodeName = node.SelectSingleNode("./Name/Display");
                string strBundleName = nodeName.InnerText;
                TableOperations.AddValueToDataRow(ref drBundle, "Display", strBundleName);

                XmlNode nodeDescription = node.SelectSingleNode("./Description/Display");
                if (nodeDescription != null)
                {
                    string strBundleDescription = nodeDescription.InnerText;
                    TableOperations.AddValueToDataRow(ref drBundle, "Description", strBundleDescription);
                }

                XmlNode nodeCategory = node.SelectSingleNode("./Category/Display");
                if (nodeCategory != null)
                {
                    string strBundleCategory = nodeCategory.InnerText;
                    TableOperations.AddValueToDataRow(ref drBundle, "CategoryDisplay", strBundleCategory);
                }

                // Each Brand becomes one release-system row, tied to the bundle through ReleaseID.
                // A Brand without a Model gives empty model fields, but its key, prefix and
                // Display are required.
                XmlNodeList nodeBrands = node.SelectNodes("./TargetSystems/Brand");
                foreach (XmlNode nodeBrand in nodeBrands)
                {
                    string strBrandID = "";
                    string strBrandAbbr = "";
                    string strBrandName = "";
                    if (nodeBrand != null)
                    {
                        strBrandID = nodeBrand.Attributes["key"].Value;
                        strBrandAbbr = nodeBrand.Attributes["prefix"].Value;
                        XmlNode nodeBrandDisplay = nodeBrand.SelectSingleNode("./Display");
                        strBrandName = nodeBrandDisplay.InnerText;
                    }

                    XmlNode nodeModel = nodeBrand.SelectSingleNode("./Model");
                    string strModelID = "";
                    string strModelName = "";
                    if (nodeModel != null)
                    {
                        strModelID = nodeModel.Attributes["systemID"].Value;
                        XmlNode nodeModelDisplay = nodeModel.SelectSingleNode("./Display");
                        strModelName = nodeModelDisplay.InnerText;
                    }

                    // BIOSID on the bundle row is set once for each brand, with the empty string
                    // when that brand has no Model.
                    TableOperations.AddValueToDataRow(ref drBundle, "BIOSID", strModelID);

                    DataRow drSystem = tblBundleSys.NewRow();
                    TableOperations.AddValueToDataRow(ref drSystem, "ReleaseID", strBundleID);
                    TableOperations.AddValueToDataRow(ref drSystem, "BIOSID", strModelID);
                    TableOperations.AddValueToDataRow(ref drSystem, "BrandAbbrev", strBrandAbbr);
                    TableOperations.AddValueToDataRow(ref drSystem, "BrandID", strBrandID);
                    TableOperations.AddValueToDataRow(ref drSystem, "BrandName", strBrandName);
                    TableOperations.AddValueToDataRow(ref drSystem, "ModelName", strModelName);
                    tblBundleSys.Rows.Add(drSystem);
                }

                // The node is also handed to the component writer's operating-system reader, which
                // fills m_dsData; the loop below only sets the bundle's OS column.
                PDKComponentWriter.ReadSupportedOperatingSystemsData(m_dsData, node);
                XmlNodeList oOSNodes = node.SelectNodes("./TargetOSes/OperatingSystem");
                foreach (XmlNode oNode in oOSNodes)
                {
                    string strOSVendor = oNode.Attributes["osVendor"].Value;
                    // String.Equals is exact and case-sensitive here. Only the vendor "Microsoft"
                    // marks a Windows bundle, and any other vendor, "microsoft" included, marks
                    // Linux. The loop runs once per OperatingSystem node, so a bundle that lists
                    // both kinds gets the column set for each node in turn.
                    if (strOSVendor.Equals("Microsoft"))
                    {
                        TableOperations.AddValueToDataRow(ref drBundle, "OS", PDKBundles.WindowsBundle);
                    }
                    else
                    {
                        TableOperations.AddValueToDataRow(ref drBundle, "OS", PDKBundles.LinuxBundle);
                    }
                }

                XmlNode nodeRevisionHistory = node.SelectSingleNode("./RevisionHistory/Display");
                if (nodeRevisionHistory != null)
                {
                    string strRevisionHistory = nodeRevisionHistory.InnerText;
                    TableOperations.AddValueToDataRow(ref drBundle, "RevisionHistory", strRevisionHistory);
                }

                XmlNodeList oContentNodes = node.SelectNodes("./Contents/Package");
                foreach (XmlNode oNode in oContentNodes)
                {
                    // Each Package path becomes a contents row keyed by the bundle ID, the same
                    // BundleID and FileName shape that GenerateBundleContents reads back.
                    string strPath = oNode.Attributes["path"].Value;

                    DataRow oRow = tblBundleContents.NewRow();
                    TableOperations.AddValueToDataRow(ref oRow, "BundleID", strBundleID);
                    TableOperations.AddValueToDataRow(ref oRow, "FileName", strPath);
                    tblBundleContents.Rows.Add(oRow);
                }

                // The bundle row is added only after every required part of the node was read. A
                // node that throws midway leaves no bundle row, although its system rows may
                // already be in tblBundleSys.
                tblBundles.Rows.Add(drBundle);
            }

            PDKTableRelations.RelateBundlesToContents(ref m_dsData, tblBundles.TableName, tblBundleContents.TableName);
            // Returns a copy, so callers can change the result without altering m_dsData.
            return m_dsData.Copy();
        }

        /// <summary>
        /// writes the bundle metadata xml file
        /// </summary>
        /// <param name="dsData"></param>
        /// <param name="strTarget"></param>
        public static void WriteBundleXml(string strTarget, DataSet dsData)
        {
            PDKBundleWriter writer = new PDKBundleWriter(PDKTableRelations.BundlesTableName, dsData);
            List<XmlDocument> oBundleDocs = writer.GenerateBundleDocuments();
            foreach (XmlDocument doc in oBundleDocs)
            {
                // Documents without a SoftwareBundle root give null and are skipped without a log
                // entry.
                string strPath = GetFileNameFromBundleDoc(doc);
                if (strPath != null)
                {

                    // The path is joined with a backslash and FileInfo normalises it. Target
                    // "C:\out" with path "Bundles\A.xml" gives "C:\out\Bundles\A.xml", while
                    // "..\A.xml" gives "C:\A.xml".
                    FileInfo oInfo = new FileInfo(strTarget + "\\" + strPath);

                    // A document whose path resolves outside the target folder is logged and
                    // skipped, so one bad path does not stop the remaining bundles.
                    if (!IsInsideFolder(strTarget, oInfo.FullName))
                    {
                        Logger.WriteLine(strPath + " is not located under " + strTarget);
                        continue;
                    }

                    // Subfolders named in the relative path are created first, since saving does
                    // not create directories.
                    if (!Directory.Exists(oInfo.Directory.FullName))
                        Directory.CreateDirectory(oInfo.Directory.FullName);


                    doc.Save(oInfo.FullName);
                }
            }
        }

        #region PRIVATE UTILITIES
        /// <summary>
        /// checks that a full file path lies below the given folder.
        /// </summary>
        private static bool IsInsideFolder(string strFolder, string strFullPath)
        {
            // Appending a separator before normalising makes the prefix end in one, so
            // "C:\out2\x.xml" does not count as inside "C:\out". The comparison ignores case.
            string strBase = Path.GetFullPath(strFolder + "\\");
            if (!strBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                strBase += Path.DirectorySeparatorChar;
            return strFullPath.StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// gets the bundle path to create the file.
        /// </summary>
        /// <param name="doc">the xml document that is constructed</param>
        /// <returns>relative path as specified in the bundle </returns>
        private static string GetFileNameFromBundleDoc(XmlDocument doc)
        {
            // The query is relative to the document node, so it matches only documents whose root
            // element is SoftwareBundle, as GenerateBundleDocuments builds them.
            XmlNode node = doc.SelectSingleNode("SoftwareBundle");
            if (node == null)
                return null;

            string strPath = node.Attributes["path"].Value;

            return strPath;
        }

        /// <summary>
        /// generates one xml document per bundle
        /// </summary>
        public List<XmlDocument> GenerateBundleDocuments()
        {
            // Unlike GeneratePDKBundleDocument, each bundle row gets its own UTF-16 document, and
            // the bundle element itself is the root, with no PDK root around it. m_dsData must be
            // set.
            DataTable tblBundles = m_dsData.Tables[m_strBundleInfoTableName];
            List<XmlDocument> lstDocuments = new List<XmlDocument>();
            foreach (DataRow dr in tblBundles.Rows)
            {
                XmlDocument doc = XmlUtilites.GenerateEmptyUTF16XmlDocument();
                XmlNode node = GenerateBundleNode(dr, doc);
                if (node != null)
                {
                    doc.AppendChild(node);
                    lstDocuments.Add(doc);
                }
            }
            return lstDocuments;
        }

        /// <summary>
        /// generates the bundle xml document.
        /// </summary>
        public XmlDocument GeneratePDKBundleDocument()
        {
            XmlDocument doc = XmlUtilites.GenerateEmptyUTF16XmlDocument();
            XmlNode eleRoot = PDKUtilities.CreatePDKDocumentRootNode(doc);
            doc.AppendChild(eleRoot);

            // Without data, the document holds only the empty root element.
            if (m_dsData == null)
                return doc;

            DataTable tblBundles = m_dsData.Tables[m_strBundleInfoTableName];
            foreach (DataRow dr in tblBundles.Rows)
            {
                XmlNode eleBundle = GenerateBundleNode(dr, doc);
                if (eleBundle != null)
                    eleRoot.AppendChild(eleBundle);
            }
            return doc;
        }
        /// <summary>
        /// get the primary table name,
        /// </summary>
        public string PrimaryTableName
        {
            // Name of the bundle table in m_dsData that this writer reads from and writes into, as
            // given to the constructor.
            get { return m_strBundleInfoTableName; }
        }

        /// <summary>
        /// generate a node for bundle information
        /// </summary>
        /// <param name="drBundle">this contains the information about the bundle</param>
        /// <param name="doc">the document in which the xml is created.</param>
        /// <returns></returns>
        private XmlNode GenerateBundleNode(DataRow drBundle, XmlDocument doc)
        {
            // Children are appended in a fixed order: Name, ComponentType, Description, Category,
            // TargetSystems, TargetOSes, RevisionHistory, ImportantInfo and Contents.
            // TargetSystems is left out when the bundle has no system rows. The row needs the
            // BundleID, dateTime, BundleVersion, path, Display, Description, CategoryDisplay and
            // RevisionHistory columns, and DBNull values are written as empty text.
            XmlNode eleBundle = GenerateBasicBundleXml(drBundle, m_dsData, doc);

            XmlNode eleName = GenerateNameNode(drBundle, doc);
            eleBundle.AppendChild(eleName);

            XmlNode eleCompType = GenerateComponentTypeNode(doc);
            eleBundle.AppendChild(eleCompType);

            XmlNode eleDesc = GenerateDescriptionNode(drBundle, doc);
            eleBundle.AppendChild(eleDesc);

            XmlNode eleCat = GenerateCategoryNode(drBundle, doc);
            eleBundle.AppendChild(eleCat);

            XmlNode eleTargetSys = GenerateTargetSystems(drBundle, m_dsData, doc);
            if (eleTargetSys != null)
                eleBundle.AppendChild(eleTargetSys);

            // Operating systems are looked up by bundle ID through the component writer, under the
            // TargetOSes element name that Read queries.
            XmlNode eleOSs = PDKComponentWriter.CreateOperatingSystemsNode("TargetOSes", drBundle["BundleID"].ToString(), m_dsData, doc);
            eleBundle.AppendChild(eleOSs);

            XmlNode eleRevHistory = GenerateRevisionHistory(drBundle, doc);
            eleBundle.AppendChild(eleRevHistory);

            XmlNode eleImpInfo = GenerateImportantInfo(doc);
            eleBundle.AppendChild(eleImpInfo);

            XmlNode eleContents = GenerateBundleContents(drBundle, m_dsData, doc);
            eleBundle.AppendChild(eleContents);

            return eleBundle;
        }

        private static XmlNode GenerateRevisionHistory(DataRow drBundle, XmlDocument doc)
        {
            XmlElement eleRevHistory = doc.CreateElement("RevisionHistory");
            XmlElement eleDisplay = doc.CreateElement("Display");
            eleDisplay.SetAttribute("lang", "en");
            eleDisplay.InnerText = drBundle["RevisionHistory"].ToString().Trim();
            eleRevHistory.AppendChild(eleDisplay);
            return eleRevHistory;
        }

        private static XmlNode GenerateImportantInfo(XmlDocument doc)
        {
            XmlElement eleImpInfo = doc.CreateElement("ImportantInfo");
            // The link and the empty Display are the same for every bundle and do not depend on
            // the row.
            eleImpInfo.SetAttribute("URL", "http://support.torritix.com");
            XmlElement eleDisplay = doc.CreateElement("Display");
            eleDisplay.SetAttribute("lang", "en");
            eleImpInfo.AppendChild(eleDisplay);
            return eleImpInfo;
        }

        private static XmlNode GenerateCategoryNode(DataRow drBundle, XmlDocument doc)
        {
            XmlElement eleCat = doc.CreateElement("Category");
            // The category value is fixed; only the Display text comes from the CategoryDisplay
            // column, trimmed.
            eleCat.SetAttribute("value", "SM");
            XmlElement eleDisplay = doc.CreateElement("Display");
            eleDisplay.SetAttribute("lang", "en");
            eleDisplay.InnerText = drBundle["CategoryDisplay"].ToString().Trim();
            eleCat.AppendChild(eleDisplay);
            return eleCat;
        }

        private static XmlNode GenerateDescriptionNode(DataRow drBundle, XmlDocument doc)
        {
            XmlElement eleBundleDesc = doc.CreateElement("Description");
            XmlElement eleDesc = doc.CreateElement("Display");
            eleDesc.SetAttribute("lang", "en");
            // Unlike Category and RevisionHistory, the description and name texts are written
            // without trimming.
            eleDesc.InnerText = drBundle["Description"].ToString();
            eleBundleDesc.AppendChild(eleDesc);
            return eleBundleDesc;
        }

        private static XmlNode GenerateComponentTypeNode(XmlDocument doc)
        {
            XmlElement eleCompType = doc.CreateElement("ComponentType");
            // The type value and its display text are constants, identical for every bundle.
            eleCompType.SetAttribute("value", "SBDL");
            XmlElement eleCompDisplay = doc.CreateElement("Display");
            eleCompDisplay.SetAttribute("lang", "en");
            eleCompDisplay.InnerText = "Torritix System Bundle";
            eleCompType.AppendChild(eleCompDisplay);
            return eleCompType;
        }

        private static XmlNode GenerateNameNode(DataRow drBundle, XmlDocument doc)
        {
            XmlElement eleName = doc.CreateElement("Name");
            XmlElement eleDisplay = doc.CreateElement("Display");
            eleDisplay.SetAttribute("lang", "en");
            eleDisplay.InnerText = drBundle["Display"].ToString();
            eleName.AppendChild(eleDisplay);
            return eleName;
        }

        private static XmlNode GenerateTargetSystems(DataRow drBundle, DataSet dsData, XmlDocument doc)
        {
            XmlElement eleTargetSys = doc.CreateElement("TargetSystems");
            DataTable dtBundleSys = dsData.Tables[PDKTableRelations.ReleaseSystemTableName];
            // Single quotes in the ID are doubled to keep the filter expression valid, so ID "A'B"
            // gives ReleaseID='A''B'.
            DataRow[] drBrands = dtBundleSys.Select("ReleaseID='" + drBundle["BundleID"].ToString().Replace("'", "''") + "'");

            // Returning null rather than an empty element makes GenerateBundleNode leave out
            // TargetSystems entirely.
            if (drBrands == null || drBrands.Length == 0)
                return null;

            foreach (DataRow drBrand in drBrands)
            {
                string strBrandID = drBrand["BrandID"].ToString().Trim();
                string strBrandAbbr = drBrand["BrandAbbrev"].ToString().Trim();
                string strBrandName = drBrand["BrandName"].ToString().Trim();
                string strModelID = drBrand["BIOSID"].ToString().Trim();
                string strModelName = drBrand["ModelName"].ToString().Trim();

                XmlElement eleBrand = doc.CreateElement("Brand");
                eleBrand.SetAttribute("key", strBrandID);
                eleBrand.SetAttribute("prefix", strBrandAbbr);

                XmlElement eleBrandDisplay = doc.CreateElement("Display");
                eleBrandDisplay.SetAttribute("lang", "en");
                eleBrandDisplay.InnerText = strBrandName;

                eleBrand.AppendChild(eleBrandDisplay);

                XmlElement eleModel = doc.CreateElement("Model");
                int iModelLength = strModelID.Length;
                // Only one zero is prepended, and only to odd-length IDs: "5" becomes "05", while
                // "1234" stays as it is.
                if (iModelLength % 2 != 0)
                {
                    strModelID = "0" + strModelID; //this is needed because 0x043F is written as 43F. We need it to be 043F
                }

                eleModel.SetAttribute("systemID", strModelID);

                XmlElement eleModelDisplay = doc.CreateElement("Display");
                eleModelDisplay.SetAttribute("lang", "en");
                eleModelDisplay.InnerText = strModelName;
                eleModel.AppendChild(eleModelDisplay);

                eleBrand.AppendChild(eleModel);
                eleTargetSys.AppendChild(eleBrand);
            }
            return eleTargetSys;
        }

        /// <summary>
        /// create the principal elements.
        /// </summary>
        /// <param name="drBundle">the data row with bundle data.</param>
        /// <param name="dsData">the dataset containing the meta</param>
        /// <param name="doc">the document in which xml is created</param>
        /// <returns></returns>
        private static XmlNode GenerateBasicBundleXml(DataRow drBundle, DataSet dsData, XmlDocument doc)
        {
            // schemaVersion is fixed at 1.0; the other attributes are trimmed column values from
            // the bundle row.
            XmlElement eleBundle = doc.CreateElement("SoftwareBundle");
            eleBundle.SetAttribute("schemaVersion", "1.0");

            string strReleaseID = drBundle["BundleID"].ToString().Trim();
            string strBundleID = drBundle["BundleID"].ToString().Trim(); // Deliberate re-use of field data
            eleBundle.SetAttribute("releaseID", strReleaseID);
            eleBundle.SetAttribute("bundleID", strBundleID);

            string strBundleTimestamp = drBundle["dateTime"].ToString().Trim();
            eleBundle.SetAttribute("dateTime", strBundleTimestamp);

            string strBundleVersion = drBundle["BundleVersion"].ToString().Trim();
            eleBundle.SetAttribute("vendorVersion", strBundleVersion);

            string strBundlePath = drBundle["path"].ToString().Trim();
            eleBundle.SetAttribute("path", strBundlePath); 

            return eleBundle;
        }

        private static XmlNode GenerateBundleContents(DataRow drBundle, DataSet dsData, XmlDocument doc)
        {
            XmlElement eleContents = doc.CreateElement("Contents");

            string strBundleID = drBundle["BundleID"].ToString();
            // Contents are read from the table named BundleContentsTableName, with the ID quoted
            // the same way as in GenerateTargetSystems.
            DataRow[] drLstFiles = dsData.Tables[PDKTableRelations.BundleContentsTableName].Select("BundleID='" + strBundleID.Replace("'", "''") + "'");
            List<DataRow> lstComponentFiles = new List<DataRow>(drLstFiles);

            // BIOS entries are moved out of the list and written after all other packages, each
            // group keeping its order, so [A, BIOS1, B] is written as A, B, BIOS1.
            List<DataRow> lstBiosFiles =  GetBiosFiles(dsData, ref lstComponentFiles);

            foreach (DataRow drFile in lstComponentFiles)
            {
                AppendFilePackageElement(drFile, doc, ref eleContents);
            }

            foreach (DataRow dr in lstBiosFiles)
            {
                AppendFilePackageElement(dr, doc, ref eleContents);
            }

            return eleContents;
        }

        private static void AppendFilePackageElement(DataRow drFile, XmlDocument doc, ref XmlElement node)
        {
            XmlElement eleFile = doc.CreateElement("Package");
            string strPath = drFile["FileName"].ToString().Trim();
            eleFile.SetAttribute("path", strPath);
            node.AppendChild(eleFile);
        }

        /// <summary>
        /// Decides for each file, in priority order: by the TypeCode of the first FileInfo row with
        /// the same FileName, else by the TypeCode of the first child row through the FileInfo
        /// relation, else by whether the file name contains "BIOS". Matched rows are removed from
        /// drLstFiles and returned in their original order.
        /// </summary>
        private static List<DataRow> GetBiosFiles(DataSet dsData, ref List<DataRow> drLstFiles)
        {
            List<DataRow> lstBiosFiles = new List<DataRow>();

            if (dsData.Tables.Contains(PDKTableRelations.FileInfoTableName))
            {
                DataTable dtFileInfo = dsData.Tables[PDKTableRelations.FileInfoTableName];
                for (int i = 0; i < drLstFiles.Count; i++)
                {
                    DataRow drFile = drLstFiles[i];
                    DataRow[] rows = dtFileInfo.Select("FileName='" + drFile["FileName"].ToString().Replace("'", "''") + "'");
                    if (rows.Length > 0)
                    {
                        DataRow drFileInfo = rows[0];
                        string strTypeCode = drFileInfo["TypeCode"].ToString().Trim();
                        // TypeCode must be exactly "BIOS" after trimming; a file with no FileInfo
                        // row stays among the regular packages.
                        if (strTypeCode.Equals("BIOS"))
                        {
                            lstBiosFiles.Add(drFile);
                            drLstFiles.Remove(drFile);
                            // Stepping i back after the removal keeps the next row from being
                            // skipped. In [X, BIOS1, BIOS2], removing BIOS1 at index 1 moves BIOS2
                            // to index 1, which is then checked next.
                            i--;
                        }
                    }
                }
            }
            else if (dsData.Relations.Contains(PDKTableRelations.FileInfoRelationName))
            {
                for (int i = 0; i < drLstFiles.Count; i++)
                {
                    DataRow drFile = drLstFiles[i];
                    DataRow[] rows = drFile.GetChildRows(PDKTableRelations.FileInfoRelationName);
                    if (rows.Length > 0)
                    {
                        DataRow drFileInfo = rows[0];
                        string strTypeCode = drFileInfo["TypeCode"].ToString().Trim();
                        if (strTypeCode.Equals("BIOS"))
                        {
                            lstBiosFiles.Add(drFile);
                            drLstFiles.Remove(drFile);
                            i--;
                        }
                    }
                }
            }
            else
            {
                // No FileInfo table or relationship is available for analysis
                for (int i = 0; i < drLstFiles.Count; i++)
                {
                    DataRow drFile = drLstFiles[i];
                    string strFileName = drFile["FileName"].ToString();
                    // This fallback is case-sensitive, so a name containing only "bios" does not
                    // match.
                    if (strFileName.Contains("BIOS"))
                    {
                        lstBiosFiles.Add(drFile);
                        drLstFiles.Remove(drFile);
                        i--;
                    }
                }
            }
            return lstBiosFiles;
        }
        #endregion

        /// <summary>
        /// Name of the bundle table in m_dsData, fixed at construction.
        /// </summary>
        private string m_strBundleInfoTableName;

        /// <summary>
        /// Working data for writing: a private copy of the constructor's DataSet, or the tables
        /// built by the last Read that found bundles.
        /// </summary>
        private DataSet m_dsData;
    }
}
