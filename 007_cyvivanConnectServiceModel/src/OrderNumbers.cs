/*
 * Success and error counts for orders, split into guest, user and overall; all default to 0.
 */
using MessageQueue;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    public class OrderNumbers
    {
        public int GuestOk { get; set; }
        public int GuestErr { get; set; }
        public int UserOk { get; set; }
        public int UserErr { get; set; }
        public int AllOk { get; set; }
        public int AllErr { get; set; }
    }
}
