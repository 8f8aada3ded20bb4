using System.Xml;

namespace Utilities
{
	public static class XmlUtilites
	{
		/// <summary>
		/// Creates a document that holds only a UTF-16 declaration, so that it is saved as UTF-16.
		/// </summary>
		public static XmlDocument GenerateEmptyUTF16XmlDocument()
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-16", null));
			return doc;
		}
	}
}
