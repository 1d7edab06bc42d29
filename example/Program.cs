// The example host: it does the host program's part, opening the layer parameter editor on a
// parameter script and writing the edited parameters when the user presses OK.
using System;
using System.IO;
using System.Windows;
using LayerParam;
using Phoenix = Bravevia.Phoenix.Framework.Phoenix;

namespace Example
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            string dir = AppContext.BaseDirectory;
            ConfigParam.LayerParamIniFilePath = Path.Combine(dir, "LayerParam.ini");
            ConfigParam.LayerTechicIniFilePath = Path.Combine(dir, "LayerTechnicDialog.ini");
            Phoenix.G.Setting.TechnicLibraryDir = Path.Combine(dir, "ExampleTechnicLibrary") + Path.DirectorySeparatorChar;

            // The application comes first: the editor's dialogs use Application.Current and its
            // main window.
            new Application();
            var editor = new LayerParamUserControl(File.ReadAllText(Path.Combine(dir, "HostParams.lua")));
            var window = new Window { Title = editor.ConfigParam.DialogTitle, Content = editor, Width = 1100, Height = 750 };
            editor.OnOk += (sender, e) =>
            {
                File.WriteAllText(Path.Combine(dir, "OutLayerParams.lua"),
                    $"ModifyFlags = {editor.ModifyFlags}\r\nLayerParams = {{{editor.OutLayerParams}}}\r\n");
                window.Close();
            };
            window.ShowDialog();
        }
    }
}
