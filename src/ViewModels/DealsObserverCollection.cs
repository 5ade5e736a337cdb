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
                if (dealtableoc != value)
                {
                    dealtableoc = value;
                    this.INotifyPropertyChanged("DealTableOC");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void INotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
