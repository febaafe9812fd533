// Stand-in for Android.Views.LayoutInflater of Mono.Android: builds views from the layout files
// that each part ships under Resources/<part>/layout/ beside the program. Each element becomes a
// view of the class its tag names (TextView and LinearLayout from Android.Widget or Android.Views;
// fully qualified custom views such as CustomUIElements.EditTextHtml from any loaded assembly),
// made by its (Context, IAttributeSet) constructor, given the id that android:id="@+id/name"
// names in the application's Resource class, and the layout params its parent gives.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public class LayoutInflater : Java.Lang.Object
	{
		internal const string AndroidNamespace = "http://schemas.android.com/apk/res/android";

		private static readonly ConcurrentDictionary<string, Type> s_types = new ConcurrentDictionary<string, Type>();

		private readonly Context m_context;

		internal LayoutInflater(Context context)
		{
			m_context = context;
		}

		public View Inflate(int resource, ViewGroup root)
		{
			return Inflate(resource, root, root != null);
		}

		// The layout's root view, or root itself when the layout was added to it
		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			View view = FrameworkLayout(resource, root);
			if (view == null)
			{
				var document = new XmlDocument();
				document.Load(Resources.FindFile("layout", resource));
				view = CreateViewTree(document.DocumentElement, root);
			}
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		private View CreateViewTree(XmlElement element, ViewGroup parent)
		{
			ConstructorInfo constructor = ViewClass(element.LocalName).GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
			if (constructor == null)
			{
				throw new InvalidOperationException("Error inflating class " + element.LocalName + ": no (Context, IAttributeSet) constructor");
			}
			View view;
			try
			{
				view = (View)constructor.Invoke(new object[] { m_context, new XmlAttributeSet(element) });
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
			string id = element.GetAttribute("id", AndroidNamespace);
			if (id.StartsWith("@+id/") || id.StartsWith("@id/"))
			{
				int value = ResourceIdManager.GetId("id", id.Substring(id.IndexOf('/') + 1));
				view.Id = value != 0 ? value : View.NoId;
			}
			if (parent != null)
			{
				view.LayoutParameters = parent.NewLayoutParams(Dimension(element, "layout_width"), Dimension(element, "layout_height"));
			}
			foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
			{
				((ViewGroup)view).AddView(CreateViewTree(child, (ViewGroup)view));
			}
			return view;
		}

		// The framework's list-item layouts: one TextView, or two in a vertical layout
		private View FrameworkLayout(int resource, ViewGroup parent)
		{
			View view;
			switch (resource)
			{
				case Android.Resource.Layout.SimpleListItem2:
				case Android.Resource.Layout.SimpleExpandableListItem2:
					var layout = new Android.Widget.LinearLayout(m_context) { Orientation = Android.Widget.Orientation.Vertical };
					layout.AddView(new Android.Widget.TextView(m_context) { Id = Android.Resource.Id.Text1 });
					layout.AddView(new Android.Widget.TextView(m_context) { Id = Android.Resource.Id.Text2 });
					view = layout;
					break;
				case Android.Resource.Layout.SimpleListItem1:
				case Android.Resource.Layout.SimpleExpandableListItem1:
				case Android.Resource.Layout.SimpleSpinnerItem:
				case Android.Resource.Layout.SimpleSpinnerDropDownItem:
				case Android.Resource.Layout.SimpleDropDownItem1Line:
				case Android.Resource.Layout.SimpleDropDownHighlightItem:
					view = new Android.Widget.TextView(m_context) { Id = Android.Resource.Id.Text1 };
					break;
				case Android.Resource.Layout.SimpleListItemSingleChoice:
				case Android.Resource.Layout.SimpleListItemMultipleChoice:
					view = new Android.Widget.CheckBox(m_context) { Id = Android.Resource.Id.Text1 };
					break;
				default:
					return null;
			}
			if (parent != null)
			{
				view.LayoutParameters = parent.NewLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			}
			return view;
		}

		// match_parent, wrap_content, or a size in px, dp or sp
		private int Dimension(XmlElement element, string name)
		{
			string value = element.GetAttribute(name, AndroidNamespace);
			if (value == "match_parent" || value == "fill_parent")
			{
				return ViewGroup.LayoutParams.MatchParent;
			}
			float number;
			if (value.Length < 2 || !float.TryParse(value.Substring(0, value.Length - 2), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
			{
				return ViewGroup.LayoutParams.WrapContent;
			}
			return (int)(value.EndsWith("px") ? number : number * m_context.Resources.DisplayMetrics.Density);
		}

		// Android's own views by their plain names, custom views by their full names
		private static Type ViewClass(string tag)
		{
			return s_types.GetOrAdd(tag, name =>
			{
				string[] names = name.Contains('.') ? new[] { name } : new[] { "Android.Widget." + name, "Android.Views." + name };
				Type type = names.Select(n => typeof(View).Assembly.GetType(n)).FirstOrDefault(t => t != null)
					?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
					?? PartAssembly(name)?.GetType(name);
				if (type == null || !typeof(View).IsAssignableFrom(type))
				{
					throw new InvalidOperationException("Error inflating class " + name + ": no such view class");
				}
				return type;
			});
		}

		// A part not loaded yet, named as its namespace (CustomUIElements.StorageIndicator)
		private static System.Reflection.Assembly PartAssembly(string name)
		{
			try
			{
				return name.Contains('.') ? System.Reflection.Assembly.Load(name.Substring(0, name.LastIndexOf('.'))) : null;
			}
			catch (System.IO.IOException)
			{
				return null;
			}
		}

		public interface IFactory
		{
			View OnCreateView(string name, Context context, IAttributeSet attrs);
		}
	}
}
