namespace weltanex.SqlTranslator
{
    /// <summary>
    /// A date and time read from a literal; the parts not given are those of SQL Server's base
    /// date, 1900-01-01 00:00:00.
    /// </summary>
    public class CustomDateTime
    {
        public int Year { get; set; } = 1900;
        public int Month { get; set; } = 1;
        public int Day { get; set; } = 1;
        public int Hour { get; set; }
        public int Minute { get; set; }
        public int Second { get; set; }
        public int Millisecond { get; set; }

        /// <summary>ISO 8601 (yyyy-MM-ddTHH:mm:ss.fff), which SQL Server reads alike in every language.</summary>
        public override string ToString()
        {
            return string.Format("{0:0000}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}.{6:000}", Year, Month, Day, Hour, Minute, Second, Millisecond);
        }
    }
}
