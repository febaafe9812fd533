// Stand-in for Android.Resource of Mono.Android: the framework's own resource ids, the real values
// (SimpleDropDownHighlightItem, which the framework does not publish, numbered beside them). The
// framework's list-item layouts are built by LayoutInflater: a TextView (text1), or two
// (text1, text2) for the two-line items.
namespace Android
{
	public sealed class Resource
	{
		public sealed class Attribute
		{
			public const int NumColumns = 16843032;
		}

		public sealed class Id
		{
			public const int Checkbox = 16908289;
			public const int Edit = 16908291;
			public const int Empty = 16908292;
			public const int Content = 16908290;
			public const int List = 16908298;
			public const int Summary = 16908304;
			public const int Text1 = 16908308;
			public const int Text2 = 16908309;
			public const int Title = 16908310;
			public const int Home = 16908332;
		}

		public sealed class Layout
		{
			public const int SimpleListItem1 = 17367043;
			public const int SimpleListItem2 = 17367044;
			public const int SimpleExpandableListItem1 = 17367046;
			public const int SimpleExpandableListItem2 = 17367047;
			public const int SimpleSpinnerItem = 17367048;
			public const int SimpleSpinnerDropDownItem = 17367049;
			public const int SimpleDropDownItem1Line = 17367050;
			public const int SimpleListItemSingleChoice = 17367055;
			public const int SimpleListItemMultipleChoice = 17367056;
			public const int SimpleDropDownHighlightItem = 17367090;
		}

		public sealed class Style
		{
			public const int TextAppearanceLarge = 16973890;
			public const int TextAppearanceMedium = 16973892;
			public const int TextAppearanceSmall = 16973894;
		}
	}
}
