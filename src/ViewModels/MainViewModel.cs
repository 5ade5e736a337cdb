using System.Collections.ObjectModel;

namespace TELDETEC
{
    public class MainViewModel
    {
        public MainViewModel()
        {
            this.Items = new ObservableCollection<string>();
        }

        //主页显示的团购网站，名称与 TuanListPage 的 getnews 一致
        public ObservableCollection<string> Items { get; private set; }

        public bool IsDataLoaded { get; private set; }

        public void LoadData()
        {
            this.Items.Add("拉手");
            this.Items.Add("美团");
            this.Items.Add("F团");
            this.Items.Add("窝窝团");
            this.Items.Add("团宝");
            this.Items.Add("24券");
            this.IsDataLoaded = true;
        }
    }
}
