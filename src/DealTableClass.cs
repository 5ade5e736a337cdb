/*
 * Maps one deal to a row of a LINQ to SQL table that takes the class name, with one column for
 * each property marked [Column].
 */
using System.Data.Linq.Mapping;

namespace TELDETEC
{
    //团购信息表，DealID 由数据库生成
    [Table]
    public class DealTableClass
    {
        /// <summary>
        /// Inserts leave DealID out and LINQ to SQL fills it in after SubmitChanges, so a new deal
        /// reads 0 until then.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int DealID { get; set; }
        [Column]
        public string CityName { get; set; }
        [Column]
        public string WebsiteName { get; set; }
        [Column]
        public string WebsiteUrl { get; set; }
        [Column]
        public string DealTitle { get; set; }
        [Column]
        public string DealDetail { get; set; }
        /// <summary>
        /// DealPrice, DealValue and DealBuyerNum are text, so a query orders them as strings: "9"
        /// comes after "10".
        /// </summary>
        [Column]
        public string DealPrice { get; set; }
        [Column]
        public string DealValue { get; set; }
        [Column]
        public string DealBuyerNum { get; set; }
        [Column]
        public string DealRemainTime { get; set; }
        [Column]
        public string DealUrl { get; set; }
        [Column]
        public string DealBigImageUrl { get; set; }
        [Column]
        public string DealSmallImageUrl { get; set; }
        [Column]
        public bool DealIsFavorite { get; set; }
    }
}
