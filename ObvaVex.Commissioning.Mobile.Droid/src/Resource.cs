/*
 * Hard-coded resource ids for the attributes, drawables, view id and style the code names, grouped
 * into nested partial classes by kind of resource, plus a styleable array that lists the custom
 * font attribute.
 */
#pragma warning disable 1591

namespace ObvaVex.Commissioning.Mobile.Droid
{
    /// <summary>
    /// The resource ids the code uses that Resource.Designer.cs does not hold (it was generated before
    /// they were added).
    /// </summary>
    public partial class Resource
    {
        public partial class Attribute
        {
            public const int actionOverflowMenuStyle = 0x7f010000;
            public const int appIcon = 0x7f010001;
            public const int customFont = 0x7f010002;
        }

        public partial class Drawable
        {
            public const int ic_entry_cursor = 0x7f020000;
            public const int ic_nav_disconnect = 0x7f020001;
        }

        public partial class Id
        {
            public const int toolbar = 0x7f030000;
        }

        public partial class Style
        {
            public const int ContextMenuStyle = 0x7f040000;
        }

        public partial class Styleable
        {
            /// <summary>
            /// Holds only the customFont attribute id, so that attribute sits at index 0 of the
            /// array, which is the index the constant below records.
            /// </summary>
            public static int[] CustomFonts = new int[] { Attribute.customFont };

            public const int CustomFonts_customFont = 0;
        }
    }
}
#pragma warning restore 1591
