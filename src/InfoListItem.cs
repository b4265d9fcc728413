namespace Regulatory
{
    public class InfoListItem
    {
        private string _itemName;
        /// <summary>
        /// User friendly name of an information related to phone
        /// </summary>
        public string ItemName
        {
            get { return _itemName; }
            set { _itemName = value; }
        }

        private string _itemValue;
        /// <summary>
        /// value of the information
        /// </summary>
        public string ItemValue
        {
            get { return _itemValue; }
            set { _itemValue = value; }
        }

        /// <summary>
        /// True only when both name and value are non-null and non-empty. A whitespace-only name or
        /// value still counts as valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(ItemName) && !string.IsNullOrEmpty(ItemValue);
            }
        }
    }
}
