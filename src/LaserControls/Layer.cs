/*
 * Describes one layer, built either from a Lua table plus a colour string or from plain values.
 * The table constructor reads the Index, Name and IsUsed keys and throws an Exception when any of
 * them, or the colour, is missing or fails to parse. It then sets visibility from showAll and
 * IsUsed.
 */
#region using

using System;
using System.Collections.Generic;
using NLua;

#endregion

// ReSharper disable PossibleNullReferenceException
namespace LaserControls
{
    public class Layer
    {
        /// <summary>
        /// Seven display names indexed by Index; the table's own Name is only checked for presence
        /// and is replaced by the entry here.
        /// </summary>
        private readonly string[] layerNames =
        {
            Bravevia.Laser.CommonControls.Localizer.LS("LayerName.BigGraphics", "大图形"),
            Bravevia.Laser.CommonControls.Localizer.LS("LayerName.MediumGraphics", "中图形"),
            Bravevia.Laser.CommonControls.Localizer.LS("LayerName.SmallGraphics", "小图形"),
            "L1", "L2", "L3", Bravevia.Laser.CommonControls.Localizer.LS("LayerName.Mark", "打标")
        };

        public int Index { get; private set; }
        public string Name { get; set; }
        public int Color { get; private set; }

        public bool IsUsed { get; private set; }
        public bool IsVisible { get; set; }

        public Layer(bool showAll, string colorItem, object itemTable)
        {
            var table = (LuaTable) itemTable;
            object index = null;
            object name = null;
            object isUsed = null;

            foreach (KeyValuePair<object, object> pair in table)
            {
                if (pair.Key.ToString() == "Index")
                    index = pair.Value;
                else if (pair.Key.ToString() == "Name")
                    name = pair.Value;
                else if (pair.Key.ToString() == "IsUsed")
                    isUsed = pair.Value;
            }

            // The colour comes in as a separate argument but is checked together with the table
            // keys.
            if (index == null || name == null || colorItem == null || isUsed == null)
            {
                throw new Exception(string.Format("LaserControls-Layer:Lua Table Do Not Contain {0} or {1} or {2} or {3} These Key",
                                   "Index", "Name", "Color", "IsUsed"));
            }

            int indexValue;
            if (int.TryParse(index.ToString(), out indexValue)) Index = indexValue;
            else throw new Exception("LaserControls-Layer:Invalid Value Of The Key: Index");
            // An Index outside 0 to 6 makes this array access throw.
            Name = layerNames[Index];
            int colorValue;
            if (int.TryParse(colorItem, out colorValue)) Color = colorValue;
            else throw new Exception("LaserControls-Layer:Invalid Value Of The Key: Color");

            bool boolValue;
            if (bool.TryParse(isUsed.ToString(), out boolValue)) IsUsed = boolValue;
            else throw new Exception("LaserControls-Layer:Invalid Value Of The Key: IsUsed");

            // With showAll every layer is visible; otherwise only used layers are.
            if (showAll)
                IsVisible = true;
            else
                IsVisible = IsUsed;
        }

        /// <summary>
        /// A layer made from plain values is always visible, whatever isUsed is.
        /// </summary>
        public Layer(string name, int color, int index = 0, bool isUsed = true)
        {
            Name = name;
            Color = color;
            Index = index;
            IsUsed = isUsed;
            IsVisible = true;
        }
    }
}
