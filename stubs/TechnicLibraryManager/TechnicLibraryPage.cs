// Stand-in for the maker's technic library manager: the page that picks a stored technic.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NLua;

namespace TechnicLibraryManager
{
    /// <summary>
    /// Lists the library's technics by their description and, on confirm, gives the picked one
    /// in SelectedLayerParams and raises ConfirmClick.
    /// </summary>
    public class TechnicLibraryPage : UserControl
    {
        private readonly ListBox technics = new ListBox { DisplayMemberPath = "Value", Height = 300 };

        public event RoutedEventHandler ConfirmClick;

        public TechnicLibraryPage()
        {
            var confirm = new Button { Content = "确定", Width = 75, Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Right };
            confirm.Click += Confirm_Click;
            Content = new StackPanel { Margin = new Thickness(10), Children = { technics, confirm } };
            Loaded += (s, e) => technics.ItemsSource = Directory.GetFiles(TechnicLibraryManager.GetInstance().LibraryDir, "*.lua")
                .Select(path => new KeyValuePair<string, string>(path, Describe(path))).ToList();
        }

        /// <summary>
        /// Lua that defines the global SelectedLayerParams as the picked technic's table without
        /// its TechnicInfo: the layers at 0 to n-1, the option group last.
        /// </summary>
        public string SelectedLayerParams { get; private set; }

        public bool StartFromTechnicLibrary { get; set; }

        public Window StartWindow { get; set; }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            if (!(technics.SelectedItem is KeyValuePair<string, string> technic))
            {
                return;
            }
            SelectedLayerParams = File.ReadAllText(technic.Key)
                + "\nSelectedLayerParams = TechnicLibrary_LayerParams\nSelectedLayerParams.TechnicInfo = nil\n";
            ConfirmClick?.Invoke(this, e);
        }

        /// <summary>
        /// The technic's description fields joined by '-'.
        /// </summary>
        private static string Describe(string path)
        {
            using (Lua lua = new Lua())
            {
                lua.State.Encoding = System.Text.Encoding.UTF8;
                lua.DoString(File.ReadAllText(path), "technic");
                var info = lua.GetTableDict(lua.GetTable("TechnicLibrary_LayerParams.TechnicInfo"));
                return string.Join("-", TechnicInfoPage.FieldNames.Select(name => info.TryGetValue(name, out var value) ? value : string.Empty));
            }
        }
    }
}
