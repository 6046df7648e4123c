using System;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Maps a temporary global id to its local global id.
    /// </summary>
    public class TmpGlobalIdContainer
    {
        /// <summary>
        /// Both ids are GlobalId. HoldingType records which type the mapped entity belongs to, so
        /// equal temporary ids on different types stay apart.
        /// </summary>
        public GlobalId TmpId { get; set; }

        public GlobalId LocalId { get; set; }

        public Type HoldingType { get; set; }
    }

    /// <summary>
    /// Maps a temporary id to its local id.
    /// </summary>
    public class TmpIdContainer
    {
        /// <summary>
        /// The string-id form of the mapping, used where ids are plain strings.
        /// </summary>
        public string TmpId { get; set; }

        public string LocalId { get; set; }

        public Type HoldingType { get; set; }
    }
}
