// Stand-in for the host program's framework: the settings the layer editor reads from it.
using System;
using System.IO;

namespace Bravevia.Phoenix.Framework
{
    public static class Phoenix
    {
        public static Global G { get; } = new Global();

        public class Global
        {
            public SettingGroup Setting { get; } = new SettingGroup();

            public BlowGroup Blow { get; } = new BlowGroup();
        }

        public class SettingGroup
        {
            /// <summary>
            /// The technic library's folder, ending in a separator.
            /// </summary>
            public string TechnicLibraryDir { get; set; } = Path.Combine(AppContext.BaseDirectory, "TechnicLibrary") + Path.DirectorySeparatorChar;
        }

        public class BlowGroup
        {
            /// <summary>
            /// 1 when the machine blows high and low pressure, otherwise it blows air, nitrogen or
            /// oxygen.
            /// </summary>
            public int BlowMode { get; set; }
        }
    }
}
