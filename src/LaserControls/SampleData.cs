/*
 * Holds the control points and fit method of one curve and reports changes. PointList and
 * SelectedIndex raise PropertyChanged, and setting PointList or FitMethod raises
 * RepaintCurveHandler. SelectedPoint keeps SelectedIndex matched to that point's position in the
 * list.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using LayerParam.Annotations;

#endregion

namespace LaserControls
{
    public class SampleData : INotifyPropertyChanged
    {
        private ObservableCollection<Point> pointList;

        private FitMethod fitMethod = FitMethod.Linear;
        private Point selectedPoint = new Point(-1, -1);
        private int selectedIndex;

        public event Action RepaintCurveHandler;

        /// <summary>
        /// Points come from the integer pairs in adjustParam. No RepaintCurveHandler can be
        /// attached yet, so only PropertyChanged for PointList is raised. The FitMethod argument,
        /// Smooth by default, replaces the Linear field initializer.
        /// </summary>
        public SampleData(string adjustParam, FitMethod fitMethod = FitMethod.Smooth)
        {
            PointList = new ObservableCollection<Point>(new System.Collections.Generic.List<Point>().GetPointListFromParams(adjustParam));
            FitMethod = fitMethod;
        }

        public ObservableCollection<Point> PointList
        {
            get { return pointList; }
            set
            {
                pointList = value;
                OnPropertyChanged("PointList");
                RepaintCurveHandler?.Invoke();
            }
        }

        public Point SelectedPoint
        {
            get { return selectedPoint; }
            set
            {
                selectedPoint = value;
                // Exact Point equality is used, so a point that is not in the current list gives
                // -1.
                SelectedIndex = PointList.ToList().FindIndex(t => t.Equals(value));
            }
        }

        public FitMethod FitMethod
        {
            get { return fitMethod; }
            set
            {
                fitMethod = value;
                RepaintCurveHandler?.Invoke();
            }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
