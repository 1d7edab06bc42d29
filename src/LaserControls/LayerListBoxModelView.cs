/*
 * Keeps one shared layer list for the list views to bind to. Setting Source runs the Lua script
 * and rebuilds the layers, and ShowAll filters them. Parsing fills two collections: allDataList
 * with every layer read and DataList with the rows shown. UpdateDataList rebuilds DataList from
 * allDataList without running the script again. Colors and LayerCount must be set before Source,
 * because parsing indexes Colors by layer and loops LayerCount times. Assigning Instance drops the
 * shared object, and the next read creates a new one with LayerCount back at 7.
 */
namespace LaserControls
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using NLua;
    using Bravevia.Laser.CommonControls;

    /// <summary>
    /// The layer list of the Source script, shared by every LayerListView.
    /// </summary>
    public class LayerListBoxModelView : INotifyPropertyChanged , IDisposable
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LayerListBoxModelView" /> class.
        /// </summary>
        private LayerListBoxModelView()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The same collection is cleared and refilled in place by GetLayerList and UpdateDataList,
        /// so a view bound to it sees each change. Assigning a new collection here makes the model
        /// fill that one instead.
        /// </summary>
        public ObservableCollection<Layer> DataList
        {
            get
            {
                return dataList;
            }
            set
            {
                dataList = value;
            }
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static LayerListBoxModelView Instance
        {
            // Created on first read. Every caller, and every LayerListView, shares this one
            // instance until it is reset.
            get
            {
                if (instance == null)
                {
                    instance = new LayerListBoxModelView();
                }

                return instance;
            }
            set
            {
                // Any assigned value is ignored, even a non-null one. The field is cleared so the
                // next get builds a fresh, empty model.
                instance = null;
            }
        }

        /// <summary>
        /// 实现绑定到LayerListControl中
        /// </summary>
        public string Source
        {
            get
            {
                return source;
            }
            set
            {
                // A null or blank script is ignored, and the current lists stay as they are.
                if (string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                source = value;
                // Runs the script and rebuilds both lists, even when the same text is assigned
                // again.
                GetLayerList();
            }
        }

        /// <summary>
        /// Source代表的lua脚本中的图层数量
        /// </summary>
        public int LayerCount { get => layerCount; set => layerCount = value; }

        /// <summary>
        /// 是否显示所有图层
        /// </summary>
        public bool ShowAll
        {
            get { return showAll; }
            set
            {
                // A repeated value skips the rebuild. This also means that turning ShowAll on and
                // off again restores the visibility flags set here.
                if (showAll == value)
                {
                    return;
                }

                showAll = value;
                UpdateDataList();
            }
        }

        /// <summary>
        /// 图层颜色
        /// </summary>
        public string[] Colors { get; set; }

        #endregion

        #region Fields

        private static LayerListBoxModelView instance;
        private bool showAll;
        private ObservableCollection<Layer> dataList = new ObservableCollection<Layer>();
        private ObservableCollection<Layer> allDataList = new ObservableCollection<Layer>();
        private string source = string.Empty;
        /// <summary>
        /// Number of numbered layer tables read when the script has no SingleParams entry.
        /// </summary>
        private int layerCount = 7;
        #endregion

        #region Methods

        private void GetLayerList()
        {
            // Both lists are emptied before parsing, so a script that fails partway leaves only
            // the layers added before the failure.
            allDataList.Clear();
            dataList.Clear();
            if (string.IsNullOrEmpty(source))
            {
                return;
            }
            using Lua lua = new Lua();
            // Each parse uses a new Lua state with UTF-8 strings; the using declaration disposes
            // it when the method returns.
            lua.State.Encoding = System.Text.Encoding.UTF8;
            lua.DoString(source, "chunk");
            var layerParamList = lua.GetTable("Params.LayerParams");
            var singleLayerParams = layerParamList["SingleParams"];

            // When the script defines SingleParams, it produces exactly one layer and the numbered
            // tables are not read.
            if (singleLayerParams != null)
            {
                string layerName = lua.GetString("Params.LayerParams.SingleParams.Name");
                int layerIndex = 0;
                // A missing or non-numeric Index leaves layerIndex at 0, so Colors[0] is used.
                int.TryParse(lua.GetString("Params.LayerParams.SingleParams.Index"), out layerIndex);
                int color = 0;
                // The color entry must parse as an int; for example "255" gives 255, while "red"
                // throws.
                if (!int.TryParse(Colors[layerIndex], out color))
                {
                    throw new Exception("LaserControls-Layer:Invalid Value Of The Key: Color");
                }
                Layer layer = new Layer(layerName, color, 0, true);
                allDataList.Add(layer);
                dataList.Add(layer);
            }
            else
            {
                // The numbered tables are read by the integer keys 0 to LayerCount-1. With the
                // default 7, that is keys 0 to 6.
                for (int i = 0; i < LayerCount; i++)
                {
                    // A missing or non-table entry at any of these keys stops the parse with an
                    // exception.
                    var layerParamTable = layerParamList[i];
                    if (!(layerParamTable is LuaTable))
                    {
                        throw new Exception(string.Format("LaserControls: LayerParamList[{0}] Is Not A Valid Lua Table", i));
                    }

                    // Colors is indexed by the loop position, so it needs at least LayerCount
                    // entries.
                    Layer layer = new Layer(showAll, Colors[i], layerParamTable);

                    allDataList.Add(layer);

                    (layerParamTable as LuaBase)?.Dispose();
                    // Every layer goes into allDataList, but only those marked IsUsed appear until
                    // ShowAll is switched on.
                    if (layer.IsUsed)
                    {
                        dataList.Add(layer);
                    }
                }
            }
        }

        private void UpdateDataList()
        {
            // Rebuilds the shown rows from the stored layers without running the script again.
            dataList.Clear();
            if (showAll)
            {
                foreach (Layer layer in allDataList)
                {
                    layer.IsVisible = true;
                    dataList.Add(layer);
                }
            }
            else
            {
                foreach (Layer layer in allDataList)
                {
                    // With ShowAll off, unused layers are both hidden and left out of DataList.
                    layer.IsVisible = layer.IsUsed;
                    if (layer.IsUsed)
                    {
                        dataList.Add(layer);
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the <see cref="E:PropertyChanged"/> event.
        /// </summary>
        /// <param name="name">The name.</param>
        private void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion


        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // A second Dispose call returns here.
            if (isDisposed)
            {
                return;
            }

            isDisposed = true;
        }

        private bool isDisposed;


        #endregion
    }
}
