/*
 * Strips banned characters from a TextBox as the user types. The constructor fills a character set
 * from the default BanLuaCharacter list, and the property-changed callback rebuilds it whenever
 * the property is set. On attach, the behavior hooks TextChanged, which filters the text and
 * restores the caret. It also hooks Loaded, which in turn hooks the host window's Closed event, so
 * closing the window detaches the behavior and unhooks TextChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Bravevia.Laser.CommonControls;

namespace LayerParam
{
    public class BanLuaCharacterBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Each change runs OnPropertyValueChanged, so charsDict is rebuilt from the new value.
        /// </summary>
        public static readonly DependencyProperty BanLuaCharacterProperty =
            DependencyProperty.Register("BanLuaCharacter", typeof(string), typeof(BanLuaCharacterBehavior), new PropertyMetadata(DEFAULT_VAL, OnPropertyValueChanged));

        /// <summary>
        /// Used only as a set: lookups use ContainsKey and the bool values are never read.
        /// </summary>
        private Dictionary<char, bool> charsDict = new Dictionary<char, bool>();
        private const string DEFAULT_VAL = "\\:*/?\"<>|-[]";

        public string BanLuaCharacter
        {
            get { return (string)GetValue(BanLuaCharacterProperty); }
            set { SetValue(BanLuaCharacterProperty, value); }
        }

        public BanLuaCharacterBehavior()
        {
            UpdateCharsDict();
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.Loaded += AssociatedObject_Loaded;
            this.AssociatedObject.TextChanged += AssociatedObject_TextChanged;

            ToolTipService.SetShowDuration(this.AssociatedObject, 3000);
            // The tooltip text is built once here, so a later change to BanLuaCharacter updates
            // the filter but not the tooltip.
            AssociatedObject.ToolTip = Localizer.LS("UI.Controls.LuaCharacterToolTip", "禁用字符：") + "\n" + BanLuaCharacter;
        }

        void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooked after the first Loaded so a later Loaded does not subscribe to Closed a
            // second time.
            this.AssociatedObject.Loaded -= AssociatedObject_Loaded;
            Window.GetWindow(this.AssociatedObject).Closed += OnWindowClosed;
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.TextChanged -= AssociatedObject_TextChanged;
            base.OnDetaching();
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            Window.GetWindow(this.AssociatedObject).Closed -= OnWindowClosed;
            this.Detach();
        }

        void AssociatedObject_TextChanged(object sender, TextChangedEventArgs e)
        {
            var str = this.AssociatedObject.Text;
            // Empty or whitespace-only text is left as is, including whitespace control characters
            // such as tabs.
            if (string.IsNullOrWhiteSpace(str))
            {
                return;
            }

            var start = this.AssociatedObject.SelectionStart;

            // Counts removed characters at or before the caret index, so the caret can be moved
            // left by that many. For example, "ab*c" with the caret at 3 loses '*' at index 2,
            // giving "abc" with the caret at 2.
            int moveCount = 0;
            var sb = new StringBuilder(str.Length);
            var chars = str.ToCharArray();
            for (int i = 0; i < chars.Length; ++i)
            {
                // A character is kept only if it is not in the banned set and is not a control
                // character (below 32, or 127).
                if (!charsDict.ContainsKey(chars[i]) && (chars[i] >= 32 && chars[i] != 127))
                {
                    sb.Append(chars[i]);
                }
                else
                {
                    if (i <= start)
                    {
                        moveCount++;
                    }
                }
            }

            var newStr = sb.ToString();
            if (newStr != str)
            {
                // The handler is unhooked around the assignment so that setting Text does not
                // re-enter it.
                this.AssociatedObject.TextChanged -= AssociatedObject_TextChanged;
                this.AssociatedObject.Text = newStr;
                this.AssociatedObject.TextChanged += AssociatedObject_TextChanged;

                // Clamped to the range 0 through the new length, so the caret index stays inside
                // the filtered text.
                this.AssociatedObject.SelectionStart = Math.Min(Math.Max(start - moveCount, 0), newStr.Length);
            }
        }

        private static void OnPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BanLuaCharacterBehavior).UpdateCharsDict();
        }

        private void UpdateCharsDict()
        {
            charsDict.Clear();
            var str = this.BanLuaCharacter;
            for (int i = 0; i < str.Length; ++i)
            {
                var ch = str[i];
                charsDict[ch] = true;
            }
        }
    }
}
