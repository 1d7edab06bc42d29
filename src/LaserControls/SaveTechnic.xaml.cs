namespace Bravevia.Phoenix.UI.LaserControls
{
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Bravevia.Laser.CommonControls;
    using Phoenix = Bravevia.Phoenix.Framework.Phoenix;

    /// <summary>
    /// Edits a technic's eight remark fields and, while the file-name row shows, the name of the
    /// technic file. Save raises SaveFileEvent and closes the window.
    /// </summary>
    public partial class SaveTechnic : UserControl
    {
        private string technicRemarks = string.Empty;

        public event RoutedEventHandler SaveFileEvent;

        public SaveTechnic()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The remark fields joined by ':' in the order of LayerParamUserControl.remarkFields:
        /// material, jet, jet size, laser power, gas, material thickness, cut type, user define.
        /// </summary>
        public string TechnicRemarks
        {
            get { return technicRemarks; }
            set
            {
                technicRemarks = value;
                var values = value.Split(':');
                var boxes = RemarkBoxes;
                for (int i = 0; i < boxes.Length; i++)
                {
                    boxes[i].Text = i < values.Length ? values[i] : string.Empty;
                }
            }
        }

        /// <summary>
        /// The description built on save: laser power, material, thickness, cut type, gas, jet and
        /// jet size joined by '-', then the user text when there is one.
        /// </summary>
        public string Remark { get; private set; }

        public string FileSaveName => TbFileSaveName.Text;

        public bool GridFileNameVisible
        {
            get { return GridFileName.Visibility == Visibility.Visible; }
            set { GridFileName.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// The folder technic files are saved in, ending in a separator.
        /// </summary>
        public string TechnicLibraryPath => Phoenix.G.Setting.TechnicLibraryDir + "LayerTechnics\\";

        private TextBox[] RemarkBoxes => new[] { TbMaterial, TbJet, TbJetSize, TbLaserPower, TbGas, TbMaterialThickness, TbCutType, TbUserDefine };

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // ':' separates the remark fields.
            if (RemarkBoxes.Any(t => t.Text.Contains(":")))
            {
                CustomMessageBox.ShowOK(Localizer.LS("Lua.InvalidColon", "存在非法字符':'，请修改文本！"), "Error", Localizer.LS("UI.Yes", "是"));
                return;
            }
            TechnicRemarks = string.Join(":", RemarkBoxes.Select(t => t.Text));
            Remark = string.Join("-", TbLaserPower.Text, TbMaterial.Text, TbMaterialThickness.Text, TbCutType.Text, TbGas.Text, TbJet.Text, TbJetSize.Text);
            if (!string.IsNullOrEmpty(TbUserDefine.Text))
            {
                Remark += "-" + TbUserDefine.Text;
            }
            if (GridFileNameVisible)
            {
                Directory.CreateDirectory(TechnicLibraryPath);
            }
            SaveFileEvent?.Invoke(this, e);
            Window.GetWindow(this)?.Close();
        }
    }
}
