namespace cyvivan.Connect.ServiceModel
{
    // Manager for data validation and operation statistics
    public class StatusManager
    {
        /// <summary>
        /// Starts at 0 and is shared by every StatusContainer built with this instance.
        /// </summary>
        public int ProtocolCounter { get; set; }
        public StatusManager()
            {
            }
    }
}
