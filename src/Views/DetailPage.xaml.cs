/*
 * Shows one deal handed over through app.TransDeal, with its prices, title and detail text, and
 * shows its favorite state on the first application bar button. The favorite toggle writes the new
 * flag to the in-memory deal and to the database row with the same DealID, then sets
 * app.favchange. Share and browse buttons pass the deal's text and URLs to Detailappbar. Tapping
 * the image downloads the large image on demand.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Tasks;
using System.Data.Linq;
namespace TELDETEC
{
    public partial class DetailPage : PhoneApplicationPage
    {
        App app = Application.Current as App;
        DealContext mydb = new DealContext(DealContext.DBConnectionStr);
        Detailappbar myappbar = new Detailappbar();


        /// <summary>
        /// Copied in Loaded; the favorite toggle uses it to find the database row.
        /// </summary>
        int id;
        DealTableClass deal = new DealTableClass();     
        /// <summary>
        /// Set only after a successful download, so later taps start no new download.
        /// </summary>
        bool myimageload;
        
        public DetailPage()
        {

            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {

            deal = app.TransDeal;
            // Without a handed-over deal there is nothing to show, so the page leaves before it
            // reads deal.
            if (deal == null) { NavigationService.GoBack(); return; }
            id = deal.DealID;
            if (deal != null)
            {
                if (deal.DealIsFavorite)
                {
                    // Buttons[0] is treated as the favorite button. For a deal already favorited,
                    // it is switched to the remove icon and text.
                    ApplicationBarIconButton myfavbutton = (ApplicationBarIconButton)this.ApplicationBar.Buttons[0];
                    myfavbutton.IconUri = new Uri("/icons/appbar.delete.rest.png", UriKind.RelativeOrAbsolute);
                    myfavbutton.Text = "取消收藏";
                }
            }

            this.DataContext = deal;
            this.Price.Text = deal.DealPrice + "元";
            this.Price2.Text = "￥" + deal.DealPrice;
            Value.Text = deal.DealValue + "元";
            // The string "null" marks a missing detail, so only the title is shown.
            if (deal.DealDetail != "null")
            {
                DTitle.Text = deal.DealTitle + "\r\n" + deal.DealDetail;
            }
            else
            {
                DTitle.Text = deal.DealTitle ;
            }
        }
        //Fav
        private void FavButton_Click(object sender, EventArgs e)
        {

            if (deal.DealIsFavorite)
            {    
                // Single throws unless exactly one row has this DealID.
                DealTableClass cache = mydb.mydealstable.Single(c => c.DealID == id);
                // The chained assignment keeps the page's deal and the stored row in step before
                // SubmitChanges saves the row.
                cache.DealIsFavorite = deal.DealIsFavorite = false;
                mydb.SubmitChanges();
           
            }

            else
            {
                DealTableClass cache = mydb.mydealstable.Single(c => c.DealID == id);
                cache.DealIsFavorite = deal.DealIsFavorite = true;
                mydb.SubmitChanges();  
            }
            // Set after either direction of the toggle.
            app.favchange = true;
            ApplicationBarIconButton myfavbutton = (ApplicationBarIconButton)sender;
            // Redrawn from the new state: the delete icon when favorited, the favorites icon
            // otherwise.
            myfavbutton.IconUri = new Uri(deal.DealIsFavorite ? "/icons/appbar.delete.rest.png" : "/icons/appbar.favs.rest.png", UriKind.RelativeOrAbsolute);
            myfavbutton.Text = deal.DealIsFavorite ? "取消收藏" : "收藏";
        }
        //sms send url for other
        private void ShareButton_Click(object sender, EventArgs e)
        {
            // Title and URL are joined with no separator.
            myappbar.sentsms(deal.DealTitle + deal.DealUrl);
        }
        private void MoreButton_Click(object sender, EventArgs e)
        {
            myappbar.goweb(deal.DealUrl);
        }
        private void hyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            myappbar.goweb(deal.WebsiteUrl);
        }

        private void image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            WebClient myimagewc = new WebClient();
            if (deal.DealBigImageUrl != "null")
            {
                // A failed download leaves this false, so tapping again retries.
                if (myimageload == false)
                {
                    imageloadpb.IsIndeterminate = true;
                    Uri myimagecurl = new Uri(deal.DealBigImageUrl);

                    myimagewc.OpenReadCompleted += new OpenReadCompletedEventHandler(myimagewc_OpenReadCompleted);
                    myimagewc.OpenReadAsync(myimagecurl);
                }

            }
            else
            {
                MessageBox.Show("无法加载图片");
            }
        }
        //image download
        void myimagewc_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // On error the current image stays and myimageload stays false.
            if (e.Error != null)
            {
                MessageBox.Show("无法加载图片，请检查网络设置，如有疑问请反馈！Please check your data connection state.");
               
            }
            else
            {
                BitmapImage myimage = new BitmapImage();
                myimage.SetSource(e.Result);
                image.Source = myimage;
                myimageload = true;
            }

            // Runs on both success and failure, so the progress bar always stops.
            imageloadpb.IsIndeterminate = false;
        }

    }
}
