// Stand-in for the outside WPF charting toolkit (assembly System.Windows.Controls.DataVisualization.Toolkit),
// which the panel's report views name by assembly. Only the members that telsaVan calls; it
// holds the series and their data but draws no chart.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public class Chart : Control
    {
        private readonly Collection<DataPointSeries> vrcSeries = new Collection<DataPointSeries>();

        public Collection<DataPointSeries> Series { get { return vrcSeries; } }
    }

    public abstract class DataPointSeries : Control
    {
        public object Title { get; set; }
        public IEnumerable ItemsSource { get; set; }
        public Binding IndependentValueBinding { get; set; }
        public Binding DependentValueBinding { get; set; }
    }

    public class LineSeries : DataPointSeries { }

    public class PieSeries : DataPointSeries { }
}
