/*
 * Reads an XML file bundled as an application resource and returns, in document order, the text of
 * the name child of every element with the given tag, each wrapped in a new Province.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
namespace TELDETEC
{
    //用Linq to XML来遍历XML文件
    public class GetNameList
    {
        public  List<ProvincePage.Province>  myNameList(String uristr,String pointstr)
        {
            List<ProvincePage.Province> listname = new List<ProvincePage.Province>();

            // The path is relative and is resolved through the application's resources, not the
            // file system.
            XElement xmlprovince = XElement.Load(Application.GetResourceStream(new Uri(uristr, UriKind.Relative)).Stream);

            IEnumerable<ProvincePage.Province> list = from nametemp in xmlprovince.Descendants(pointstr)
                                              select new ProvincePage.Province
                                              {
                                                  // Element returns null when the child is absent, so
                                                  // a matching element without a name child throws
                                                  // NullReferenceException once the query runs.
                                                  name = nametemp.Element("name").Value
                                              };
            // The query is deferred and runs here.
            foreach (ProvincePage.Province temp in list)
            {
                ProvincePage.Province  province = new ProvincePage.Province();
                province.name = temp.name;
                listname.Add(province);
            }
            return listname;

        }
    }
}
