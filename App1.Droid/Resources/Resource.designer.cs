// Written by hand as the Xamarin.Android build would generate it from Resources/ (that build does not
// run here), with the ids numbered as aapt numbers them.

namespace App1.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int iconAdd = 0x7f020000;
            public const int iconCamera = 0x7f020001;
            public const int iconGallery = 0x7f020002;
            public const int iconSettings = 0x7f020003;
            public const int iconShare = 0x7f020004;
            public const int logo = 0x7f020005;
            public const int navbutton_active = 0x7f020006;
            public const int navbutton_left_inactive = 0x7f020007;
            public const int navbutton_right_inactive = 0x7f020008;
            public const int photoTemplate = 0x7f020009;
        }

        public partial class Id
        {
            public const int sliding_tabs = 0x7f050000;
            public const int toolbar = 0x7f050001;
        }

        public partial class Layout
        {
            public const int Tabbar = 0x7f030000;
            public const int Toolbar = 0x7f030001;
        }

        public partial class Mipmap
        {
            public const int icon = 0x7f040000;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f060000;
            public const int MainTheme_Base = 0x7f060001;
        }
    }
}
