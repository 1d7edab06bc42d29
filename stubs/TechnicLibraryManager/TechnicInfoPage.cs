// Stand-in for the maker's technic library manager: the page that edits a technic's description.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TechnicLibraryManager
{
    /// <summary>
    /// A text box for each description field and a confirm button that raises ConfirmClick.
    /// </summary>
    public class TechnicInfoPage : UserControl
    {
        internal static readonly string[] FieldNames = { "LaserPower", "Material", "MaterialThickness", "ProcessType", "CutGas", "JetType", "JetDiameter", "Remark" };

        private readonly Dictionary<string, TextBox> boxes = new Dictionary<string, TextBox>();

        public event RoutedEventHandler ConfirmClick;

        public TechnicInfoPage()
        {
            var panel = new StackPanel { Margin = new Thickness(10) };
            foreach (var name in FieldNames)
            {
                boxes[name] = new TextBox { Margin = new Thickness(4) };
                panel.Children.Add(new Label { Content = name });
                panel.Children.Add(boxes[name]);
            }
            var confirm = new Button { Content = "确定", Width = 75, Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Right };
            confirm.Click += (s, e) => ConfirmClick?.Invoke(this, e);
            panel.Children.Add(confirm);
            Content = panel;
        }

        /// <summary>
        /// "Key=Value;" pairs that fill the text boxes; keys are compared trimmed.
        /// </summary>
        public string TechnicInfo
        {
            set
            {
                foreach (var pair in value.Split(';', StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = pair.Split('=', 2);
                    if (parts.Length == 2 && boxes.TryGetValue(parts[0].Trim(), out var box))
                    {
                        box.Text = parts[1];
                    }
                }
            }
        }

        public int TriggerAction { get; set; }

        public int RefreshRandomNumber { get; set; }

        public string LaserPower => boxes["LaserPower"].Text;

        public string Material => boxes["Material"].Text;

        public string MaterialThickness => boxes["MaterialThickness"].Text;

        public string ProcessType => boxes["ProcessType"].Text;

        public string CutGas => boxes["CutGas"].Text;

        public string JetType => boxes["JetType"].Text;

        public string JetDiameter => boxes["JetDiameter"].Text;

        public string Remark => boxes["Remark"].Text;
    }
}
