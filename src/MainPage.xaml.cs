/*
 * Start page: on load it fills the shared view model only if it has no data yet, then shows the
 * chosen city and the site list. Picking a site opens that site's deal list, and the two buttons
 * open the province and about pages.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace TELDETEC
{
    public partial class MainPage : PhoneApplicationPage
    {
        App MyApp = Application.Current as App;

        public MainPage()
        {
            InitializeComponent();
        }

        //显示城市和各个团购网站
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.ViewModel.IsDataLoaded)
            {
                App.ViewModel.LoadData();
            }
            CityNameText.Text = MyApp.CityName;
            SiteListBox.ItemsSource = App.ViewModel.Items;
        }

        private void SiteListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SiteListBox.SelectedIndex >= 0)
            {
                string sitename = (string)SiteListBox.SelectedItem;
                // Clearing the selection raises SelectionChanged again, which the index check
                // skips, and lets the same site be picked again after coming back.
                SiteListBox.SelectedIndex = -1;
                NavigationService.Navigate(new Uri("/Views/TuanListPage.xaml?SiteName=" + sitename, UriKind.Relative));
            }
        }

        private void CityButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/ProvincePage.xaml", UriKind.Relative));
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/AboutPage.xaml", UriKind.Relative));
        }
    }
}
