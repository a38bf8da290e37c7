#pragma warning disable 1591

namespace CalraRen.Droid {
    public partial class Resource {
        
        public partial class Drawable {
            
            // aapt resource value: 0x7f020000
            public const int blue_icon_2 = 2130837504;
            
            // aapt resource value: 0x7f020001
            public const int icon = 2130837505;
            
            // aapt resource value: 0x7f020002
            public const int logo = 2130837506;
            
            // aapt resource value: 0x7f020003
            public const int map_pin = 2130837507;
            
            // aapt resource value: 0x7f020004
            public const int map_search = 2130837508;
            
            static Drawable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Drawable() {
            }
        }
        
        public partial class Layout {
            
            // aapt resource value: 0x7f030000
            public const int Tabbar = 2130903040;
            
            // aapt resource value: 0x7f030001
            public const int Toolbar = 2130903041;
            
            static Layout() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Layout() {
            }
        }
        
        public partial class Style {
            
            // aapt resource value: 0x7f040000
            public const int MainTheme = 2130968576;
            
            // aapt resource value: 0x7f040001
            public const int SplashTheme = 2130968577;
        }
    }
}
#pragma warning restore 1591
