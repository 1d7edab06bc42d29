namespace Bravevia.Phoenix.UI.LaserControls
{
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using Phoenix = Bravevia.Phoenix.Framework.Phoenix;

    /// <summary>
    /// Lists the technic files (.ltpx) of the technic library. Confirm gives the picked file in
    /// SelectedFilePath, raises ConfirmEvent and closes the window.
    /// </summary>
    public partial class TechnicLibraryManager : UserControl
    {
        public event RoutedEventHandler ConfirmEvent;

        public TechnicLibraryManager()
        {
            InitializeComponent();
            string path = Phoenix.G.Setting.TechnicLibraryDir + "LayerTechnics\\";
            Directory.CreateDirectory(path);
            FileList.ItemsSource = new DirectoryInfo(path).GetFiles("*.ltpx");
        }

        public string SelectedFilePath { get; private set; }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (!(FileList.SelectedItem is FileInfo file))
            {
                return;
            }
            SelectedFilePath = file.FullName;
            ConfirmEvent?.Invoke(this, e);
            Window.GetWindow(this)?.Close();
        }
    }
}
