/*
 * Serializable pair of a parameter path and its string value. Only changes to Value raise
 * PropertyChanged; Path is a plain auto-property, so bindings never see it change.
 */
using LayerParam.Annotations;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LayerParam
{
    /// <summary>
    ///     表示一个参数信息的类
    /// </summary>
    [System.Serializable]
    public class LayerParamInfo : INotifyPropertyChanged
    {
        /// <summary>
        ///     创建<see cref="LayerParamInfo" />的实例
        /// </summary>
        public LayerParamInfo()
        {
        }

        /// <summary>
        ///     创建<see cref="LayerParamInfo" />的实例
        /// </summary>
        /// <param name="path">参数路径</param>
        /// <param name="paramValue">参数值</param>
        public LayerParamInfo(string path, string paramValue)
        {
            // The setter raises PropertyChanged here, but a new object has no subscribers, so
            // nothing is notified.
            Path = path;
            Value = paramValue;
        }

        /// <summary>
        ///     获取或设置参数路径
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        ///     获取或设置参数值
        /// </summary>
        public string Value
        {
            get { return value; }
            set
            {
                // this.value is the backing field; the bare value is the incoming setter value.
                this.value = value;
                OnPropertyChanged();
            }
        }

        #region INotifyPropertyChanged

        /// <summary>
        ///     属性改变发生时调用的事件
        /// </summary>
        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     在xaml中将无参属性变为带参数属性变更通知
        /// </summary>
        /// <param name="propertyName"></param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The event's field is NonSerialized, so handlers are not serialized, and after
            // deserialization the event stays null until something subscribes again.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region field

        /// <summary>
        /// 参数值
        /// </summary>
        private string value;

        #endregion

        #endregion
    }
}
