/*
 * Maps GRUNDSYS, a table with no property marked [PrimaryKey] and none named Id.
 */
using ServiceStack.DataAnnotations;
using ServiceStack.Model;

namespace cyvivan.Connect.Privoria.Entities
{
    public class GRUNDSYS
    {
        /// <summary>
        /// With no key marked and no Id property, OrmLite treats the first property as the primary
        /// key by convention. Moving USTDMIN or inserting a property above it therefore changes
        /// which column ById calls and updates use.
        /// </summary>
        public short? USTDMIN { get; set; }
        public short? RUNDUNG { get; set; }
        public string VHSKURZ { get; set; }
        public string VHSLANG { get; set; }
        public string VHSBEZ { get; set; }
        public string VHSBEZ2 { get; set; }
        public string VHSSTR { get; set; }
        public string VHSORT { get; set; }
        public string VHSTEL { get; set; }
        public string VHSFAX { get; set; }
        public string VHSINET { get; set; }
        public string VHSHOMEPAGE { get; set; }
        public string VHSNR { get; set; }
        public string LAND_NR { get; set; }
        public string DVV_NR { get; set; }
        public string BUNDESLAND { get; set; }
        /// <summary>
        /// Bank names, account numbers and BLZ values come in three numbered columns each, and
        /// index n of one set belongs with index n of the others only by naming.
        /// </summary>
        public string VHSBANK1 { get; set; }
        public string VHSBANK2 { get; set; }
        public string VHSBANK3 { get; set; }
        public string VHSKTO1 { get; set; }
        public string VHSKTO2 { get; set; }
        public string VHSKTO3 { get; set; }
        public string VHSBLZ1 { get; set; }
        public string VHSBLZ2 { get; set; }
        public string VHSBLZ3 { get; set; }
        public string HistorieKrit1 { get; set; }
        public string HistorieKrit2 { get; set; }
        public string HistorieKrit3 { get; set; }
        public string HistorieKrit4 { get; set; }
        public string BTyp1 { get; set; }
        public string BTyp2 { get; set; }
        public string BTyp3 { get; set; }
        public string BTyp4 { get; set; }
        /// <summary>
        /// KHK_DebNextNo is a long?, so it can hold numbers beyond int's 2,147,483,647 limit.
        /// </summary>
        public long? KHK_DebNextNo { get; set; }
    }
}
