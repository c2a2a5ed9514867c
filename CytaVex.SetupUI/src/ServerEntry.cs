/*
 * Pairs a data source with its display label. ToString returns the label, so list controls show it
 * without a template.
 */
using System.Data.Sql;

namespace CytaVex.SetupUI
{
    public sealed class ServerEntry
    {
        public ServerEntry(string dataSource, string label)
        {
            DataSource = dataSource;
            Label = label;
        }

        public string DataSource { get; }

        public string Label { get; }

        public override string ToString() => Label;
    }
}
