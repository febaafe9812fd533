// Stand-in for Android.Util.IAttributeSet, DisplayMetrics, TypedValue and ComplexUnitType of
// Mono.Android.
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

		public float ScaledDensity
		{
			get { return Density; }
		}

		public DisplayMetricsDensity DensityDpi
		{
			get { return (DisplayMetricsDensity)(int)(Density * 160); }
		}

		public int WidthPixels { get; set; }

		public int HeightPixels { get; set; }
	}

	public enum DisplayMetricsDensity
	{
		Medium = 160,
		High = 240,
		Xhigh = 320,
		Xxhigh = 480
	}

	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2
	}

	// A resolved resource value: Data holds a colour as ARGB
	public class TypedValue : Java.Lang.Object
	{
		public int Data { get; set; }

		public int ResourceId { get; set; }

		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
		{
			return unit == ComplexUnitType.Px ? value : value * metrics.Density;
		}
	}
}
