// Stand-in for the maker's CommonControls library: the parameter text boxes, combo box, unit
// label and negating converter that the layer editor uses.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Bravevia.Laser.CommonControls
{
    /// <summary>
    /// A text box that shows and edits its Source text, two-way.
    /// </summary>
    public class MultiUnitTextBox : TextBox
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(string), typeof(MultiUnitTextBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public MultiUnitTextBox()
        {
            SetBinding(TextProperty, new Binding(nameof(Source)) { Source = this, Mode = BindingMode.TwoWay });
        }

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }

    /// <summary>
    /// A text box for a length in the system's length unit.
    /// </summary>
    public class LaserUnitTextBox : MultiUnitTextBox
    {
    }

    public class LaserComboBox : ComboBox
    {
    }

    /// <summary>
    /// Shows the system's length unit.
    /// </summary>
    public class LaserUnitLabel : Label
    {
        public LaserUnitLabel()
        {
            Content = UnitService.UnitSystem == UnitSystem.MetricSystem ? "mm" : "in";
        }
    }

    /// <summary>
    /// Turns a bool, or its "true"/"false" text, into the opposite bool, both ways. Going back to
    /// a text source it gives the text of that bool.
    /// </summary>
    public class NegateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var negated = !System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            return targetType == typeof(string) ? negated.ToString() : (object)negated;
        }
    }
}
