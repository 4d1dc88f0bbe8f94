using System.ComponentModel;

namespace TrendingChart
{
    /// <summary>
    /// Base of the chart's view models: raises PropertyChanged so that WPF bindings (and
    /// Chart.ViewModel_PropertyChanged) see property changes.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
