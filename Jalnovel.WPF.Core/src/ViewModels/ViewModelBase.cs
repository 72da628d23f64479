using System.ComponentModel;

namespace Jalnovel.WPF.Core.ViewModels
{
    /// <summary>
    /// Base of the view models and the page manager: raises change notification for bound properties.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
