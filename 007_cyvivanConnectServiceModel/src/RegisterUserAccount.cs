using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    ///     Request to create a new user account
    /// </summary>
    [Route("/register")]
    [Route("/register/{UserName}/{Email}/{Password}/{FirstName}/{LastName}/{BaseLink}")]
    [DataContract]
    [MqRequest("auth")]
    public class RegisterUserAccount : EncryptableRequestBase<RegisterUserAccountResponse>
    {
        /// <summary>
        ///     UserName, should normally be email of user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UserName", DataType = "string", Description = "UserName. Should normally be email of user.", IsRequired = true)]
        public string UserName { get; set; }

        /// <summary>
        ///     Requested type
        /// </summary>
        [ApiMember(Name = "RequestedType", IsRequired = false, Description = "Requested type", DataType = "UserAccountRole")]
        [DataMember]
        public UserAccountRole RequestedType { get; set; }

        /// <summary>
        ///     Email adress of user, if user name does not already contain user's email adress.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Email", DataType = "string", Description = "Email adress of user, if user name does not already contain user's email adress.", IsRequired = false)]
        public string Email { get; set; }

        /// <summary>
        ///     Password of user account
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Password", DataType = "string", Description = "Password of user account", IsRequired = true)]
        public string Password { get; set; }

        /// <summary>
        ///     First name (Vorname) of current user
        /// </summary>
        [DataMember]
        [ApiMember(Name = "FirstName", DataType = "string", Description = "First name.", IsRequired = true)]
        public string FirstName { get; set; }

        /// <summary>
        ///     Last name (Nachname) of current user
        /// </summary>
        [DataMember]
        [ApiMember(Name = "LastName", DataType = "string", Description = "Last name", IsRequired = true)]
        public string LastName { get; set; }

        /// <summary>
        ///     Title (Anrede) of current user
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Title", DataType = "string", Description = "Title", IsRequired = false)]
        public string Title { get; set; }

        /// <summary>
        ///     Gender (Geschlecht) of current user
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Gender", DataType = "string", Description = "Gender (m/f/d or m/w/d)", IsRequired = false)]
        public string Gender { get; set; }

        /// <summary>
        ///     Birthday of current user
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DateOfBirth", DataType = "DateTime", Description = "Birthday", IsRequired = false)]
        public DateTime? DateOfBirth { get; set; }

        /// <summary>
        ///     Base url of the client, which is passed as a part of the double-opt-in link
        /// </summary>
        [DataMember]
        [ApiMember(Name = "BaseLink", DataType = "string", Description = "Base url for double-opt-in login", IsRequired = false)]
        public string BaseLink { get; set; }

        /// <summary>
        ///     Phone number of current user
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Phone", IsRequired = true, Description = "Telephone number", DataType = "string")]
        public string Phone { get; set; }

        /// <summary>
        ///     Mobile number of current user
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Mobile1", IsRequired = true, Description = "Mobile number", DataType = "string")]
        public string Mobile { get; set; }

        /// <summary>
        ///     Fax number of current user
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Fax", IsRequired = true, Description = "Fax number", DataType = "string")]
        public string Fax { get; set; }

        /// <summary>
        ///     CareOf (c/o)
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CareOf", DataType = "string", Description = "CareOf", IsRequired = false)]
        public string CareOf { get; set; }

        /// <summary>
        ///     Street
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Street", DataType = "string", Description = "Street", IsRequired = false)]
        public string Street { get; set; }

        /// <summary>
        ///     StreetNumber
        /// </summary>
        [DataMember]
        [ApiMember(Name = "StreetNumber", DataType = "string", Description = "StreetNumber", IsRequired = false)]
        public string StreetNumber { get; set; }

        /// <summary>
        ///     Postal code
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PostalCode", DataType = "string", Description = "PostalCode", IsRequired = false)]
        [Size(max = 10)]
        public string PostalCode { get; set; }

        /// <summary>
        ///     City
        /// </summary>
        [DataMember]
        [ApiMember(Name = "City", DataType = "string", Description = "City", IsRequired = false)]
        public string City { get; set; }

        /// <summary>
        ///     Country
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Country", DataType = "string", Description = "Country, e.g. Deutschland", IsRequired = true)]
        public string Country { get; set; }

        /// <summary>
        /// Optional free-form fields. Null means no extra data.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DynamicData", IsRequired = false, Description = "Dynamic fields for extra content.", DataType = "IDictionary<string, object>")]
        public IDictionary<string, object> DynamicData { get; set; }

        /// <summary>
        /// Kept out of the contract because it is derived from UserName.
        /// </summary>
        [IgnoreDataMember]
        public string Sid
        {
            // The user name serves as the context id of the request.
            get { return UserName; }
        }

        /// <summary>
        /// Replaces Password in place, so running this twice encrypts the value twice. The second
        /// route also puts Password in the URL path, where it appears before any encryption.
        /// </summary>
        protected override void encryptContent()
        {
            // Only Password is encrypted. Names, address and contact data are sent as given.
            Password = encryptString(Password);
        }

        /// <summary>
        /// Must mirror encryptContent and run once on a value that was encrypted once.
        /// </summary>
        protected override void decryptContent()
        {
            // After this call, Password holds plain text again.
            Password = decryptString(Password);
        }
    }
}
