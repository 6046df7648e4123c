/*
 * Carries an identifier made of a vendor id, a type code and a local id, plus a flag for virtual
 * ids, and converts it to and from the text form "vendor-type-local". The constructor decodes that
 * text form, ToString encodes it again, and the Parse overloads pass the work to
 * GlobalIdExtensions.ParseGlobalId. Built-in equality and hashing look only at the local id, while
 * CompleteIdComparer also checks vendor and type. The XML members use this same text round trip,
 * so the struct can appear as the plain text content of an element.
 */
namespace cyvivan.Connect.ServiceModel 
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    public struct GlobalId : IEquatable<GlobalId>, IXmlSerializable
    {
        private string _vendorId;
        private string _typeCode;
        private string _localId;
        /// <summary>
        /// Set when the incoming local id carried VIRTUAL_ID_PREFIX; ToString puts the prefix back,
        /// but neither Equals nor CompleteIdComparer reads this flag.
        /// </summary>
        private Boolean _isVirtualId;
        const string VIRTUAL_ID_PREFIX = "$$VIRT";
        const string PLACEHOLDER_SPACE = "$$S";

        public static readonly IEqualityComparer<GlobalId> CompleteIdComparer = new CompleteIdEqualityComparer();
        /// <summary>
        /// Type codes used as the middle part of the text form.
        /// </summary>
        public static readonly string CourseType = "C";
        public static readonly string PersonType = "P";
        public static readonly string LecturerType = "L";
        public static readonly string LecturerAssignmentType = "L2C";
        public static readonly string InternalRegistrationsType = "ATT2C";
        public static readonly string StafferType = "S";
        public static readonly string StafferGroupType = "SG";
        public static readonly string VenuesType = "V";
        public static readonly string CategoriesType = "CAT";
        public static readonly string BankType = "B";
        public static readonly string TmpType = "TMP";
        public static readonly string CartGuestType = "SHG";
        public static readonly string CartUserType = "SHU";
        public static readonly string CartOfflineType = "SHO";
        public static readonly string ImageType = "I";
        public static readonly string OrganizationType = "ORG";
        public static readonly string EmailType = "EML";
        public static readonly string DocumentsType = "DOC";
        public static readonly string DatesType = "D";
        public static readonly string ReportsType = "REP";
        public static readonly string FeedbackQuestionnaireType = "FB_QNS";
        public static readonly string FeedbackQuestionType = "FB_QN";
        public static readonly string FeedbackQuestionOptionType = "FB_OPT";
        public static readonly string FeedbackResponseType = "FB_RSP";
        public static readonly string FeedbackAnswerType = "FB_ANS";

        public string VendorId { get { return _vendorId; } }
        public string TypeCode { get { return _typeCode; } }
        public string LocalId { get { return _localId; } }      

        public GlobalId(string vendorId, string typeCode, string localId)
        {
            _vendorId = vendorId;
            _typeCode = typeCode;
            // Placeholders are decoded before the prefix check, so a prefix is recognised after
            // decoding: "$$VIRTab$$Sc" becomes local id "ab c" with the virtual flag set, and
            // ToString with vendor "V1" and type "C" gives back "V1-C-$$VIRTab$$Sc".
            if (!localId.IsNullOrEmpty())
            {
                _localId = localId.Replace(PLACEHOLDER_SPACE, " ");
                if (_localId.StartsWith(VIRTUAL_ID_PREFIX))
                {
                    _localId = _localId.Substring(VIRTUAL_ID_PREFIX.Length);
                    _isVirtualId = true;
                }
                else
                {
                    _isVirtualId = false;
                }
            }
            else
            {
                // Null or empty input is stored as given, and the virtual flag stays false.
                _localId = localId;
                _isVirtualId = false;
            }
        }

        /// <summary>
        /// Treats both null and 0 as no id, so both give an empty local id; 42 gives "42".
        /// </summary>
        public GlobalId(string vendorId, string typeCode, int? localId) :
            this(vendorId, typeCode,
                   !localId.HasValue || localId.Value == 0
                ? String.Empty
                : localId.ToString())
        { }


        public override string ToString()
        {
            // An id with no local part has no text form, so callers can receive null here.
            if (string.IsNullOrEmpty(LocalId))
            {
                return null;
            }
            // Without a vendor only the bare local id is returned, with no type code, no virtual
            // prefix and no space encoding.
            if (!string.IsNullOrEmpty(VendorId))
            {
                return string.Format(
                    "{0}-{1}-{2}",
                    VendorId,
                    TypeCode,
                    (_isVirtualId ? VIRTUAL_ID_PREFIX : String.Empty) + LocalId.Replace(" ", PLACEHOLDER_SPACE));
            }
            return LocalId;
        }

        public static GlobalId Parse(string json)
        {
            return GlobalIdExtensions.ParseGlobalId(json, "", "");
        }

        public static GlobalId Parse(string input, string vendorId, string typeCode)
        {
            return GlobalIdExtensions.ParseGlobalId(input, vendorId, typeCode);
        }

        /// <summary>
        /// Every part is an empty string, so ToString returns null for this value.
        /// </summary>
        public static readonly GlobalId Empty = new GlobalId(string.Empty, string.Empty, string.Empty);

        public int ToInt()
        {
            // The conversion depends on LocalId.ToInt, so the implicit int operator below fails or
            // succeeds exactly as this call does.
            return LocalId.ToInt();
        }

        public static implicit operator int(GlobalId input)
        {
            return input.ToInt();
        }

        public static bool operator ==(GlobalId c1, GlobalId c2)
        {
            return c1.Equals(c2);
        }

        public static bool operator !=(GlobalId c1, GlobalId c2)
        {
            return !c1.Equals(c2);
        }

        public override bool Equals(object obj)
        {
            return obj is GlobalId && Equals((GlobalId)obj);
        }

        /// <summary>
        /// Only the local id counts here, after Nullify is applied to each side, so ids with
        /// different vendors or type codes can still be equal.
        /// </summary>
        public bool Equals(GlobalId other)
        {
            return string.Equals(LocalId.Nullify(), other.LocalId.Nullify());
        }

        public override int GetHashCode()
        {
            // Hashes on the local id alone, in line with Equals, and turns a null LocalId into the
            // empty string so the call cannot throw.
            return (LocalId ?? string.Empty).GetHashCode();
        }

        private class CompleteIdEqualityComparer : IEqualityComparer<GlobalId>
        {
            public bool Equals(GlobalId x, GlobalId y)
            {
                // Compares all three parts, each after Nullify; the hash below uses the full
                // ToString text instead.
                return string.Equals(x.LocalId.Nullify(), y.LocalId.Nullify()) &&
                       string.Equals(x.VendorId.Nullify(), y.VendorId.Nullify()) &&
                       string.Equals(x.TypeCode.Nullify(), y.TypeCode.Nullify());
            }

            public int GetHashCode(GlobalId obj)
            {
                return (obj.ToString() ?? string.Empty).GetHashCode();
            }
        }

        #region "xml parsing / writing"
        XmlSchema IXmlSerializable.GetSchema() { return null; }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            // An element such as <x/> has no content and no end tag, so the flag is taken before
            // ReadStartElement moves past it, and the fields keep their current values.
            Boolean isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!isEmptyElement)
            {
                // Parses with an empty vendor and type code, so the element text itself must hold
                // the vendor and type parts.
                var innerValue = Parse(reader.ReadContentAsString());
                _vendorId = innerValue.VendorId;
                _typeCode = innerValue.TypeCode;
                _localId = innerValue.LocalId;
                _isVirtualId = innerValue._isVirtualId;
                reader.ReadEndElement();
            }
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // Writes the ToString form straight into the element, the same text form that ReadXml
            // parses back.
            writer.WriteRaw(ToString());
        }

        #endregion
    }
}
