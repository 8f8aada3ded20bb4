/*
 * Reads a package file into a DataSet of file information; writing is not supported. Read unpacks
 * the file into a freshly created temporary folder named after it. An .exe file is unpacked
 * through the Windows Shell as a zip archive, and any other file through gzip and tar after the
 * archive is cut out behind a marker. CheckPackageXMLAndAddPath and CreateNewXmlFile then stamp
 * the extracted Package.xml with a hash and the file name, and wrap its SoftwareComponent element
 * in a PDK root. PDKComponentWriter reads that rewritten file, and Read stamps the package's own
 * folder on each row.
 */
using System;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Data;
using Utilities;
using Utilities.PDK;
using Interfaces.Write_Objects;
using DownloadManager;

using Shell32;
using ProcessThreads;
using Microsoft.Win32;

namespace Writers
{
    /// <summary>
    /// Only reading is supported. The package is unpacked, its Package.xml is rewritten in place,
    /// and the result is read back as FileInfo rows.
    /// </summary>
    public class DUPAddition : WriterBase    
    {
        /// <summary>
        /// Returns null on an empty path, a missing file, a nonzero extraction result, a missing
        /// Package.xml or a null component read. For "C:\pkgs\Foo.EXE" the directory is "C:\pkgs",
        /// the extraction folder is "&lt;temp&gt;\Foo", and every FileInfo row gets BaseLocation
        /// "C:\pkgs".
        /// </summary>
        public override DataSet Read(string strInputFilePath)
        {
            if (strInputFilePath.Length == 0)
                return null;

            if (!File.Exists(strInputFilePath))
                return null;

            string strDupFileDir = Path.GetDirectoryName(Path.GetFullPath(strInputFilePath));
            string strDupFileName = Path.GetFileName(strInputFilePath);
            string strDupFileNameWithoutExt = Path.GetFileNameWithoutExtension(strInputFilePath);

            TemporaryDirectory tempPackDir = new TemporaryDirectory();
            string strTempDirPath = tempPackDir.TempDirectoryString;
            string strTempExtractFolder = strTempDirPath + Path.DirectorySeparatorChar + strDupFileNameWithoutExt;

            DirectoryInfo tempExtractFolder = new DirectoryInfo(strTempExtractFolder);
            // Clearing an existing folder keeps leftovers from an earlier extraction of a package
            // with the same name out of the Package.xml lookup.
            if (Directory.Exists(tempExtractFolder.FullName))
            {
                Directory.Delete(tempExtractFolder.FullName, true); //if it exists already delete it.
            }
            Directory.CreateDirectory(tempExtractFolder.FullName);

            int iRet = 0;
            // The extension test ignores case, so .exe, .EXE and .Exe all take the Shell path;
            // every other extension is treated as a tar.gz payload behind a marker.
            if (Path.GetExtension(strInputFilePath).Equals(".EXE", StringComparison.InvariantCultureIgnoreCase))
            {
                // Passes the temporary root rather than the extraction folder, because
                // ExtractWindowsDup appends the package name itself and so arrives at the same
                // folder as strTempExtractFolder.
                iRet = ExtractWindowsDup(strDupFileDir + Path.DirectorySeparatorChar + strDupFileName, strTempDirPath);
                if (iRet != 0)
                    return null;
            }              
            else
            {
                iRet = ExtractLinuxDup(strInputFilePath, strTempExtractFolder);
                if (iRet != 0)
                    return null;
            }

            // Null when the folder or Package.xml is missing, and the package then reads as null.
            string strXmlFileLoc = CheckPackageXMLAndAddPath(strTempExtractFolder, strInputFilePath, strDupFileName);
            if (strXmlFileLoc == null)
                return null;

            PDKComponentWriter oComponentWriter = new PDKComponentWriter(PDKTableRelations.FileInfoTableName, null);
            DataSet oReadDataSet = oComponentWriter.Read(strXmlFileLoc);
            if (oReadDataSet == null)
                return null;

            // BaseLocation is added only when the reader did not already produce it. Each row then
            // points at the folder holding the package, not at the temporary extraction folder,
            // which the caller never sees.
            DataTable dt = oReadDataSet.Tables[PDKTableRelations.FileInfoTableName];
            if (!dt.Columns.Contains("BaseLocation"))
                dt.Columns.Add("BaseLocation");
            foreach (DataRow dr in dt.Rows)
            {
                dr["BaseLocation"] = strDupFileDir;
            }

            return oReadDataSet;
        }

         
        /// <summary>
        /// Treats the self-extracting executable as a zip archive and copies its entries into a
        /// folder named after the package through the Windows Shell, and waits until every
        /// top-level item is there. The result is always 0, so failures show up only as
        /// exceptions or as a wait for items that never come.
        /// </summary>
        public static int ExtractWindowsDup(string strDupFileName, string strTempDirPath)
        {
            string strDupFileNameWithoutExt = Path.GetFileNameWithoutExtension(strDupFileName);
            string strZipFileName = Path.ChangeExtension(strDupFileNameWithoutExt, ".zip");

          
            String strCopiedZipFile = strTempDirPath + Path.DirectorySeparatorChar + strZipFileName;
            // The .zip name lets the Shell open the executable as a compressed folder. File.Copy
            // throws if a file of that name is already in the temporary folder.
            File.Copy(strDupFileName, strCopiedZipFile);
            string strExtractedFolderPath = strTempDirPath + Path.DirectorySeparatorChar + strDupFileNameWithoutExt;
            Shell32.Shell oShell = new Shell32.Shell();
            Folder srcDupFile = oShell.NameSpace(strCopiedZipFile);
            // Read has already created this folder, which NameSpace needs in order to return a
            // Folder for it.
            Folder dstFolder = oShell.NameSpace(strExtractedFolderPath);
            FolderItems items = srcDupFile.Items();
            dstFolder.CopyHere(items, 20);
            // CopyHere returns before the Shell has finished extracting, so wait until every
            // top-level item of the archive stands in the folder.
            while (dstFolder.Items().Count < items.Count)
                System.Threading.Thread.Sleep(100);
            return 0;
        }

        /// <summary>
        /// Cuts the archive out of the package into "&lt;extract&gt;\Foo.tar.gz" and decompresses
        /// it with the gzip beside this assembly, which leaves Foo.tar next to it. It then unpacks
        /// that file with the bundled tar into the extraction folder. Returns gzip's result if it
        /// is nonzero, otherwise tar's result as RunProcess reports it.
        /// </summary>
        public static int ExtractLinuxDup(string strInputFile, string strTempExtractFolder)
        {
            int iResult = 0;
            short iArcNum = 0;

            string strScriptOut = "";
            string strScriptError = "";

            ProcessRunner pr = new ProcessRunner();

            // The gzip and tar tools are expected in the folder that holds this assembly.
            string strDirectory = new DirectoryInfo(Assembly.GetExecutingAssembly().Location).Parent.FullName;
            string strgzFilePath = strDirectory + "\\gzip";
            string strtarFilePath = strDirectory + "\\tar";

            // tar receives the archive path in /cygdrive form, while gzip gets the plain Windows
            // path.
            string strTarExtractFolder = TarPathModification(strTempExtractFolder);

            string strFileNameWithoutExt = Path.GetFileNameWithoutExtension(strInputFile);

            string strDestinationGzFile = strTempExtractFolder + Path.DirectorySeparatorChar + strFileNameWithoutExt + ".tar.gz";
            // The parts are joined with '/' because strTarExtractFolder is already in that form,
            // for example "/cygdrive/C/Temp/x/Foo/Foo.tar".
            string strDestinationTarFile = strTarExtractFolder + Path.AltDirectorySeparatorChar + strFileNameWithoutExt + ".tar";


            BinaryFileModificationToTarGz(strInputFile, strDestinationGzFile);
                  

            //Extracting DUP.TAR.GZ
            string strExePath = strgzFilePath;
            // Paths are quoted so that folders with spaces stay a single argument.
            string strArguments = " -d \"" + strDestinationGzFile + "\"";
            pr.RunProcess(strExePath, strArguments,
                iArcNum, ref strScriptOut, ref strScriptError, ref iResult);
            if (iResult != 0)
                return iResult;

            string strCurrDir = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(strTempExtractFolder); //this is required for tar
                         

            //Extracting the DUP.TAR
            strExePath = strtarFilePath;
            strArguments = " -xf \"" + strDestinationTarFile + "\"";
            pr.RunProcess(strExePath, strArguments,
                iArcNum, ref strScriptOut, ref strScriptError, ref iResult);

            Directory.SetCurrentDirectory(strCurrDir);

            return iResult;
        }

        /// <summary>
        /// Rewrites a Windows path into /cygdrive form. For "C:\Temp\x\Foo" the root "C:\" gives
        /// drive "C" and the path becomes "/cygdrive/C/Temp\x\Foo". The backslashes then turn into
        /// slashes, giving "/cygdrive/C/Temp/x/Foo".
        /// </summary>
        public static string TarPathModification(string strOldPath)
        {
            string strDrive = Path.GetPathRoot(strOldPath);
            string strFullPath = Path.GetFullPath(strOldPath);
            string strNewPath = null;

            strDrive = strDrive.Replace(@":\", "");
            strNewPath = strFullPath.Replace(Path.GetPathRoot(strOldPath), "/cygdrive/" + strDrive + "/");
            strNewPath = strNewPath.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            return strNewPath;
        }

        /// <summary>
        /// Copies the bytes that follow the last occurrence of the marker into the output file,
        /// skipping two more bytes after it. The whole file is first read as text only to find the
        /// marker's position, then reopened as bytes at that position. When the marker is absent
        /// the output file is still created, but left empty.
        /// </summary>
        public static void BinaryFileModificationToTarGz(string strInputFile, string strOutputFile)
        {
            const string strMarker = "#####Startofarchive#####";
            int iMarkerlen = strMarker.Length;
            StreamReader srInputFile = new StreamReader(strInputFile);
            string strFileContent = srInputFile.ReadToEnd();
            srInputFile.Close();

            using (BinaryReader oInputFile = new BinaryReader(File.Open(strInputFile, FileMode.Open, FileAccess.Read)))
            using (BinaryWriter oOutputFile = new BinaryWriter(File.Open(strOutputFile, FileMode.Create)))
            {
                if (strFileContent.Contains(strMarker))
                {
                    int iNewPosition = strFileContent.LastIndexOf(strMarker);
                    int iMarkerOffset = iNewPosition + iMarkerlen;

                    oInputFile.BaseStream.Position = iMarkerOffset + 2;
                    int iDestLen = (int)oInputFile.BaseStream.Length;
                    if (iDestLen > iMarkerOffset)
                    {
                        // ReadBytes stops at the end of the stream, so asking for the full length
                        // returns only the bytes from the current position onward.
                        byte[] tempByte = oInputFile.ReadBytes(iDestLen);
                        oOutputFile.Write(tempByte);
                        oOutputFile.Flush();
                        oOutputFile.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Packages cannot be written; every call throws.
        /// </summary>
        public override void Write(String strTarget)
        {
            throw new Exception("Method not implemented");
        }

        /// <summary>
        /// Looks for Package.xml only directly in the extraction folder, not in subfolders. Logs
        /// and returns null when the folder or the file is missing; otherwise returns the path of
        /// the rewritten file, which is the same Package.xml path.
        /// </summary>
        public static string CheckPackageXMLAndAddPath(string strTempDirPath, string strDupPath, string strDestFileName)
        {
            const string kstrXMLFileName = "Package.xml";
            DirectoryInfo dir = new DirectoryInfo(strTempDirPath);
            if (!dir.Exists)
            {
                Logger.WriteLine(strTempDirPath + " doest not Exist");
                return null;
            }

            FileInfo[] extractedFileInfo = dir.GetFiles(kstrXMLFileName, SearchOption.TopDirectoryOnly);

            if (extractedFileInfo.Length == 0)
            {
                Logger.WriteLine(kstrXMLFileName + " file does not exist");
                return null;
            }

            string strXmlPath = strTempDirPath + Path.DirectorySeparatorChar + kstrXMLFileName;
            string strNewXmlFile = CreateNewXmlFile(strXmlPath, strDupPath, strDestFileName);

            return strNewXmlFile;
        }

        /// <summary>
        /// Rewrites Package.xml twice at the same path. First the loaded document gains hashMD5,
        /// set from Md5Hash.GetMD5HashString for the package file, and path, set to the package
        /// file name. Then the file is replaced by a new UTF-16 document whose PDK root holds a
        /// copy of the SoftwareComponent element, attributes included.
        /// </summary>
        public static string CreateNewXmlFile(string strXmlPath, string strDupPath, string strDestFileName)
        {
            FileStream oXmlFile = new FileStream(strXmlPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            XmlDocument oNewDoc = new XmlDocument();
            // With no resolver, external DTDs and entities named in the package file are not
            // fetched.
            oNewDoc.XmlResolver = null;
            try
            {
                oNewDoc.Load(oXmlFile);
            }
            finally
            {
                oXmlFile.Close();
            }

            XmlAttribute oMD5HashAttr = oNewDoc.CreateAttribute("hashMD5");
            oMD5HashAttr.Value = Md5Hash.GetMD5HashString(strDupPath);
            // SetAttributeNode replaces an attribute of the same name, so an existing hashMD5 or
            // path is overwritten rather than duplicated.
            oNewDoc.DocumentElement.SetAttributeNode(oMD5HashAttr);

            XmlAttribute oPathAttr = oNewDoc.CreateAttribute("path");
            oPathAttr.Value = strDestFileName;
            oNewDoc.DocumentElement.SetAttributeNode(oPathAttr);
            // Truncate empties the existing file before the updated document is saved, so no tail
            // of a longer original remains.
            FileStream oFStream = new FileStream(strXmlPath, FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite);
            oNewDoc.Save(oFStream);
            oFStream.Close();

            XmlDocument oPackageDoc = XmlUtilites.GenerateEmptyUTF16XmlDocument();
            XmlNode oDocumentRoot = PDKUtilities.CreatePDKDocumentRootNode(oPackageDoc);
            oPackageDoc.AppendChild(oDocumentRoot);
            // The query is relative to the document node, so the package root element must be
            // named SoftwareComponent. Otherwise oComponentNode is null and the import fails.
            XmlNode oComponentNode = oNewDoc.SelectSingleNode("SoftwareComponent");
            XmlNode oImportedPackageNode = oPackageDoc.ImportNode(oComponentNode, true); //appending the construced one to the new
            oDocumentRoot.AppendChild(oImportedPackageNode);

            oPackageDoc.Save(strXmlPath);

            return strXmlPath;
        }
    }
}
