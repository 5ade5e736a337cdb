/*
 * Shows the deal list for one group-buying site, picked by the "SiteName" navigation parameter,
 * and keeps it in a local database. On load, cached rows are shown if a saved refresh time exists
 * and the cached rows belong to the current city; otherwise the page downloads a fresh XML feed.
 * Each site has its own download method and completion handler. Every handler follows the same
 * order: delete the site's non-favorite rows, insert the parsed deals, save the refresh time, then
 * rebind the list through ShowNews. Picking a list item hands the deal to the detail page through
 * the App object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Net;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;

namespace TELDETEC.Views
{
    public partial class TuanListPage : PhoneApplicationPage
    {
        /// <summary>
        /// Set once in PhoneApplicationPage_Loaded from the query string. Every later download,
        /// delete and query uses it as the key in the WebsiteName column.
        /// </summary>
        string SiteName;
        /// <summary>
        /// Refresh time string read from SaveSettings for this site. Both a null reference and the
        /// literal text "null" mean the site has no usable cache.
        /// </summary>
        string RefreTime;
        /// <summary>
        /// Local database context holding the deal rows of every site. All reads and writes on this
        /// page go through this one instance.
        /// </summary>
        DealContext MyDB = new DealContext(DealContext.DBConnectionStr);
        App MyApp = App.Current as App; //新建app类，读取城市名
        GetXmlUrl MyXmlUri = new GetXmlUrl(); //新建XML链接类，读取链接
        /// <summary>
        /// Holds the ObservableCollection that is bound last. Both ShowNews and CheckCityRight
        /// overwrite its DealTableOC.
        /// </summary>
        DealsObserverCollection MyDealsOC = new DealsObserverCollection();  //新建团购列表类，当前城市列表
        SaveSettings MyTimeSaveSet = new SaveSettings(); //新建save set，读取当前所用时间
        #region 页面加载
        public TuanListPage()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// Decides between showing the cache and downloading. For example, a saved time of "null",
        /// or cached rows stored for city A while the app now holds city B, both end in getnews.
        /// Only a real saved time plus rows for the current city go to ShowNews.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty query string means the page was opened without a site name. In that case
            // nothing is loaded and only an error box appears.
            if (NavigationContext.QueryString.Count > 0) //读取导航参数
            {
                CityNameText.Text = MyApp.CityName; //设置本页的城市信息
                PageTitle.Text = NavigationContext.QueryString["SiteName"];
                SiteName = PageTitle.Text;
                RefreTime = MyTimeSaveSet.GetSavedTime(SiteName);
                if (RefreTime != null && RefreTime != "null")
                {
                   // A false result covers two cases: the site has no cached rows, or the first
                   // cached row belongs to another city. Either way the cache is unusable, so a
                   // download starts.
                   if (CheckCityRight()==false)
                   {
                      
                      getnews(SiteName);
                   }
                   else
                   {
                    TimeText.Text = RefreTime; //设置更新时间
                    ShowNews(SiteName); //更新列表

                   }

                }
                else
                {
                    getnews(SiteName);
                }
            }
            else
            {

                MessageBox.Show("Load erro");
            }

        }
        #endregion
        #region 各网站获取方法
        /// <summary>
        /// Starts an asynchronous download when a network is available. The result arrives later in
        /// the matching OpenReadCompleted handler, which hides the progress indicator again.
        /// </summary>
        private void getnews(string sitename)
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                // The switch below runs on the page's SiteName field, so the value passed in as an
                // argument has no effect on which site is loaded.
                sitename = SiteName;
                ProgressIn.IsVisible = true;
                // Clears the old time while loading. ShowNews fills it in again after a successful
                // download.
                TimeText.Text = "";
                switch (sitename)
                {
                    case "拉手":
                        getlashou();
                        break;
                    case "F团":
                        getftuan();
                        break;
                    case "窝窝团":
                        getwowotuan();
                        break;
                    case "美团":
                        getmeituan();
                        break;
                    case "团宝":
                        gettuanbao();
                        break;
                    case "24券":
                        gettowforquan();
                        break;
                    // A site name that matches no case starts no download. The progress indicator
                    // set above stays visible.
                    default:
                        break;

                }
            }

            else
            {
                MessageBox.Show("检测到您未启用网络连接，请打开网络连接之后重试以便获取数据。Please check your data connection state");

            }
        }
        private void getlashou()   
        {
            // Each download method creates its own WebClient. The handler is attached before
            // OpenReadAsync, so the completion event has a subscriber when it fires. The feed URI
            // is built from the current city name.
            WebClient mylashouWebClient = new WebClient();
            Uri lashouuri = new Uri(MyXmlUri.lashouurl(MyApp.CityName));
            mylashouWebClient.OpenReadCompleted += mylashouWebClient_OpenReadCompleted;
            mylashouWebClient.OpenReadAsync(lashouuri);

        }
        private void getmeituan()

        {
            WebClient meituanWC = new WebClient();
            Uri meituanuri = new Uri(MyXmlUri.meituan(MyApp.CityName));
            meituanWC.OpenReadCompleted += meituanWC_OpenReadCompleted;
            meituanWC.OpenReadAsync(meituanuri);



        }
        private void getftuan()
        {
            WebClient myftuanWC = new WebClient();

            Uri ftuanuri = new Uri(MyXmlUri.ftuan(MyApp.CityName));

            myftuanWC.OpenReadCompleted += myftuanWC_OpenReadCompleted;
            myftuanWC.OpenReadAsync(ftuanuri);
       
        }

             private void gettuanbao()
        {
            WebClient mytuanbaoWC = new WebClient();
            Uri tuanbaouri = new Uri(MyXmlUri.tuanbao(MyApp.CityName));
            mytuanbaoWC.OpenReadCompleted += mytuanbaoWC_OpenReadCompleted;

            mytuanbaoWC.OpenReadAsync(tuanbaouri);
     
        }
        private void getwowotuan()
        {

            WebClient wowoWC = new WebClient();
            Uri wowouri = new Uri(MyXmlUri.wowotuan(MyApp.CityName));

            wowoWC.OpenReadCompleted += wowoWC_OpenReadCompleted;

            wowoWC.OpenReadAsync(wowouri);
         
            
        }
        private void gettowforquan()
        {
            WebClient towforWC = new WebClient();
            Uri towforuri = new Uri(MyXmlUri.towforquan(MyApp.CityName));

            towforWC.OpenReadCompleted += towforWC_OpenReadCompleted;

            towforWC.OpenReadAsync(towforuri);
        }
        #endregion 
        #region 下载完成事件处理
        /// <summary>
        /// The local definition of the list is the result of this method. Data for this site is
        /// read from each "url" element, with most fields under data/display, and every deal is
        /// stamped with the current city.
        /// </summary>
        void mylashouWebClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e) //拉手下载完成
        {         
            // A failed request yields null here, so the parse is skipped and the error box is
            // shown instead.
            XElement filedata = e.Error == null ? XElement.Load(e.Result) : null;
            if (filedata != null)
            {

                // The LINQ query is deferred. No XML is read into DealTableClass objects until
                // InsertDB enumerates the query, which runs after DelDB has cleared the old rows.
                var dealsdata = from dealtemp in filedata.Descendants("url")
                                select new DealTableClass
                                {
                                    CityName = MyApp.CityName,

                                    DealBigImageUrl = dealtemp.Element("data").Element("display").Element("image").Value,
                                    DealBuyerNum = dealtemp.Element("data").Element("display").Element("bought").Value,
                                    DealDetail = dealtemp.Element("data").Element("display").Element("detail").Value,
                                    DealID = 1,
                                    DealIsFavorite = false,
                                    DealPrice = dealtemp.Element("data").Element("display").Element("price").Value,
                                    DealRemainTime = "null",
                                    DealTitle = dealtemp.Element("data").Element("display").Element("title").Value,
                                    DealSmallImageUrl = dealtemp.Element("data").Element("display").Element("small_image").Value,
                                    DealUrl = dealtemp.Element("wap_url").Value,
                                    DealValue = dealtemp.Element("data").Element("display").Element("value").Value,
                                    WebsiteName = "拉手",
                                    WebsiteUrl = dealtemp.Element("data").Element("display").Element("siteurl").Value
                                };
                // The order matters. Old rows go first so the insert does not leave duplicates,
                // and the time is saved before ShowNews so that ShowNews reads the new time into
                // TimeText.
                DelDB(SiteName);
                InsertDB(dealsdata);
                MyTimeSaveSet.TimeSaving("拉手", Convert.ToString(DateTime.Now));

                ShowNews(SiteName);

            }
            else
            { MessageBox.Show("erroTLP"); }

            // Runs on both the success and the error path, so the indicator started in getnews is
            // always hidden.
            ProgressIn.IsVisible=false;       
        }
        /// <summary>
        /// Same flow as the other handlers, but it reads "data"/"deal" elements. The detail text
        /// joins the description and the tips with no separator in between.
        /// </summary>
        void meituanWC_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null && e.Result != null)
            {
                XElement filedata = XElement.Load(e.Result);
                var dealdata = from d in filedata.Descendants("data")
                               select new DealTableClass
                               {
                                   CityName = MyApp.CityName,
                                   DealBigImageUrl = d.Element("deal").Element("deal_img").Value,
                                   DealBuyerNum = d.Element("deal").Element("sales_num").Value,
                                   DealDetail = d.Element("deal").Element("deal_desc").Value + d.Element("deal").Element("deal_tips").Value,
                                   DealID = 1,
                                   DealIsFavorite = false,
                                   DealPrice = d.Element("deal").Element("price").Value,
                                   DealRemainTime = "null",
                                   DealTitle = d.Element("deal").Element("deal_title").Value,
                                   DealSmallImageUrl = "null",
                                   DealUrl = d.Element("deal").Element("deal_url").Value,
                                   DealValue = d.Element("deal").Element("value").Value,
                                   WebsiteName = "美团",
                                   WebsiteUrl = d.Element("deal").Element("city_url").Value
                               };
                DelDB(SiteName);
                InsertDB(dealdata);
                MyTimeSaveSet.TimeSaving("美团", Convert.ToString(DateTime.Now));
                ShowNews(SiteName);

                
            }
            else
            {
                MessageBox.Show("erroTLP");
            }
            ProgressIn.IsVisible = false;
        }

        void myftuanWC_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // A cancelled request hides the indicator and returns with no message. No database
            // work is done.
            if (e.Cancelled)
            {
                ProgressIn.IsVisible = false;
                return;
            }
            else
            {
                if (e.Error == null && e.Result != null)
                {
                    XElement filedata = XElement.Load(e.Result);
                    // Deals here are read from "url" elements. The deal link comes from "loc", and
                    // the description is left as "null".
                    var dealdata = from d in filedata.Descendants("url")
                                   select new DealTableClass()
                                   {
                                       CityName = MyApp.CityName,

                                       DealBigImageUrl = d.Element("data").Element("display").Element("image").Value,
                                       DealBuyerNum = d.Element("data").Element("display").Element("bought").Value,
                                       DealDetail = "null",
                                       DealID = 1,
                                       DealIsFavorite = false,
                                       DealPrice = d.Element("data").Element("display").Element("price").Value,
                                       DealRemainTime = "null",
                                       DealTitle = d.Element("data").Element("display").Element("title").Value,
                                       DealSmallImageUrl = "null",
                                       DealUrl = d.Element("loc").Value,
                                       DealValue = d.Element("data").Element("display").Element("value").Value,
                                       WebsiteName = "F团",
                                       WebsiteUrl = d.Element("data").Element("display").Element("siteurl").Value
                                   };
                    DelDB(SiteName);
                    InsertDB(dealdata);
                    MyTimeSaveSet.TimeSaving("F团", Convert.ToString(DateTime.Now));
                    ShowNews(SiteName);



                }
                else
                {
                    MessageBox.Show("erroTLP");
                }
                ProgressIn.IsVisible = false;
            }
        }
        /// <summary>
        /// Same structure as the F团 handler: "url" elements, the link from "loc", display fields
        /// under data/display.
        /// </summary>
        void mytuanbaoWC_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null && e.Result != null)
            {
                XElement filedata = XElement.Load(e.Result);
                var dealsdata = from d in filedata.Descendants("url")
                                select new DealTableClass()
                                {
                                    CityName = MyApp.CityName,

                                    DealBigImageUrl = d.Element("data").Element("display").Element("image").Value,
                                    DealBuyerNum = d.Element("data").Element("display").Element("bought").Value,
                                    DealDetail = "null",
                                    DealID = 1,

                                    DealIsFavorite = false,
                                    DealPrice = d.Element("data").Element("display").Element("price").Value,
                                    DealRemainTime = "null",
                                    DealTitle = d.Element("data").Element("display").Element("title").Value,
                                    DealSmallImageUrl = "null",
                                    DealUrl = d.Element("loc").Value,
                                    DealValue = d.Element("data").Element("display").Element("value").Value,
                                    WebsiteName = "团宝",
                                    WebsiteUrl = d.Element("data").Element("display").Element("siteurl").Value
                                };

                DelDB(SiteName);
                InsertDB(dealsdata);
                MyTimeSaveSet.TimeSaving("团宝", Convert.ToString(DateTime.Now));
                ShowNews(SiteName);



            }
            else
            {
                MessageBox.Show("erroTLP");
            }
            ProgressIn.IsVisible = false;
        }  //团宝下载结束

        /// <summary>
        /// This feed has a flat layout. Each "deal" element holds its fields directly, and it is
        /// the only feed here that supplies a small image URL. The site URL is a fixed constant.
        /// </summary>
        void wowoWC_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {

            if (e.Error == null && e.Result != null)
            {
                XElement filedata = XElement.Load(e.Result);
                var dealdata = from d in filedata.Descendants("deal")
                               select new DealTableClass()
                               {
                                   CityName = MyApp.CityName,
                                   DealBigImageUrl = d.Element("large_image_url").Value,
                                   DealSmallImageUrl = d.Element("small_image_url").Value,
                                   DealBuyerNum = d.Element("quantity_sold").Value,
                                   DealDetail = "null",
                                   DealID=1,

                                   DealIsFavorite = false,
                                   DealPrice = d.Element("price").Value,
                                   DealRemainTime = "null",
                                   DealTitle = d.Element("title").Value,

                                   DealUrl = d.Element("deal_url").Value,
                                   DealValue = d.Element("value").Value,
                                   WebsiteName = "窝窝团",
                                   WebsiteUrl = "http://www.55tuan.com"
                               };
                DelDB(SiteName);
                InsertDB(dealdata);
                MyTimeSaveSet.TimeSaving("窝窝团", Convert.ToString(DateTime.Now));
                ShowNews(SiteName);


            }
            else
            {
                MessageBox.Show("erroTLP");
            }
            ProgressIn.IsVisible = false;
        }

        /// <summary>
        /// Only e.Error is checked before e.Result is parsed. The failure message text differs from
        /// the other handlers.
        /// </summary>
        void towforWC_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                XElement filedata = XElement.Load(e.Result);
                var dealdata = from d in filedata.Descendants("url")
                               select new DealTableClass()
                               {
                                   CityName = MyApp.CityName,
                                   DealBigImageUrl = d.Element("data").Element("display").Element("image").Value,
                                   DealBuyerNum = d.Element("data").Element("display").Element("bought").Value,
                                   DealDetail = "null",

                                   DealIsFavorite = false,
                                   DealPrice = d.Element("data").Element("display").Element("price").Value,
                                   DealRemainTime = "null",
                                   DealSmallImageUrl = "null",
                                   DealTitle = d.Element("data").Element("display").Element("title").Value,

                                   DealUrl = d.Element("loc").Value,
                                   DealValue= d.Element("data").Element("display").Element("value").Value,
                                   WebsiteName = "24券",
                                   WebsiteUrl = "http://www.24quan.com",
                               };
                DelDB(SiteName);
                InsertDB(dealdata);
                MyTimeSaveSet.TimeSaving("24券", Convert.ToString(DateTime.Now));
                ShowNews(SiteName);


            }
            else
            {
                MessageBox.Show("download erro");
            }
            ProgressIn.IsVisible = false;
        }
        #endregion
        #region 数据库操作
        /// <summary>
        /// Deletes only this site's rows that are not marked as favorites. A refresh therefore
        /// keeps favorites, and ShowNews later lists them next to the new deals.
        /// </summary>
        private void DelDB(string sitename)
        {
            var delobserve = from item in MyDB.mydealstable
                             where item.WebsiteName == sitename && item.DealIsFavorite == false
                             select item;
            // A LINQ query object is never null, so the delete is submitted even when no rows
            // match.
            if (delobserve != null)
            {
                MyDB.mydealstable.DeleteAllOnSubmit(delobserve);
                MyDB.SubmitChanges();
            }

        }
        /// <summary>
        /// Enumerating q is what runs the deferred XML projection. Each row is submitted on its
        /// own, so rows inserted before a failure stay in the database.
        /// </summary>
        private void InsertDB(IEnumerable<DealTableClass> q)
        {
            foreach (var item in q)
            {
                MyDB.mydealstable.InsertOnSubmit(item);
                MyDB.SubmitChanges();
            }
        }

        /// <summary>
        /// Shows every stored row for the site, including favorites from any city. Copying the rows
        /// into an ObservableCollection runs the database query at once, before the list is bound.
        /// </summary>
        private void ShowNews(string sitename)
        {
            var query_news = from d in MyDB.mydealstable
                             where d.WebsiteName == sitename
                             select d;
            if (query_news != null)
            {
                ObservableCollection<DealTableClass> queryOC = new ObservableCollection<DealTableClass>(query_news);
                MyDealsOC.DealTableOC = queryOC;
                TuanListBox.ItemsSource = MyDealsOC.DealTableOC;

            }
            // The time shown always comes from SaveSettings, not from the RefreTime field. After a
            // download it is the time that was just saved.
            TimeText.Text = MyTimeSaveSet.GetSavedTime(sitename);
        }
        #endregion
        #region Click Event
        /// <summary>
        /// The manual refresh button goes through the same network check and site switch as the
        /// first load.
        /// </summary>
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            getnews(SiteName);
        }
        private void TuanListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // SelectedIndex is -1 when the selection is cleared, and in that case no navigation
            // happens.
            if (TuanListBox.SelectedIndex >= 0)
            {
                // The deal is passed to the detail page through the shared App object instead of
                // the query string. DetailPage has to read MyApp.TransDeal.
                MyApp.TransDeal = TuanListBox.SelectedItem as DealTableClass;
                NavigationService.Navigate(new Uri("/Views/DetailPage.xaml", UriKind.Relative));
            }
        }
        #endregion
        /// <summary>
        /// Checks whether the cache fits the current city by looking only at the first stored row
        /// for the site. For example, if the rows hold "A" and MyApp.CityName is "B", it returns
        /// false. Rows from mixed cities pass whenever the first one matches.
        /// </summary>
        private Boolean CheckCityRight()
        {
            var query_news = from d in MyDB.mydealstable
                             where d.WebsiteName == SiteName
                             select d;
            if (query_news != null)
            {
                // This also replaces MyDealsOC's collection. The list control is not rebound here;
                // that happens in ShowNews or after a download.
                ObservableCollection<DealTableClass> queryOC = new ObservableCollection<DealTableClass>(query_news);
                MyDealsOC.DealTableOC = queryOC;
                // With no cached rows there is nothing to compare against, so false is returned
                // and a download is forced.
                if (MyDealsOC.DealTableOC.Count == 0)
                {
                    return false;
                }
                string testcityname = MyDealsOC.DealTableOC[0].CityName;
                if (testcityname != MyApp.CityName)
                
                {
                    
                    return false;
               
                }
                
                return true;

            }
            return false;
        }
    }
}
