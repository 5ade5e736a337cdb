/*
 * Builds deal-feed request URLs for a city by looking up the city's code in a per-site XML
 * resource and splicing it into that site's fixed URL. Each builder calls XmlUrlProperty, which
 * matches elements by one child's text and returns another child's text. When no city matches,
 * XmlUrlProperty returns the literal string "null", which five builders splice in unchanged. Only
 * towforquan reacts to it, with a fixed fallback URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows;

namespace TELDETEC
{
    public class GetXmlUrl
    {
        public string lashouurl(String cn) //拉手地址
        {
            return "http://open.client.lashou.com/api/detail/city/" + XmlUrlProperty(cn, "/TELDETEC;component/xmls/lashoucities.xml", "city", "id", "name") + "/p/1/r/30";

        }

        public string tuanbao(String cn)
        {
            return "http://p5.groupon.cn/xml/city/cityproduct/?cityid=" + XmlUrlProperty(cn, "/TELDETEC;component/xmls/tuanbaocitylist.xml", "city", "cityid", "cityname");
        }

        public string ftuan(String cn)
        {
            return "http://newapi.ftuan.com/api/v2.aspx?city=" + XmlUrlProperty(cn, "/TELDETEC;component/xmls/ftuanCity.xml", "city", "enname", "cnname");
        }
        public string meituan(String cn)
        {
            return "http://www.meituan.com/api/v2/"+XmlUrlProperty(cn,"/TELDETEC;component/xmls/meituandivisions.xml","division","id","name")+"/deals";
        }
        
        public string wowotuan(String cn)
        {

            return "http://www.55tuan.com/openAPI.do?city="+ XmlUrlProperty(cn, "/TELDETEC;component/xmls/wowotuancity.xml", "division", "id", "name");
        }
        public string towforquan(String cn)
        {
            try
            {
                // For this site the looked-up value is the whole URL, not an id.
                String url = XmlUrlProperty(cn, "/TELDETEC;component/xmls/24quancitylist.xml", "url", "city_deals_url", "city_name");
                if (url == "null") throw new KeyNotFoundException(cn);
                return url;
            }
            catch (Exception)
            {
                return "http://api.24quan.com/cms/like24quan.php?city_id=1";

            }

        }
        /// <summary>
        /// Carries one projected child value out of the query.
        /// </summary>
        public class cityid
        {
            public string cityxmlurlproperty { get; set; }
        }

        /// <summary>
        /// pointname selects the elements, elementkonwed names the child compared with cityname,
        /// and elementname names the child whose text is returned. Example: meituan("X") scans
        /// division elements in meituandivisions.xml whose name child equals X and returns that
        /// element's id child.
        /// </summary>
        public string XmlUrlProperty(String cityname,String cityxmlfilepath,String pointname, String elementname,String elementkonwed)
        {

            // Value returned when no element matches.
            string xmlurlp = "null";
            XElement xmlcityidurl = XElement.Load(Application.GetResourceStream(new Uri(cityxmlfilepath, UriKind.Relative)).Stream);

            IEnumerable<cityid> SelectId = from idtemp in xmlcityidurl.Descendants(pointname)
                                           where idtemp.Element(elementkonwed).Value == cityname
                                           select new cityid
                                           {
                                               cityxmlurlproperty = idtemp.Element(elementname).Value
                                           };
            // If several elements match, the last one wins.
            foreach (cityid id in SelectId)
            {
                xmlurlp = id.cityxmlurlproperty;

            }
            return xmlurlp;

        }


    }
}
