/*
 * Builds a course registration document for an order, serialized through the DataContract
 * attributes below. The root holds one registration with a master-data block for a person and a
 * list of courses. The order constructor picks that person, fills bank, billing, privacy and
 * newsletter fields, then adds courses in one of two modes: a single order detail passed in, or
 * all order details that concern the order's main person. CreateCourseAndAttendants builds each
 * course entry, adds further registrations for co-attendants and extra quantity, sets the detail's
 * booking status and writes a protocol entry. Finally the order's booking status is aggregated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.Text;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using cyvivan.Connect.ServiceModel.Extensions;

namespace cyvivan.Connect.Privoria.Entities
{
    [DataContract(Name = "ANMELDUNGEN")]
    public class  XmlAnmeldung
    {
        /// <summary>
        /// The only content of the root element. It is filled by the order constructor and stays
        /// null when the parameterless constructor is used.
        /// </summary>
        [DataMember] Anmeldung ANMELDUNG { get; set; }

        [DataContract]
        class Anmeldung
        {
            /// <summary>
            /// The explicit Order values fix the element sequence. Members without Order are
            /// written alphabetically by DataContract serialization, so new members need an Order
            /// to land in the intended place.
            /// </summary>
            [DataMember(Order = 1)]
            public Stammdaten STAMMDATEN { get; set; }
            [DataMember(Order = 2)]
            public List<Kurs> KURSE { get; set; }
        }

        [DataContract]
        class Stammdaten
        {
            public Stammdaten()
            {
            }
            
            /// <summary>
            /// Maps a person to master data. TNR is set only when the local id does not parse as a
            /// GUID; otherwise it stays null and no TNR element is written.
            /// </summary>
            public Stammdaten(Person person)
            {
                if (!Guid.TryParse(person.PersonId.LocalId, out _))
                    TNR = person.PersonId.ToInt();

                NAME = person.LastName;
                VORNAME = person.FirstName;
                // Concatenation turns null parts into empty text, so a missing number gives
                // "street " and a fully missing address gives a single space. That value is not
                // null, so the element is still written.
                STRASSE = person.Street + " " + person.StreetNumber;
                ORT = person.PostalCode + " " + person.City;
                GESCHLECHT = person.Gender;
                if (person.DateOfBirth.HasValue)
                {
                    // The dots in the format are literal, so a birth date becomes
                    // day.month.four-digit-year, and GEBJAHR holds just the four-digit year.
                    // Without a birth date both fields stay null and are omitted.
                    GEBDATUM = person.DateOfBirth.Value.ToString("dd.MM.yyyy");
                    GEBJAHR = person.DateOfBirth.Value.ToString("yyyy");
                }

                KOMMUNIKATION = new List<KommunikationsEintrag>();
                // Null entries and entries whose value is blank after trimming are skipped.
                // KOMMUNIKATION is always a list, possibly empty, and an empty list is not null,
                // so its element is still emitted.
                foreach (var contact in person.ContactInformation.Safe().Where(c => c!=null && !c.Value.IsNullOrEmptyAfterTrim()))
                {
                    KOMMUNIKATION.Add(new KommunikationsEintrag
                    {
                        KOMMART = UserAccountMapping.ToKommunikationsArt(contact.Type),
                        KOMMBEZ = contact.Label,
                        KOMMWERT = contact.Value
                    });
                }
                
            }

            /// <summary>
            /// EmitDefaultValue = false drops members that are null (or 0 for non-nullable
            /// numbers), so every field the constructors leave unset is absent from the output.
            /// </summary>
            [DataMember(Order = 1, EmitDefaultValue = false)] public string NAME { get; set; }
            [DataMember(Order = 2, EmitDefaultValue = false)] public string VORNAME { get; set; }
            [DataMember(Order = 3, EmitDefaultValue = false)] public string STRASSE { get; set; }
            [DataMember(Order = 4, EmitDefaultValue = false)] public int? TNR { get; set; }
            [DataMember(Order = 5, EmitDefaultValue = false)] public string ORT { get; set; }
            [DataMember(Order = 6, EmitDefaultValue = false)] public string GESCHLECHT { get; set; }
            [DataMember(Order = 7, EmitDefaultValue = false)] public string GEBDATUM { get; set; }
            [DataMember(Order = 8, EmitDefaultValue = false)] public string GEBJAHR { get; set; }
            [DataMember(Order = 9, EmitDefaultValue = false)] public string RECHADR1 { get; set; }
            [DataMember(Order = 10, EmitDefaultValue = false)] public string RECHADR2 { get; set; }
            [DataMember(Order = 11, EmitDefaultValue = false)] public string RECHADR3 { get; set; }
            [DataMember(Order = 12, EmitDefaultValue = false)] public string IBAN { get; set; }
            [DataMember(Order = 13, EmitDefaultValue = false)] public string BIC { get; set; }
            [DataMember(Order = 14, EmitDefaultValue = false)] public string BANKBEZ { get; set; }
            [DataMember(Order = 15, EmitDefaultValue = false)] public string KONTOINH { get; set; }
            [DataMember(Order = 16, EmitDefaultValue = false)] public string BEMERKUNG { get; set; }
            [DataMember(Order = 17, EmitDefaultValue = false)] public string NEWSL_ERLAUBT { get; set; }
            [DataMember(Order = 18, EmitDefaultValue = false)] public string NEWSL_BEMERK { get; set; }
            [DataMember(Order = 19, EmitDefaultValue = false)] public string DSE_UNTERSCHRIEBEN_DATUM { get; set; }
            [DataMember(Order = 20, EmitDefaultValue = false)] public List<KommunikationsEintrag> KOMMUNIKATION { get; set; }
        }

        /// <summary>
        /// Without Order values the members serialize alphabetically as KOMMART, KOMMBEZ, KOMMWERT.
        /// KOMMART and KOMMBEZ are written even when null, while KOMMWERT is omitted when null.
        /// </summary>
        [DataContract(Name = "KOMMUNIKATIONSEINTRAG")]
        class KommunikationsEintrag
        {
            [DataMember] public string KOMMART { get; set; }
            [DataMember(EmitDefaultValue = false)] public string KOMMWERT { get; set; }
            [DataMember] public string KOMMBEZ { get; set; }
        }

        [DataContract(Name="KURS")]
        class Kurs
        {
            [DataMember(Order = 1)] public string KURSNUMMER { get; set; }
            [DataMember(Order = 2)] public string STATUS { get; set; }
            [DataMember(Order = 3, EmitDefaultValue = false)] public string KURSGEBUEHR { get; set; }
            /// <summary>
            /// Because default values are suppressed, ANZAHL would be omitted at 0.
            /// CreateCourseAndAttendants always sets it to 1.
            /// </summary>
            [DataMember(Order = 4, EmitDefaultValue = false)] public int ANZAHL { get; set; }
            [DataMember(Order = 5, EmitDefaultValue = false)] public string ABW_NAME { get; set; }
            [DataMember(Order = 6, EmitDefaultValue = false)] public string ABW_VORNAME { get; set; }
            [DataMember(Order = 7, EmitDefaultValue = false)] public string ABW_GESCHLECHT { get; set; }
            [DataMember(Order = 8, EmitDefaultValue = false)] public string ABW_GEBDATUM { get; set; }
            [DataMember(Order = 9, EmitDefaultValue = false)] public string ABW_IBAN { get; set; }
            [DataMember(Order = 10, EmitDefaultValue = false)] public string ABW_BIC { get; set; }
            [DataMember(Order = 11, EmitDefaultValue = false)] public string ABW_BANKBEZ { get; set; }
            [DataMember(Order = 12, EmitDefaultValue = false)] public string ABW_KONTOINH { get; set; }
            [DataMember(Order = 13, EmitDefaultValue = false)] public int? ABW_TNR { get; set; }
            [DataMember(Order=14, EmitDefaultValue = false)] public string ABW_STRASSE { get; set; }
            [DataMember(Order=15, EmitDefaultValue = false)] public string ABW_PLZ { get; set; }
            [DataMember(Order=16, EmitDefaultValue = false)] public string ABW_ORT { get; set; }
            [DataMember(Order=17, EmitDefaultValue = false)] public string ABW_EMAIL { get; set; }
            [DataMember(Order=18, EmitDefaultValue = false)] public string ABW_TELEFON { get; set; }
            [DataMember(Order = 19, EmitDefaultValue = false)] public List<WeiterAnm> WEITEREANM { get; set; }
        }
        
        /// <summary>
        /// An additional registration on a course. TYP is "K" or "M". WEITERSTAMM is null, and so
        /// omitted, for entries created only from quantity or for attendants without a loaded
        /// person.
        /// </summary>
        [DataContract(Name = "WEITERANM")]
        class WeiterAnm 
        {
            [DataMember(Order = 1)] public string TYP { get; set; }
            [DataMember(Order = 2, EmitDefaultValue = false)] public string KURSGEBUEHR { get; set; }
            [DataMember(Order = 3, EmitDefaultValue = false)] public Stammdaten WEITERSTAMM { get; set; }
        }

        public XmlAnmeldung() { }
        
        /// <summary>
        /// In single-detail mode the master-data person is the first attendant that has a Person,
        /// except in SubscribeOffer mode, where the order's main person is used. If that yields
        /// null, an exception is thrown before anything is built. Without singleOdInfo the main
        /// person is used.
        /// </summary>
        public XmlAnmeldung(InternalOrder order, InternalOrderDetailInfo singleOdInfo = null)
        {
            var paymentMethod = order.PaymentDetails.PaymentMethod;
            var mainPerson = order.UserAccountPerson; // relevant for offer
            var mainPersonBank = order.BankAccount;
            var receiverBank = order.BankAccountHolderPerson;
            var recipient = order.BillingRecipientPerson; //Rechnungsempfänger
            Person singleOdInfoPerson = null;

            if (singleOdInfo != null)
            {
                singleOdInfoPerson = singleOdInfo.OrderDetail.RegistrationMode != RegistrationMode.SubscribeOffer
                    ? singleOdInfo.OrderDetail.Attendants?.FirstOrDefault(x => x.Person != null)?.Person
                    : mainPerson;
                if (singleOdInfoPerson == null)
                    throw new Exception($"Xml-Order: Cannot find new main person for orderdetail {singleOdInfo.OrderDetail.CourseId.LocalId}");
            }

            var stammdaten = new Stammdaten(singleOdInfoPerson ?? mainPerson);

            // Bank data goes into the master data only in whole-order mode, and only when both the
            // bank account and its holder person exist. In single-detail mode it goes per course
            // instead (see below).
            if (singleOdInfoPerson == null && mainPersonBank != null && receiverBank != null)
            {
                stammdaten.IBAN = mainPersonBank.Iban;
                stammdaten.BIC = mainPersonBank.Bic;
                stammdaten.BANKBEZ = mainPersonBank.BankName;
                stammdaten.KONTOINH = receiverBank.FirstName + " " + receiverBank.LastName;
            }

            // In single-detail mode a billing address is written whenever a recipient exists. In
            // whole-order mode it is written only when the recipient is a different person from
            // the main person.
            if (recipient != null && (singleOdInfoPerson != null || !mainPerson.PersonId.Equals(recipient.PersonId)))
            {
                stammdaten.RECHADR1 = recipient.FirstName + " " + recipient.LastName;
                stammdaten.RECHADR2 = recipient.Street + " " + recipient.StreetNumber;
                stammdaten.RECHADR3 = recipient.PostalCode + " " + recipient.City;
            }

            if (order.PrivacyPolicy)
            {
                // Uses the order date, or the current local time if there is none, formatted as
                // day.month.year hours:minutes.
                stammdaten.DSE_UNTERSCHRIEBEN_DATUM = order.OrderDate.HasValue ? order.OrderDate.Value.ToString("dd.MM.yyyy HH:mm") : DateTime.Now.ToString("dd.MM.yyyy HH:mm");
            }

            if (order.Newsletter)
            {
                stammdaten.NEWSL_ERLAUBT = "J";
                stammdaten.NEWSL_BEMERK = "Erteilt bei Internetanmeldung";
            }

            stammdaten.BEMERKUNG = order.Note;

            // KURSE starts empty and stays empty if every course fails, because failed courses
            // return null and are not added.
            ANMELDUNG = new Anmeldung
            {
                STAMMDATEN = stammdaten,
                KURSE = new List<Kurs>()
            };

            if (singleOdInfo != null)
            {
                var orderDetail = singleOdInfo.OrderDetail;

                var odMainPersonId = orderDetail.Attendants?.FirstOrDefault(a => a.PersonId == singleOdInfoPerson.PersonId);

                XmlAnmeldung.Kurs kursAnm = CreateCourseAndAttendants(order, orderDetail, singleOdInfoPerson.PersonId);

                // Deviating-payer data is set per course only for PaymentMethod.Accountant and
                // only when the course entry, bank account and holder all exist.
                if (paymentMethod == PaymentMethod.Accountant && kursAnm != null && mainPersonBank != null && receiverBank != null)
                {//Abweichender Zahler
                    FillAbwBankInformation(kursAnm, mainPersonBank, receiverBank);
                }

                if (kursAnm != null)
                    ANMELDUNG.KURSE.Add(kursAnm);

            }
            else
            {
                // Selects main modules of type Module, plus any detail where the main person is an
                // attendant. A detail matching both conditions is still listed once, since Where
                // filters each item once.
                var odInfos =
                order.GetOrderDetailInfos().Where(x => (x.OrderDetail.IsMainModule && x.OrderDetail.Type == OrderDetailType.Module)
                                                       || (x.OrderDetail.HasAttendants && x.OrderDetail.Attendants.Any(a => a.PersonId == mainPerson.PersonId))
                                                       );

                foreach (var singleOrderDetailInfo in odInfos)
                {
                    var orderDetail = singleOrderDetailInfo.OrderDetail;

                    var odMainPersonId = orderDetail.Attendants
                        ?.FirstOrDefault(a => a.PersonId == mainPerson.PersonId);

                    XmlAnmeldung.Kurs kursAnm = CreateCourseAndAttendants(order, orderDetail, mainPerson.PersonId);

                    if (kursAnm != null)
                        ANMELDUNG.KURSE.Add(kursAnm);
                }
            }

            // Must run after the loop, because CreateCourseAndAttendants sets each detail's
            // BookingStatus to Completed or Failed.
            order.AggregateBookingStatus();
        }

        /// <summary>
        /// Copies the bank data and the holder person's details into the course's ABW_ fields. The
        /// account holder is formatted as "first last". The phone is the phone entry for the second
        /// argument 1, falling back to the mobile entry when the phone value is null or whitespace.
        /// </summary>
        private void FillAbwBankInformation(Kurs kurs, BankAccount mainPersonBank, Person person)
        {
            kurs.ABW_BIC = mainPersonBank.Bic;
            kurs.ABW_IBAN = mainPersonBank.Iban;
            kurs.ABW_BANKBEZ = mainPersonBank.BankName;
            kurs.ABW_KONTOINH = person.FirstName + " " + person.LastName;

            kurs.ABW_VORNAME = person.FirstName;
            kurs.ABW_NAME = person.LastName;
            kurs.ABW_GESCHLECHT = person.Gender;
            kurs.ABW_ORT = person.City;
            kurs.ABW_PLZ = person.PostalCode;
            kurs.ABW_STRASSE = person.Street + " " + person.StreetNumber;
            if (person.DateOfBirth.HasValue)
                kurs.ABW_GEBDATUM = person.DateOfBirth.Value.ToString("dd.MM.yyyy");
            kurs.ABW_EMAIL = person.GetFirstEmail();
            var telephone = person.GetContactValue(ContactEntryType.phone, 1);
            if (string.IsNullOrWhiteSpace(telephone))
            {
                telephone = person.GetContactValue(ContactEntryType.mobil, 1);
            }
            kurs.ABW_TELEFON = telephone;

        }

        /// <summary>
        /// Returns the course entry or null on any exception. For example, with a main attendant of
        /// quantity 3 and one other attendant in Child mode, the result is one "K" entry with that
        /// attendant's master data, then two bare "M" entries.
        /// </summary>
        private Kurs CreateCourseAndAttendants(InternalOrder order, InternalOrderDetail orderDetail, GlobalId odMainPersonId)
        {
            try
            {
                // If Attendants is null, the Where below throws. The catch then marks the detail
                // Failed and the method returns null.
                var weiterAktArray = new List<WeiterAnm>();

                // alle Teilnehmer, bis auf Hauptteilnehmer, der als der Person selbst im Kurs steht
                foreach (var attendant in orderDetail.Attendants.Where(a => a.PersonId != odMainPersonId))
                {
                    // TYP depends only on the detail's registration mode, so all co-attendants of
                    // one course share the same type.
                    var weiterAkt = new WeiterAnm
                    {
                        TYP = orderDetail.RegistrationMode.IsIn(new[] { RegistrationMode.Child }) ? "K" : "M",
                        WEITERSTAMM = attendant.Person == null ? null : new Stammdaten(attendant.Person)
                        {
                            BEMERKUNG = attendant.Note
                        }
                    };
                    weiterAktArray.Add(weiterAkt);
                }
                var quantity = 0;

                // sind auf Hauptteilnehmer mehrere Teilnehmer registriert, dann werden daraus weitere Anmeldungen für den gleichen Teilnehmer konstruiert
                foreach (var attendant in orderDetail.Attendants.Where(a => a.PersonId == odMainPersonId))
                {
                    // Quantities of every attendant entry with the main person's id are summed, so
                    // duplicate entries for that person add up.
                    quantity += attendant.Quantity;
                }
                // A total of 0 or 1 adds nothing. A total of n adds n−1 entries, because the
                // course entry itself counts as the first registration.
                if (quantity > 1)
                {
                    for (int i = 1; i < quantity; i++)
                    {
                        weiterAktArray.Add(new WeiterAnm { TYP = "M" });
                    }
                }

                var kurs = new Kurs
                {
                    KURSNUMMER = orderDetail.CourseId.LocalId,
                    ANZAHL = 1,
                    STATUS = "A"
                };
                // WEITEREANM is left null when there are no entries, so the element is omitted
                // rather than written empty.
                if (weiterAktArray.Count > 0)
                    kurs.WEITEREANM = weiterAktArray;


                //Status als initiale Anmeldung setzen 
                orderDetail.BookingStatus = BookingStatus.Completed;

                // This runs after the status is set to Completed. If it throws, the catch
                // overrides the status with Failed.
                order.AddProtocol(
                    "XML Anmeldung",
                    $"XML Anmeldung für Benutzer {order.UserAccount} zu Kurs {orderDetail.Course} mit Status 'A' wurde angelegt.",
                    "sucess.booking.xml.course", ProtocolRecipient.Admin);

                return kurs;
            }
            catch (Exception)
            {
                // A failure is recorded in the protocol and the detail's status becomes Failed.
                // The null return makes both constructor branches skip this course.
                order.AddProtocol(
                    "XML Anmeldung",
                    $"XML Anmeldung für Benutzer {order.UserAccount} zu Kurs {orderDetail.Course} mit Status 'A' konnte nicht angelegt werden.",
                    "error.booking.xml.course",
                    ProtocolRecipient.Admin
                );
                orderDetail.BookingStatus = BookingStatus.Failed;
            }

            return null;
        }
    }
}
