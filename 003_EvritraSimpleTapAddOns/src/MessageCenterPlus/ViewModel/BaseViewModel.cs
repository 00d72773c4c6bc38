namespace Evritra.SimpleTapAddOns.MessageCenterPlus.ViewModel
{
    using System.ComponentModel;

    /// <summary>
    /// Base of the view models: tells bound views that a property changed.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
