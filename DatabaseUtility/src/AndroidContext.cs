using System;
using System.Reflection;
using Android.Content;

namespace DatabaseUtility
{
	/// <summary>
	/// Holds the application context for classes that have none, and reads this part's strings
	/// through it.
	/// </summary>
	public class AndroidContext
	{
		public static AndroidContext Instance { get; } = new AndroidContext(typeof(Resource.String));

		private readonly Type m_resourceStrings;
		private Context m_context;

		protected AndroidContext(Type resourceStrings)
		{
			m_resourceStrings = resourceStrings;
		}

		public void SetContext(Context context)
		{
			m_context = context;
		}

		public string GetString(int resId)
		{
			// The parts' ids overlap until the app's ids replace them, so the id is named by this
			// part's own Resource class
			foreach (FieldInfo field in m_resourceStrings.GetFields())
			{
				if ((int)field.GetValue(null) == resId)
				{
					return m_context.Resources.GetString(m_context.Resources.GetIdentifier(field.Name, "string", m_context.PackageName));
				}
			}
			return m_context.GetString(resId);
		}
	}
}
