using System;
using Microsoft.Phone.Tasks;

namespace TELDETEC
{
    //详细页的分享和浏览器
    public class Detailappbar
    {
        public void sentsms(string text)
        {
            SmsComposeTask sms = new SmsComposeTask();
            sms.Body = text;
            sms.Show();
        }

        public void goweb(string url)
        {
            WebBrowserTask web = new WebBrowserTask();
            web.Uri = new Uri(url, UriKind.Absolute);
            web.Show();
        }
    }
}
