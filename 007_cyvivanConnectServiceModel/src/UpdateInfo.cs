using System.Collections.Generic;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Data container for info about update
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// The update request that triggered this update, kept with the service name, queue
        /// configuration, file lists and package directory so one object describes the whole
        /// update.
        /// </summary>
        public UpdateService UpdateRequest { get; set; }

        /// <summary>
        /// ServiceName (ServiceModelName)
        /// </summary>
        public string ServiceName { get; set; }
        /// <summary>
        /// RabbitMQ configuration of service
        /// </summary>
        public RabbitMqConfig RabbitMqConfig { get; set; }

        /// <summary>
        /// Update Info for version file 
        /// </summary>
        public UpdateFilesInfo FilesInfo { get; set; }

        /// <summary>
        /// directory, where package is stored
        /// </summary>
        public string PackageDir { get; set; }
    }

    /// <summary>
    /// Information about the nuget update file
    /// </summary>
    public class UpdateFilesInfo
    {
        // File to Copy to the current c:\www dir
        public List<string> CopyFiles { get; set; }

        // File to delete
        public List<string> DeleteFiles { get; set; }
    }

}
