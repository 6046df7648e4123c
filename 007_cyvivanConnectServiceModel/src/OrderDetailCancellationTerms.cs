/*
 * Serializable cancellation terms for an order detail: a cancellation mode plus an optional
 * decimal fee.
 */
using System.Runtime.Serialization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceModel
{
	[DataContract]
    public class OrderDetailCancellationTerms
    {
		[DataMember]
		public CancellationMode CancellationMode { get; set; }

		[DataMember]
		public decimal? CancellationFee { get; set; }
	}
}
