// Stand-in for the maker's technic library manager: the library is a folder of plain Lua files,
// one technic a file.
using System;
using System.IO;
using NLua;

namespace TechnicLibraryManager
{
    public enum TechnicLibraryMode
    {
        离线技术库 = 1
    }

    public class TechnicLibraryManager
    {
        private static readonly TechnicLibraryManager instance = new TechnicLibraryManager();

        public static TechnicLibraryManager GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// The library's folder.
        /// </summary>
        public string LibraryDir { get; private set; }

        /// <summary>
        /// Opens the library in the given folder; null opens the default folder under the
        /// program's own folder.
        /// </summary>
        public void Initialize(string libraryDir)
        {
            LibraryDir = libraryDir ?? Path.Combine(AppContext.BaseDirectory, "TechnicLibraryManager");
            Directory.CreateDirectory(LibraryDir);
        }

        /// <summary>
        /// Stores a technic, Lua text that defines the table TechnicLibrary_LayerParams, as a new
        /// file of the library. Text that isn't such Lua is not stored and gives false.
        /// </summary>
        public static bool InsertTechnic(string luaText, object owner)
        {
            using (Lua lua = new Lua())
            {
                lua.State.Encoding = System.Text.Encoding.UTF8;
                try
                {
                    lua.DoString(luaText, "technic");
                }
                catch (NLua.Exceptions.LuaException)
                {
                    return false;
                }
                if (!(lua["TechnicLibrary_LayerParams"] is LuaTable))
                {
                    return false;
                }
            }
            File.WriteAllText(Path.Combine(instance.LibraryDir, $"{DateTime.Now:yyyyMMddHHmmssfff}.lua"), luaText);
            return true;
        }
    }
}
