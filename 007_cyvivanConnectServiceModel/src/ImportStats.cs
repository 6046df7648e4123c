/*
 * Counters for one import run: items received, previously present, updated, dropped, failed and
 * deleted, plus an error message text. Every count defaults to 0.
 */
using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    public class ImportStats
    {
        [DataMember]
        public int ReceiveCount { get; set; }

        [DataMember]
        public int PreviousCount { get; set; }

        [DataMember]
        public int UpdateCount { get; set; }

        [DataMember]
        public int DropCount { get; set; }

        [DataMember]
        public int ErrorCount { get; set; }

        [DataMember]
        public int DeleteCount { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
