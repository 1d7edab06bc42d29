namespace LaserControls
{
    using Bravevia.Laser.CommonControls;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.ComponentModel;

    /// <summary>
    /// LayerEditTextBlock.xaml 的交互逻辑
    /// </summary>
    public partial class LayerEditTextBlock : UserControl
    {
        #region DependencyProperties

        /// <summary>
        /// 索引
        /// </summary>
        public static readonly DependencyProperty IndexProperty =
            DependencyProperty.Register("Index", typeof(int), typeof(LayerEditTextBlock));

        /// <summary>
        /// 文本
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(LayerEditTextBlock),
            new PropertyMetadata(null, new PropertyChangedCallback(OnTextPropertyValueChanged)));

        /// <summary>
        /// 双击是否有效
        /// </summary>
        public static readonly DependencyProperty DoubleClickEffectiveProperty =
            DependencyProperty.Register("DoubleClickEffective", typeof(bool), typeof(LayerEditTextBlock), new PropertyMetadata(DefaultDoubleClickEffective));

        #endregion

        #region Fields

        private const bool DefaultDoubleClickEffective = true;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LayerEditTextBlock" /> class.
        /// </summary>
        public LayerEditTextBlock()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// 索引
        /// </summary>
        public int Index
        {
            get { return (int)this.GetValue(IndexProperty); }
            set { this.SetValue(IndexProperty, value); }
        }

        /// <summary>
        /// 显示文本
        /// </summary>
        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Rejects an empty name, or one longer than 50 characters, by showing an error box and
        /// writing the old value back. The write-back re-enters this callback with the old value as
        /// the new one, so the old value goes through the same checks. Null, the default, is taken as
        /// it is.
        /// </summary>
        static void OnTextPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // In the designer no message box is shown and no value is restored.
            if (DesignerProperties.GetIsInDesignMode(d))
            {
                return;
            }

            if (e.NewValue == null || object.Equals(e.NewValue, e.OldValue))
            {
                return;
            }


            LayerEditTextBlock obj = d as LayerEditTextBlock;
            if (string.IsNullOrEmpty(e.NewValue.ToString()))
            {
                CustomMessageBox.ShowOK(Localizer.LS("UI.LayerNameUnlegal", "图层名含有空格或非法字符，请重新输入！"), "", Localizer.LS("UI.Sure", "确定"), "Error");
                obj.Text = (string)e.OldValue;
                return;
            }
            // The limit is inclusive: 50 characters are accepted, 51 are rejected.
            if (e.NewValue.ToString().Length > 50)
            {
                CustomMessageBox.ShowOK(Localizer.LS("UI.LayerNameTooLong", "图层名不能超过50个字符，请重新输入！"), "", Localizer.LS("UI.Sure", "确定"), "Error");
                obj.Text = (string)e.OldValue;
            }
        }

        /// <summary>
        /// 双击是否有效
        /// </summary>
        public bool DoubleClickEffective
        {
            get { return (bool)this.GetValue(DoubleClickEffectiveProperty); }
            set { this.SetValue(DoubleClickEffectiveProperty, value); }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Controls.Control.MouseDoubleClick"/>
        /// event.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/>
        /// that contains the event data.</param>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (!DoubleClickEffective)
            {
                return;
            }

            // Edit mode is entered only once. A second double click while editing leaves the typed
            // text as it is.
            if(tbox.Visibility!=Visibility.Visible)
            {
                this.tblock.Visibility = Visibility.Collapsed;
                this.tbox.Visibility = Visibility.Visible;
                this.tbox.Text = this.Text;
                // Focus and selection are queued rather than done here. The text box was collapsed
                // until this handler ran, and a collapsed element can't take keyboard focus.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.tbox.Focus();
                    this.tbox.SelectAll();
                }), System.Windows.Threading.DispatcherPriority.Render);
            }
        }

        #endregion

        /// <summary>
        /// Commits through the Text property, so the empty and length checks apply. A rejected name
        /// is replaced by the previous one.
        /// </summary>
        private void TextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            this.Text = this.tbox.Text;
            this.tblock.Visibility = Visibility.Visible;
            this.tbox.Visibility = Visibility.Collapsed;
        }

        private void TextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e == null)
                return;
            if (e.Key == Key.Return)
            {
                // Enter commits the same way as leaving the box. Other keys go on to the text box
                // unchanged.
                this.TextBoxLostFocus(sender, null);
            }
        }
    }
}
