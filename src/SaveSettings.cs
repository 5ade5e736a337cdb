/*
 * Stores the chosen city name and each site's last-update time in isolated storage application
 * settings, and reads them back with fallbacks. City writes also update App.CityName when an App
 * instance is available. Time writes store a string that GetSavedTime later parses and formats as
 * a clock time for today, or as month and day otherwise.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;


namespace TELDETEC
{
    public class SaveSettings
    {
        /// <summary>
        /// Set once at construction; it is null when the current application is not an App, and
        /// then CityNameSetting takes its unconditional path.
        /// </summary>
        App myapp = Application.Current as App;
        //各个网站最后一次切换城市名称时间名称
        public const string TimeSavelashou = "timesavelashou";
        public const string TimeSaveftuan = "timesaveftuan";
        public const string TimeSavewowotuan = "timesavewowotuan";
        public const string TimeSavetuanbao = "timesavetuanbao";
        public const string TimeSavemeituan = "timesavemeituan";
        public const string TimeSavetowforquan = "timesavetowforquan";
        //默认城市
        string citysetting = "citysetting";

        ///<summary>
        ///保存切换的城市地点
        ///</summary>
        public void CityNameSetting(string cityname)
        {
            if (myapp == null)
            {
                IsolatedStorageSettings.ApplicationSettings[citysetting] = cityname;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
            else
            {
                // Only a changed name is written and saved, so picking the same city again skips
                // the storage save; App.CityName is updated after the save.
                if (myapp.CityName != cityname)
                {
                    IsolatedStorageSettings.ApplicationSettings[citysetting] = cityname;
                    IsolatedStorageSettings.ApplicationSettings.Save();
                    myapp.CityName = cityname;
                }
            }
        }
        ///<summary>
        ///获取保存的城市地点
        ///</summary>
        public string getSavedCityName()
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains(citysetting))
            {
                // Convert.ToString turns a stored null into an empty string, not null.
                return Convert.ToString(IsolatedStorageSettings.ApplicationSettings[citysetting]);
            }
            else
            {
                return "北京";
            }
        }
        ///<summary>
        ///保存当前时间，信息
        ///</summary>
        ///sitename代表各个不同的网站时间名称，t为时间
        public void TimeSaving(string sitename ,string t)
        {
                // Overwrites any earlier value for the key; t must later parse with
                // Convert.ToDateTime, or GetSavedTime throws.
                IsolatedStorageSettings.ApplicationSettings[sitename] = t;
                IsolatedStorageSettings.ApplicationSettings.Save();
        }

        ///<summary>
        ///获取已保存的时间，用于在切换城市内，显示上次更新的信息
        ///</summary>
        ///如果是当天，显示xx:xx,如果不是当天显示x月x日
        public string GetSavedTime(string sitename)
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains(sitename))
            {
                DateTime x = Convert.ToDateTime(IsolatedStorageSettings.ApplicationSettings[sitename]);
                DateTime y = DateTime.Now;
                // Example: 9:05 saved today gives "9:05" with minutes padded to two digits; 9:05
                // on 7 March of an earlier day gives "3月7日".
                if (x.Date == y.Date)
                {
                    return Convert.ToString(x.Hour) + ":" + x.Minute.ToString("00");
                }
                else
                {
                    return Convert.ToString(x.Month) + "月" + Convert.ToString(x.Day) + "日";
                }
            }
            else
            {
                // Returns the text "null", not a null reference, when the site has never saved a
                // time.
                return "null";
            }
        }

      

    }
}
