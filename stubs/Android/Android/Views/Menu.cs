// Stand-in for Android.Views.IMenu, IMenuItem, ShowAsAction and MenuInflater of Mono.Android. An
// options menu is a list of items with ids; MenuInflater fills it from a part's menu/ resource,
// <item android:id="@+id/name" android:title="@string/text" ...>, items of a <group> and of a
// submenu included in order.
using System.Collections.Generic;
using System.Xml;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Java.Lang;

namespace Android.Views
{
	/// <summary>
	/// An options menu is kept here as one flat, ordered list; MenuInflater reads a menu resource
	/// and adds each of its items through IMenu.Add, with the group id of the enclosing group.
	/// </summary>
	public interface IMenu
	{
		int Size();

		IMenuItem GetItem(int index);

		IMenuItem FindItem(int id);

		IMenuItem Add(int groupId, int itemId, int order, string title);

		IMenuItem Add(string title);

		void RemoveItem(int id);

		void Clear();
	}

	public interface IMenuItem
	{
		int ItemId { get; }

		int GroupId { get; }

		ICharSequence TitleFormatted { get; }

		bool IsVisible { get; }

		bool IsEnabled { get; }

		bool IsChecked { get; }

		IMenuItem SetTitle(string title);

		IMenuItem SetTitle(int title);

		IMenuItem SetVisible(bool visible);

		IMenuItem SetEnabled(bool enabled);

		IMenuItem SetChecked(bool @checked);

		IMenuItem SetIcon(int iconRes);

		void SetShowAsAction(ShowAsAction actionEnum);
	}

	[System.Flags]
	public enum ShowAsAction
	{
		Never = 0,
		IfRoom = 1,
		Always = 2,
		WithText = 4
	}

	// The items of an options menu, in the order of their order values, then of adding
	internal sealed class Menu : Java.Lang.Object, IMenu
	{
		private readonly List<MenuItem> m_items = new List<MenuItem>();
		private readonly Context m_context;

		public Menu(Context context)
		{
			m_context = context;
		}

		public int Size() => m_items.Count;

		public IMenuItem GetItem(int index) => m_items[index];

		public IMenuItem FindItem(int id) => m_items.Find(item => item.ItemId == id);

		public IMenuItem Add(string title) => Add(0, 0, 0, title);

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItem(m_context, groupId, itemId, order) { Title = title };
			int index = m_items.FindIndex(i => i.Order > order);
			m_items.Insert(index < 0 ? m_items.Count : index, item);
			return item;
		}

		public void RemoveItem(int id) => m_items.RemoveAll(item => item.ItemId == id);

		public void Clear() => m_items.Clear();
	}

	internal sealed class MenuItem : Java.Lang.Object, IMenuItem
	{
		private readonly Context m_context;

		public MenuItem(Context context, int groupId, int itemId, int order)
		{
			m_context = context;
			GroupId = groupId;
			ItemId = itemId;
			Order = order;
		}

		public int ItemId { get; }

		public int GroupId { get; }

		public int Order { get; }

		public string Title { get; set; }

		public ICharSequence TitleFormatted => new Android.Text.SpannableStringBuilder().Append(Title ?? "");

		public bool IsVisible { get; private set; } = true;

		public bool IsEnabled { get; private set; } = true;

		public bool IsChecked { get; private set; }

		// The name of its icon's drawable, if it has one
		public string Icon { get; private set; }

		public ShowAsAction ShowAsAction { get; private set; }

		public IMenuItem SetTitle(string title)
		{
			Title = title;
			return this;
		}

		public IMenuItem SetTitle(int title) => SetTitle(m_context.Resources.GetString(title));

		public IMenuItem SetVisible(bool visible)
		{
			IsVisible = visible;
			return this;
		}

		public IMenuItem SetEnabled(bool enabled)
		{
			IsEnabled = enabled;
			return this;
		}

		public IMenuItem SetChecked(bool @checked)
		{
			IsChecked = @checked;
			return this;
		}

		public IMenuItem SetIcon(int iconRes)
		{
			Icon = ResourceIdManager.GetName("drawable", iconRes);
			return this;
		}

		public void SetShowAsAction(ShowAsAction actionEnum)
		{
			ShowAsAction = actionEnum;
		}
	}

	public class MenuInflater : Java.Lang.Object
	{
		private readonly Context m_context;

		public MenuInflater(Context context)
		{
			m_context = context;
		}

		public void Inflate(int menuRes, IMenu menu)
		{
			var document = new XmlDocument();
			document.Load(Resources.FindFile("menu", menuRes));
			AddItems(document.DocumentElement, menu, 0);
		}

		private void AddItems(XmlElement parent, IMenu menu, int groupId)
		{
			foreach (XmlNode node in parent.ChildNodes)
			{
				if (!(node is XmlElement element))
				{
					continue;
				}
				if (element.LocalName == "group" || element.LocalName == "menu")
				{
					// A group's own visible, enabled and checkable attributes are not read here;
					// Android gives them to the group's items.
					AddItems(element, menu, element.LocalName == "group" ? IdOf(element) : groupId);
					continue;
				}
				if (element.LocalName != "item")
				{
					continue;
				}
				int.TryParse(Attribute(element, "orderInCategory"), out int order);
				string title = Attribute(element, "title");
				if (title != null && title.StartsWith("@string/"))
				{
					title = m_context.Resources.GetString(ResourceIdManager.GetId("string", title.Substring(8)));
				}
				IMenuItem item = menu.Add(groupId, IdOf(element), order, title);
				item.SetVisible(Attribute(element, "visible") != "false").SetEnabled(Attribute(element, "enabled") != "false").SetChecked(Attribute(element, "checked") == "true");
				string icon = Attribute(element, "icon");
				if (icon != null && icon.StartsWith("@drawable/"))
				{
					item.SetIcon(ResourceIdManager.GetId("drawable", icon.Substring(10)));
				}
				string show = Attribute(element, "showAsAction") ?? element.GetAttribute("showAsAction", "http://schemas.android.com/apk/res-auto");
				// Only always or ifRoom is kept, so withText is dropped; Android sets each flag
				// that the attribute names.
				item.SetShowAsAction(show.Contains("always") ? ShowAsAction.Always : show.Contains("ifRoom") ? ShowAsAction.IfRoom : ShowAsAction.Never);
				// Android puts a nested item's children into a SubMenu of that item; here they
				// join this menu.
				AddItems(element, menu, groupId);
			}
		}

		private static int IdOf(XmlElement element)
		{
			string id = Attribute(element, "id");
			return id != null && id.Contains("/") ? ResourceIdManager.GetId("id", id.Substring(id.IndexOf('/') + 1)) : 0;
		}

		private static string Attribute(XmlElement element, string name)
		{
			return element.HasAttribute(name, LayoutInflater.AndroidNamespace) ? element.GetAttribute(name, LayoutInflater.AndroidNamespace) : null;
		}
	}
}
