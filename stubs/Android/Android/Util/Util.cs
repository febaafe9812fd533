// Stand-in for Android.Util.IAttributeSet, DisplayMetrics and ComplexUnitType of Mono.Android.
using System.Xml;

namespace Android.Util
{
	// The attributes of one element of a layout; null for an attribute it does not hold
	public interface IAttributeSet
	{
		string GetAttributeValue(string namespaceUri, string name);
	}

	internal sealed class XmlAttributeSet : IAttributeSet
	{
		private readonly XmlElement m_element;

		public XmlAttributeSet(XmlElement element)
		{
			m_element = element;
		}

		public string GetAttributeValue(string namespaceUri, string name)
		{
			return m_element.HasAttribute(name, namespaceUri) ? m_element.GetAttribute(name, namespaceUri) : null;
		}
	}

	public class DisplayMetrics
	{
		public float Density { get; set; }

		public int WidthPixels { get; set; }
	}

	public enum ComplexUnitType
	{
		Sp = 2
	}
}
