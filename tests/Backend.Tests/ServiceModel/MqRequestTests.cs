/*
 * Checks how MqRequestAttribute builds a queue name from its options. The name is the routing key
 * plus a suffix for each non-default option. The positional, named-property and typed constructors
 * must agree, and DTOs must carry the expected queues.
 */
using System.Linq;
using cyvivan.Connect.ServiceModel;
using Xunit;

namespace Backend.Tests.ServiceModel
{
    public class MqRequestTests
    {
        /// <summary>
        /// Reads the one MqRequestAttribute on T, inherited ones included; Single throws if there
        /// is none or more than one.
        /// </summary>
        private static MqRequestAttribute Of<T>() =>
            (MqRequestAttribute)typeof(T).GetCustomAttributes(typeof(MqRequestAttribute), true).Single();

        [Fact]
        public void QueueNameEncodesEveryNonDefaultOption()
        {
            // With no arguments the queue is requests.
            Assert.Equal("requests", new MqRequestAttribute().Queue);
            // One-way true adds -D, expiry 0 adds nothing, and the last argument of 1 gives
            // -FETCH1.
            Assert.Equal("order_oneway-D-FETCH1", new MqRequestAttribute("order_oneway", true, 0, 1).Queue);
            // A non-zero expiry of 60000 adds -TTL60000.
            Assert.Equal("course-TTL60000", new MqRequestAttribute("course", false, 60000).Queue);
        }

        [Fact]
        public void NewerAttributeFormsNameTheSameQueuesAsThePositionalForm()
        {
            // [MqRequest(RoutingKey = "course", Timeout = 15000, Priority = 5)] and [MqRequest("course", false, 15000, 5)]
            Assert.Equal(new MqRequestAttribute("course", false, 15000, 5).Queue,
                new MqRequestAttribute { RoutingKey = "course", Timeout = 15000, Priority = 5 }.Queue);
            Assert.Equal(new MqRequestAttribute("etc", false, 15000, 5).Queue,
                new MqRequestAttribute("etc", false, 15000, PriorityClass.MedHigh).Queue);
            Assert.Equal("user", new MqRequestAttribute(Typecast.User).Queue);
            Assert.Equal("order_oneway-D", new MqRequestAttribute(ChannelNames.OrderOneway, oneWay: true, expiry: 0).Queue);
        }

        [Fact]
        public void DtosCarryTheirQueues()
        {
            // Ping's attribute sets both an expiry and the value behind -FETCH25.
            Assert.Equal("ping-TTL15000-FETCH25", Of<Ping>().Queue);
            Assert.Equal("order_oneway-D", Of<AcceptPaymentOneWay>().Queue);
            Assert.Equal("maintenance", Of<AllSqlTemplates>().Queue);
        }
    }
}
