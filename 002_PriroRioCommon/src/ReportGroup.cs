/*
 * A named group of report entries. AddEntry wraps each name/value pair in a ReportEntry and
 * appends it in call order.
 */
using System.Collections.Generic;

namespace PriroRio.Common
{
    /// <summary>
    /// A named group of <see cref="ReportEntry"/> items, reported together.
    /// </summary>
    public class ReportGroup
    {
        private readonly string name;
        private readonly List<ReportEntry> entries = new List<ReportEntry>();

        public ReportGroup(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Returns the group's own list rather than a copy, so changes made through it affect the
        /// group.
        /// </summary>
        public List<ReportEntry> Entries
        {
            get { return entries; }
        }

        public void AddEntry(string name, string value)
        {
            entries.Add(new ReportEntry(name, value));
        }
    }
}
