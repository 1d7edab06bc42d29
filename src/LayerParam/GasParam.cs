/*
 * Holds one gas entry parsed from GasInfos: name, index and maximum.
 */
namespace LayerParam
{
    public class GasParam
    {
        public string GasName { get; set; }

        public int GasIndex { get; set; }

        public double MaxValue { get; set; }
    }
}
