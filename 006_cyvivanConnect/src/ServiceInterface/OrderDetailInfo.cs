namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// One order line together with the order it belongs to; IsSubModule marks a line that is a
    /// sub-module of another line.
    /// </summary>
    public class OrderDetailInfo<TOrder, TOrderDetail, TAttendant>
    {
        public TOrder Order { get; }

        public TOrderDetail OrderDetail { get; }

        public bool IsSubModule { get; }

        public OrderDetailInfo(TOrder o, TOrderDetail od, bool isSubModule)
        {
            Order = o;
            OrderDetail = od;
            IsSubModule = isSubModule;
        }
    }
}
