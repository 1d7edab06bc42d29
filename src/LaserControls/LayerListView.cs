namespace LaserControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;
    using System.Collections.ObjectModel;

    /// <summary>
    /// LayerListView
    /// </summary>
    /// <seealso cref="System.Windows.Controls.ListBox" />
    public class LayerListView : ListBox
    {
        #region Dependency Properties

        /// <summary>
        /// Source: 数据源
        /// </summary>
		public static readonly DependencyProperty SourceProperty =
		    DependencyProperty.Register("Source", typeof(string), typeof(LayerListView));

        /// <summary>
        /// 图层颜色
        /// </summary>
        public static readonly DependencyProperty ColorsProperty =
            DependencyProperty.Register("Colors", typeof(string[]), typeof(LayerListView));

        /// <summary>
        /// 是否显示隐藏图层
        /// </summary>
		public static readonly DependencyProperty ShowAllProperty =
		    DependencyProperty.Register("ShowAll", typeof(bool), typeof(LayerListView), new PropertyMetadata(false,OnShowAllPropertyValueChanged));


        #endregion

        #region Fields

        /// <summary>
        /// 图层个数
        /// </summary>
        private int layerCount = 7;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LayerListView" /> class.
        /// </summary>
        public LayerListView()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// 图层个数
        /// </summary>
        public int LayerCount
        {
            // Copied into the shared model only once, in OnInitialized. Setting it later doesn't
            // change how many layers are parsed.
            get { return layerCount; }
            set { layerCount = value; }
        }

        /// <summary>
        /// Gets the index of the cur layer.
        /// </summary>
        public int CurLayerIndex
        {
            get
            {
                // Returns the Index of the selected layer rather than its row, so hidden layers
                // don't shift it. Returns -1 when the list is empty or nothing is selected.
                var dataList = GetList();
                if (dataList.Count <= 0 || this.SelectedIndex < 0)
                {
                    return -1;
                }

                return dataList[this.SelectedIndex].Index;
            }
        }
        /// <summary>
        /// 实现绑定到LayerListControl中
        /// </summary>
        public string Source
        {
            get { return (string)this.GetValue(SourceProperty); }
            set { this.SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// 图层颜色
        /// </summary>
        public string[] Colors
        {
            get { return (string[])this.GetValue(ColorsProperty); }
            set { this.SetValue(ColorsProperty, value); }
        }

        /// <summary>
        /// 是否显示所有图层
        /// </summary>
		public bool ShowAll
        {
            get { return (bool)this.GetValue(ShowAllProperty); }
            set { this.SetValue(ShowAllProperty, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == SourceProperty)
            {
                // Every new Source reparses the script; Refresh ignores blank values.
                if (e.OldValue != e.NewValue)
                {
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="E:Initialized" /> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized" /> is set to <see langword="true" /> internally.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.RoutedEventArgs" /> that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // LayerCount must reach the model before Source, because assigning Source parses at
            // once.
            LayerListBoxModelView.Instance.LayerCount = LayerCount;
            if (!string.IsNullOrWhiteSpace(Source))
            {
                LayerListBoxModelView.Instance.Source = Source; //赋值图层列表
                RefreshList();
            }

            if (this.IsInitialized)
            {
                this.Focus();
            }
            
            SelectionMode = SelectionMode.Single;
            this.Unloaded += (s, evt) =>
                {
                    // Unloading discards the shared model. The next access through GetList builds
                    // a new, empty one.
                    LayerListBoxModelView.Instance = null;
                };
        }

        /// <summary>
        /// 刷新文件名 并且刷新数据
        /// </summary>
        public void Refresh()
        {
            if (!string.IsNullOrWhiteSpace(Source))
            {
                var index = this.CurLayerIndex;
                LayerListBoxModelView.Instance.Colors = Colors; //赋值颜色列表
                LayerListBoxModelView.Instance.Source = Source; //赋值图层列表
                RefreshList(index);
            }
        }


        /// <summary>
        /// 设置数据
        /// </summary>
        private void RefreshList(int? selectedLayerIndex = null)
        {
            // The selected layer's Index is read before the list is reset, or given by Refresh,
            // which reads it before the script is parsed again. Afterwards the row holding that
            // Index is selected again, or the first row if it is gone. ShowAll is pushed to the
            // model before the list is read, so the rows follow the current setting.
            var index = selectedLayerIndex ?? this.CurLayerIndex;

            // Reset Binding.
            LayerListBoxModelView.Instance.ShowAll = ShowAll;
            // Assigning the same collection again would not count as a change, so ItemsSource is
            // cleared first to make the ListBox rebuild its items.
            this.ItemsSource = null;
            var list = GetList();
            this.ItemsSource = list;

            if (list.Count == 0)
            {
                return;
            }

            int selectIndex = 0;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Index == index)
                {
                    selectIndex = i;
                    break;
                }
            }
            this.SelectedIndex = selectIndex;
        }

        /// <summary>
        /// 获取model的数据的引用
        /// </summary>
        public ObservableCollection<Layer> GetList()
        {
            return LayerListBoxModelView.Instance.DataList;
        }

        /// <summary>
        /// Called when [show all property value changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        static void OnShowAllPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(d))
            {
                return;
            }

            if (object.Equals(e.NewValue, e.OldValue))
            {
                return;
            }

            LayerListView obj = d as LayerListView;
            // Before initialization nothing is refreshed here. OnInitialized's RefreshList picks
            // up ShowAll then, if Source is set.
            if(obj.IsInitialized)
            {
                obj.RefreshList();
            }
        }

        #endregion
    }
}
