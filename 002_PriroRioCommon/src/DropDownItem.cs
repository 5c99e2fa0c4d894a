/*
 * Pairs a display label with an integer value for list controls; both are fixed at construction,
 * and ToString returns the label so the control shows that text.
 */
namespace PriroRio.Common
{
    public class DropDownItem
    {
        private string _label;
        private int _number;

        public DropDownItem(string label, int number)
        {
            _label = label;
            _number = number;
        }

        public string Label
        {
            get
            {
                return _label;
            }
        }

        public int Number
        {
            get
            {
                return _number;
            }
        }
        
        public override string ToString()
        {
            return _label;
        }
    }
}
