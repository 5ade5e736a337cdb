/*
 * Holds one observable collection of deals and raises PropertyChanged when the DealTableOC
 * reference is replaced, so bindings see a new collection; item changes inside it come from
 * ObservableCollection itself.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
namespace TELDETEC
{
    public class DealsObserverCollection : INotifyPropertyChanged
    {
        ObservableCollection<DealTableClass> dealtableoc;
        public ObservableCollection<DealTableClass> DealTableOC
        {
            get { return dealtableoc; }
            set
            {
                // Reference comparison, so assigning the same instance raises no event.
                if (dealtableoc != value)
                {
                    dealtableoc = value;
                    this.NotifyPropertyChanged("DealTableOC");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
