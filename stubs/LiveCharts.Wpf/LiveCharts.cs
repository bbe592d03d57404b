// Stand-in for the core LiveCharts package (not served here): chart values, points and the series collection.
// A change to any of them asks the charts to redraw (ChartUpdates).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace LiveCharts
{
    public interface IChartValues : IList { }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public ChartValues() { }
        public ChartValues(IEnumerable<T> collection) : base(collection) { }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            ChartUpdates.Touch();
        }
    }

    public class SeriesCollection : ObservableCollection<Wpf.Series>
    {
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            ChartUpdates.Touch();
        }
    }

    // Coalesces changes into one redraw of every loaded chart on the UI thread.
    internal static class ChartUpdates
    {
        internal static event Action Redraw;
        private static bool pending;

        internal static void Touch()
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (pending || dispatcher == null) return;
            pending = true;
            dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                pending = false;
                Redraw?.Invoke();
            }));
        }
    }
}

namespace LiveCharts.Defaults
{
    public class ObservablePoint : INotifyPropertyChanged
    {
        private double x, y;

        public ObservablePoint() { }
        public ObservablePoint(double x, double y) { this.x = x; this.y = y; }

        public double X { get => x; set { x = value; OnPropertyChanged(nameof(X)); } }
        public double Y { get => y; set { y = value; OnPropertyChanged(nameof(Y)); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            ChartUpdates.Touch();
        }
    }
}
