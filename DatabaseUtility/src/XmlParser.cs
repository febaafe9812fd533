using System.Xml;

namespace DatabaseUtility
{
	public static class XmlParser
	{
		// The text of the first element named sTag below node; null when there is none
		public static string GetFirstItemByTag(XmlNode node, string sTag)
		{
			return GetFirstElementByTag(node, sTag)?.InnerText;
		}

		public static XmlElement GetFirstElementByTag(XmlNode node, string sTag)
		{
			return node?.SelectSingleNode("descendant::" + sTag) as XmlElement;
		}

		public static string StripCData(string sText)
		{
			return sText?.Replace("<![CDATA[", "").Replace("]]>", "");
		}
	}
}
