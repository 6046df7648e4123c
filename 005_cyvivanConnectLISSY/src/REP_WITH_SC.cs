/*
 * Extends the REP report row with the string columns REPSC_PRE, REPSC_POST, BGRP_BEZ and
 * REP_STYPBEZ, and serializes each row as an XML element named Liste.
 */
using System.Xml.Serialization;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace cyvivan.Connect.LISSY
{
    [XmlRoot(ElementName = XML_NODE_NAME)]
    public class REP_WITH_SC : REP
    {
        public const string XML_ROOT_NAME = "Listen";
        public const string XML_NODE_NAME = "Liste";

        public string REPSC_PRE { get; set; }

        public string REPSC_POST { get; set; }
        
        public string BGRP_BEZ { get; set; }
        
        public string REP_STYPBEZ { get; set; }
        
        /// <summary>
        /// Excluded from OrmLite table mapping, so it is never read from or written to the
        /// database.
        /// </summary>
        [Ignore]
        public string SEL_QUERY_NAME { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"{Id}-{REP_FLABEL}";
        }
    }
}
