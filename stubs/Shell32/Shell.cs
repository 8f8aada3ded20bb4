// Stand-in for the Windows Shell's COM automation (Shell32), which does not exist off Windows.
// It covers only what the Writers library calls: a Folder for a folder or a .zip file, its
// items and their count, and CopyHere, which extracts a zip's entries (through
// System.IO.Compression) into the target folder, overwriting what is there.
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Shell32
{
    public class Shell
    {
        public Folder NameSpace(object vDir)
        {
            return new Folder(vDir.ToString());
        }
    }

    public class Folder
    {
        private readonly string m_strPath;

        public Folder(string strPath)
        {
            m_strPath = strPath;
        }

        public FolderItems Items()
        {
            return new FolderItems(m_strPath);
        }

        /// <summary>
        /// Copies the items into this folder. The options (progress and prompt flags) do not
        /// apply here: nothing is shown and existing files are always overwritten.
        /// </summary>
        public void CopyHere(object vItem, object vOptions)
        {
            using (ZipArchive oZip = ZipFile.OpenRead(((FolderItems)vItem).Path))
            {
                foreach (ZipArchiveEntry oEntry in oZip.Entries)
                {
                    string strDest = System.IO.Path.Combine(m_strPath, oEntry.FullName);
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(strDest));
                    if (oEntry.Name.Length > 0)
                        oEntry.ExtractToFile(strDest, true);
                }
            }
        }
    }

    public class FolderItems
    {
        public FolderItems(string strPath)
        {
            Path = strPath;
        }

        public string Path { get; private set; }

        /// <summary>
        /// The number of top-level items: the entries of a folder, or the distinct first path
        /// parts of a zip's entries.
        /// </summary>
        public int Count
        {
            get
            {
                if (Directory.Exists(Path))
                    return Directory.GetFileSystemEntries(Path).Length;
                using (ZipArchive oZip = ZipFile.OpenRead(Path))
                    return oZip.Entries.Select(oEntry => oEntry.FullName.Split('/')[0]).Distinct().Count();
            }
        }
    }
}
