using System;
using System.Xml;

namespace Utilities.PDK
{
	public static class PDKUtilities
	{
		/// <summary>
		/// Creates the Manifest element that every PDK document has at its root. The caller appends
		/// it.
		/// </summary>
		public static XmlNode CreatePDKDocumentRootNode(XmlDocument doc)
		{
			return doc.CreateElement("Manifest");
		}

		/// <summary>
		/// The current time in the form "yyyy-MM-ddTHH:mm:ss+HH:mm".
		/// </summary>
		public static string GetPdkFormattedCurrentTime()
		{
			return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", System.Globalization.DateTimeFormatInfo.InvariantInfo);
		}
	}
}
