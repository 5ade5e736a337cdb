using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;
using Xunit;

//只有一个 Application.Current：逐个运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    //团购网站的替身在本机的一个端口上，应用经代理到达它
    static JobTests()
    {
        // Binding to port 0 makes the system pick a free port. The listener is stopped so the
        // DealSites host can bind that port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        string[] args = { "--urls", "http://127.0.0.1:" + port, "--Logging:LogLevel:Default=Warning" };
        // A background thread, so the endless web host does not keep the test process alive after
        // the tests end.
        new Thread(() => Assembly.Load("DealSites").EntryPoint.Invoke(null, new object[] { args })) { IsBackground = true }.Start();
        // Waits up to 100 × 100 ms, about 10 s, until the host accepts connections.
        for (int i = 0; i < 100; i++)
        {
            try { new TcpClient("127.0.0.1", port).Dispose(); break; }
            catch (SocketException) { Thread.Sleep(100); }
        }
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
    }

    /// <summary>
    /// Each test gets a fresh temp folder, so no settings or database carry over from another test.
    /// </summary>
    static PhoneHost Start(out string isostore) => new PhoneHost(isostore = Directory.CreateTempSubdirectory("teldetec").FullName);

    static long[] Ids(string isostore)
    {
        using SqliteConnection c = new SqliteConnection("Data Source=" + Path.Combine(isostore, "TELDETECDeal.sdf") + ";Pooling=False");
        c.Open();
        SqliteCommand q = c.CreateCommand();
        q.CommandText = "SELECT DealID FROM DealTableClass WHERE WebsiteName = '拉手'";
        using SqliteDataReader r = q.ExecuteReader();
        // Reads at most 100 rows, stopping early when the reader runs out.
        return Enumerable.Range(0, 100).TakeWhile(_ => r.Read()).Select(_ => r.GetInt64(0)).ToArray();
    }

    [Fact]
    public void FirstStartCreatesDatabaseWithBeijingAndALaterStartRestoresTheChosenMunicipality()
    {
        PhoneHost phone = Start(out string isostore);
        Assert.StartsWith("== MainPage.xaml ==\n各种团\n北京\n[切换城市] CityButton\nSiteListBox:\n  0. 拉手\n  1. 美团\n  2. F团\n  3. 窝窝团\n  4. 团宝\n  5. 24券\n", phone.Screen);
        Assert.True(File.Exists(Path.Combine(isostore, "TELDETECDeal.sdf")));
        phone.Do("tap CityButton");
        // Province 1 is 上海.
        phone.Do("tap ProvinceListBox 1");
        Assert.Contains("各种团\n上海\n", phone.Do("back"));
        // A second back with no earlier page closes the app.
        Assert.Contains("[the app is closed]", phone.Do("back"));
        // A new PhoneHost over the same folder stands for the next start, so 上海 can only come from
        // what was saved.
        Assert.StartsWith("== MainPage.xaml ==\n各种团\n上海\n", new PhoneHost(isostore).Screen);
    }

    [Fact]
    public void AProvinceListsItsCitiesAndTheTappedOneIsKept()
    {
        PhoneHost phone = Start(out string isostore);
        phone.Do("tap CityButton");
        Assert.StartsWith("== Views/CityListPage.xaml ==\n广东\nCityListBox:\n  0. 广州\n  1. 深圳\n", phone.Do("tap ProvinceListBox 4"));
        phone.Do("tap CityListBox 0");
        phone.Do("back");
        Assert.Contains("各种团\n广州\n", phone.Do("back"));
        Assert.Contains("各种团\n广州\n", new PhoneHost(isostore).Screen);
    }

    [Fact]
    public void AboutSendsFeedbackByEmail()
    {
        PhoneHost phone = Start(out _);
        phone.Do("tap AboutButton");
        Assert.StartsWith("[e-mail] to feedback@mail.example: Feed Bcak For 各种团v1.6", phone.Do("tap FeedBackButton"));
        Assert.StartsWith("== MainPage.xaml ==", phone.Do("back"));
    }

    [Fact]
    public void ComingBackAfterTombstoningLoadsTheMainViewModel()
    {
        PhoneHost phone = Start(out _);
        phone.Do("tap AboutButton");
        // Tombstoning keeps only the page Uris, so the app must rebuild its view model on
        // activation.
        Assert.Equal("[the app is in the background]\n", phone.Do("deactivate"));
        Assert.StartsWith("== Views/AboutPage.xaml ==", phone.Do("activate"));
        // ViewModel is a static property of the app's own App type, so it is reached through
        // reflection.
        dynamic viewModel = phone.App.GetType().GetProperty("ViewModel").GetValue(null);
        Assert.True(viewModel.IsDataLoaded);
        Assert.Contains("北京\n[切换城市] CityButton\nSiteListBox:\n  0. 拉手\n", phone.Do("back"));
        // Site 5 is 24券.
        phone.Do("tap SiteListBox 5");
        phone.Do("tap TuanListBox 0");
        phone.Do("deactivate");
        Assert.StartsWith("== Views/TuanListPage.xaml ==", phone.Do("activate"));
    }

    [Fact]
    public void EachSiteListsItsFeedForTheCity()
    {
        PhoneHost phone = Start(out _);
        string[] first = { "拉手北京：烤鸭双人餐 | 128", "美团北京：麻辣小龙虾 | 88", "F团北京：涮羊肉双人餐 | 79", "窝窝团北京：川菜四人餐 | 108", "团宝北京：火锅双人餐 | 69", "24券北京：炸酱面 | 22" };
        for (int i = 0; i < 6; i++)
        {
            Assert.Matches("北京\n\\d+:\\d\\d\nTuanListBox:\n  0. " + Regex.Escape(first[i]) + "\n  1. ", phone.Do("tap SiteListBox " + i));
            Assert.Matches(@"== Views/DetailPage.xaml ==\n.+\n\d+元\n￥\d+\n\d+元\n\d+\n", phone.Do("tap TuanListBox 1"));
            phone.Do("back");
            phone.Do("back");
        }
    }

    [Fact]
    public void AListIsKeptForItsCityFetchedAgainAfterACityChangeAndRefreshed()
    {
        PhoneHost phone = Start(out string isostore);
        phone.Do("tap SiteListBox 0");
        long[] fetched = Ids(isostore);
        phone.Do("back");
        // Showing the list again for the same city reuses the stored deals: the IDs must not
        // change.
        Assert.Contains("  1. 拉手北京：摄影写真 | 99\n", phone.Do("tap SiteListBox 0"));
        Assert.Equal(fetched, Ids(isostore));
        phone.Do("back");
        phone.Do("tap CityButton");
        phone.Do("tap ProvinceListBox 1");
        phone.Do("back");
        // After the city change the 拉手 list is fetched anew for 上海.
        Assert.Matches("上海\n\\d+:\\d\\d\nTuanListBox:\n  0. 拉手上海：江景自助餐 \\| 158\n  1. 拉手上海：小笼包 \\| 25\nappbar", phone.Do("tap SiteListBox 0"));
        long[] shanghai = Ids(isostore);
        // Refreshing replaces every stored 上海 deal with new rows: no ID survives, and the count
        // stays at the feed's two.
        phone.Do("appbar 0");
        Assert.Empty(shanghai.Intersect(Ids(isostore)));
        Assert.Equal(2, Ids(isostore).Length);
    }

    [Fact]
    public void ADealIsKeptAsFavouriteUntilTakenOffSharedOpenedAndItsPictureLoaded()
    {
        PhoneHost phone = Start(out _);
        phone.Do("tap SiteListBox 1");
        Assert.StartsWith("== Views/DetailPage.xaml ==\n美团\n88元\n￥88\n168元\n940\n(image image: not loaded)\n美团北京：麻辣小龙虾\r\n三斤装\n", phone.Do("tap TuanListBox 0"));
        Assert.StartsWith("[SMS] 美团北京：麻辣小龙虾http://www.meituan.com/deal/1\n", phone.Do("appbar 1"));
        Assert.StartsWith("[browser] http://www.meituan.com/deal/1\n", phone.Do("appbar 2"));
        Assert.StartsWith("[browser] http://www.meituan.com/\n", phone.Do("tap hyperlinkButton"));
        Assert.Contains("(image image: 68 bytes)", phone.Do("tap image"));
        // The label reads 取消收藏 while the deal is a favourite, so three presses leave it one.
        Assert.Contains("appbar 0: 取消收藏\n", phone.Do("appbar 0"));
        Assert.Contains("appbar 0: 收藏\n", phone.Do("appbar 0"));
        phone.Do("appbar 0");
        phone.Do("back");
        Assert.Contains("  0. 美团北京：麻辣小龙虾 | 88\n  1. 美团北京：麻辣小龙虾 | 88\n  2. 美团北京：电影票两张 | 39\nappbar", phone.Do("appbar 0"));
        Assert.Contains("appbar 0: 取消收藏\n", phone.Do("tap TuanListBox 0"));
        phone.Do("appbar 0");
        phone.Do("back");
        Assert.Contains("  0. 美团北京：麻辣小龙虾 | 88\n  1. 美团北京：电影票两张 | 39\nappbar", phone.Do("appbar 0"));
    }

    [Fact]
    public void AFeedOrPictureThatCannotBeHadGivesTheMessage()
    {
        PhoneHost phone = Start(out _);
        IWebProxy proxy = WebRequest.DefaultWebProxy;
        // Nothing listens on loopback port 1, so every request through this proxy fails.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
        string feeds = string.Concat(Enumerable.Range(0, 5).Select(i => phone.Do("tap SiteListBox " + i) + phone.Do("back")));
        // The proxy is static and shared, so it is restored before any assertion can fail and
        // leave it broken for later tests.
        WebRequest.DefaultWebProxy = proxy;
        // One message for each of sites 0 to 4, with no loading indicator left behind.
        Assert.Equal(5, Regex.Matches(feeds, "MessageBox] erroTLP").Count);
        Assert.DoesNotContain("loading", feeds);
        phone.Do("tap SiteListBox 3");
        phone.Do("tap TuanListBox 0");
        // Only the picture request fails here; the feed was already fetched through the working
        // proxy.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
        string failed = phone.Do("tap image");
        WebRequest.DefaultWebProxy = proxy;
        Assert.StartsWith("[MessageBox] 无法加载图片，请检查网络设置", failed);
        Assert.Contains("(image image: not loaded)\n窝窝团北京", failed);
        Assert.DoesNotContain("loading", failed);
    }
}
