/*
 * Binds LINQ to SQL to a database file in isolated storage with one DealTableClass table; App
 * creates the file at launch when it is missing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Data.Linq;

namespace TELDETEC
{
    public class DealContext : DataContext

    {
        public static string DBConnectionStr = "Data Source=isostore:/TELDETECDeal.sdf";
        public DealContext(string connetionstr) : base(connetionstr) { }
        public Table<DealTableClass> mydealstable;
    }
}
