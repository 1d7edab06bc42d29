/*
 * Holds the parameter string and the punch and focus compensation settings that a block is bound
 * to. Every change is announced through PropertyChanged so that bound views refresh. The four
 * punch mode flags (none, one, two and three levels) are separate fields. Setting one of them to
 * true rewrites the per-level flags FirstPunchEnable, SecondPunchEnable and ThirdPunchEnable to
 * match that mode, while setting a mode to false leaves them unchanged. Setting one mode does not
 * clear the other modes. PunchEnable is computed from NoPunchEnable and is notified only from that
 * setter.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LayerParam.Annotations;

namespace LayerParam
{
    /// <summary>
    ///     Block绑定的参数
    /// </summary>
    public class BindingParam : INotifyPropertyChanged
    {
        /// <summary>
        ///     参数
        /// </summary>
        private string layerParams;

        /// <summary>
        ///     参数
        /// </summary>
        public string LayerParams
        {
            get { return layerParams; }
            set
            {
                layerParams = value;
                // Each setter in this class stores the value without checks and raises the
                // notification even when the new value equals the old one.
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     打孔参数访问
        /// </summary>
        public bool PunchEnable => !NoPunchEnable;

        /// <summary>
        ///     不打孔参数访问
        /// </summary>
        public bool NoPunchEnable
        {
            get { return noPunchEnable; }
            set
            {
                // Choosing no punching turns off all three level flags. Setting this to false
                // changes only this flag and PunchEnable, so the level flags keep whatever an
                // earlier mode set.
                if (value)
                {
                    FirstPunchEnable = false;
                    SecondPunchEnable = false;
                    ThirdPunchEnable = false;
                }

                // The level flags are updated before this field, so their notifications reach
                // listeners first, then NoPunchEnable, then PunchEnable.
                noPunchEnable = value;
                OnPropertyChanged();
                // PunchEnable has no setter or field of its own, so a binding on it learns of a
                // change only through this call. Without it, a view would keep showing the old
                // value.
                OnPropertyChanged(nameof(PunchEnable));
            }
        }

        /// <summary>
        ///     一次打孔参数访问
        /// </summary>
        public bool OneLevelEnable
        {
            get { return oneLevelEnable; }
            set
            {
                // In one-level mode only the first level flag is on. For example, after
                // TwoLevelEnable was set true, setting this true turns SecondPunchEnable off
                // again, but TwoLevelEnable itself stays true.
                if (value)
                {
                    FirstPunchEnable = true;
                    SecondPunchEnable = false;
                    ThirdPunchEnable = false;
                }

                oneLevelEnable = value;
                // This setter touches neither NoPunchEnable nor PunchEnable, so it raises no
                // notification for them; the same holds for the two- and three-level setters.
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     二次打孔参数访问
        /// </summary>
        public bool TwoLevelEnable
        {
            get { return twoLevelEnable; }
            set
            {
                // Two-level mode turns on the first and second level flags and clears the third.
                if (value)
                {
                    FirstPunchEnable = true;
                    SecondPunchEnable = true;
                    ThirdPunchEnable = false;
                }

                twoLevelEnable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     三次打孔参数访问
        /// </summary>
        public bool ThreeLevelEnable
        {
            get { return threeLevelEnable; }
            set
            {
                // Three-level mode turns on all three level flags.
                if (value)
                {
                    FirstPunchEnable = true;
                    SecondPunchEnable = true;
                    ThirdPunchEnable = true;
                }

                threeLevelEnable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 一次打孔参数可用性
        /// </summary>
        public bool FirstPunchEnable
        {
            get { return firstPunchEnable; }
            set
            {
                // Setting this directly changes only this flag, and the next mode selection
                // overwrites it.
                firstPunchEnable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 二次打孔参数可用性
        /// </summary>
        public bool SecondPunchEnable
        {
            get { return secondPunchEnable; }
            set
            {
                secondPunchEnable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 三次打孔参数可用性
        /// </summary>
        public bool ThirdPunchEnable
        {
            get { return thirdPunchEnable; }
            set
            {
                thirdPunchEnable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 焦点补偿可用性
        /// </summary>
        public bool FocusControlEnable
        {
            get { return focusControlEnable; }
            set
            {
                // This is a plain switch; it does not touch the two limits below.
                focusControlEnable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 焦点补偿上限
        /// </summary>
        public double FocusControlUpperLimit
        {
            get { return focusControlUpperLimit; }
            set
            {
                // The upper limit starts at 100.0 and the lower at -100.0. Each setter stores any
                // double without comparing it to the other limit, so the caller must keep lower
                // below upper.
                focusControlUpperLimit = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 焦点补偿下限
        /// </summary>
        public double FocusControlLowerLimit
        {
            get { return focusControlLowerLimit; }
            set
            {
                focusControlLowerLimit = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     属性值改变通知
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     在xaml中将无参属性变为带参数属性变更通知
        /// </summary>
        /// <param name="propertyName"></param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the calling property's name when a setter calls without
            // arguments. The ?. skips the call when there are no subscribers, so setters work
            // before any binding exists.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 不打孔可用性字段
        /// </summary>
        private bool noPunchEnable;
        /// <summary>
        /// 一次打孔可用性
        /// </summary>
        private bool oneLevelEnable;
        /// <summary>
        /// 二次打孔可用性
        /// </summary>
        private bool twoLevelEnable;
        /// <summary>
        /// 三次打孔可用性
        /// </summary>
        private bool threeLevelEnable;
        /// <summary>
        /// 一次打孔参数可用性
        /// </summary>
        private bool firstPunchEnable;
        /// <summary>
        /// 二次打孔参数可用性
        /// </summary>
        private bool secondPunchEnable;
        /// <summary>
        ///     三次打孔参数可用性
        /// </summary>
        private bool thirdPunchEnable;
        /// <summary>
        /// 焦点补偿可用性
        /// </summary>
        private bool focusControlEnable;
        /// <summary>
        /// 焦点补偿上限
        /// </summary>
        private double focusControlUpperLimit = 100.0;
        /// <summary>
        /// 焦点补偿下限
        /// </summary>
        private double focusControlLowerLimit = -100.0;


    }
}
