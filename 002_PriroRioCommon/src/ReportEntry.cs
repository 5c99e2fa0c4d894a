namespace PriroRio.Common
{
    /// <summary>
    /// This class represents a component of a <see cref="ReportGroup"/> class.
    /// </summary>
    public class ReportEntry
    {
        /// <summary>
        /// Gets / Sets the name of the report entry.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets / Sets the value of the report entry.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Initializes an instance of the <see cref="ReportEntry"/> class.
        /// </summary>
        /// <param name="name">The string name of the entry.</param>
        /// <param name="value">The string value of the entry.</param>
        public ReportEntry(string name, string value) { this.name = name; this._value = value; }

        private string name = string.Empty;
        private string _value = string.Empty;
    }
}
