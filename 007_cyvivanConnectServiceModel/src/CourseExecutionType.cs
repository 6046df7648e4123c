using System.Runtime.Serialization;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Specifies the type of course execution
    /// </summary>
    [DataContract]
    public enum CourseExecutionType
    {
        /// <summary>
        /// No execution type specified
        /// </summary>
        [EnumMember]
        NotSpecified = 0,

        /// <summary>
        /// Course occurs only in presence
        /// </summary>
        [EnumMember]
        Presence = 1,

        /// <summary>
        /// Course occurs only online
        /// </summary>
        [EnumMember]
        Online = 2,

        /// <summary>
        /// Course occurs partly online and also partly in presence
        /// </summary>
        [EnumMember]
        Hybrid = 3,

        /// <summary>
        /// Course occurs online and also partly in presence, e.g., if experimental training is part of course
        /// </summary>
        [EnumMember]
        Blended = 4,

        /// <summary>
        /// Course occurs in self-learning modus
        /// </summary>
        [EnumMember]
        SelfLearning = 7,

        /// <summary>
        /// Course occurs as a webinar
        /// </summary>
        [EnumMember]
        Webinar = 8
    }
}
