/*
 * Holds the inputs for booking one participant into one course. The constructor stores the core
 * booking fields and ensures Zahlform is never null. The record objects (Kurs, Teilnehmer), the
 * module and order-detail fields, Attendant, ExtraFees and the remaining flags are left for the
 * caller to assign after construction.
 */
using System;
using System.Collections.Generic;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public class AnmeldenParams
    {
        /// <summary>
        /// Only the ids are stored; the KURS and TEILNEHMER_DATA objects stay null until set.
        /// Numeric ids default to 0 and reference arguments such as anmeldungen, discountDetails,
        /// info and notiz are kept as passed, null included.
        /// </summary>
        public AnmeldenParams(int kursId, int teilnId, int menge = 1, string zielStatus = "Angemeldet", ZahlformContainer zahlform = null, string anmeldeart = "Persönlich", string debitor = "Teilnehmer",
            int kontoId = 0, string rechnung = "Teilnehmer", int rechnungId = 0, int firmaId = 0, List<ANMELDUNG> anmeldungen = null, bool platzreservierungsmodus = false, DiscountDetails discountDetails = null, string info = null, string notiz = null, int tan=0, long orderId=0)
        {
            this.KursId = kursId;
            this.TeilnId = teilnId;
            // A missing payment container, or one that reports IsEmpty, is replaced by an
            // "Abbuchung" container with a null second argument, so Zahlform is never null after
            // construction.
            if (zahlform == null || zahlform.IsEmpty())
            {
                this.Zahlform = new ZahlformContainer("Abbuchung", null);
            }
            else
            {
                this.Zahlform = zahlform;
            }
            this.KontoId = kontoId;
            this.RechnungId = rechnungId;
            this.ZielStatus = zielStatus;
            this.FirmaId = firmaId;
            this.Menge = menge;
            this.Platzreservierungsmodus = platzreservierungsmodus;
            this.Anmeldungen = anmeldungen;
            this.Anmeldeart = anmeldeart;
            this.Rechnung = rechnung;
            this.Debitor = debitor;
            this.DiscountDetails = discountDetails;
            this.Info = info;
            this.Notiz = notiz;
            this.Tan = tan;
            this.OrderId = orderId;
        }

        public KURS Kurs { get; set; }

        public int KursId { get; set; }

        public TEILNEHMER_DATA Teilnehmer { get; set; }

        public int TeilnId { get; set; }

        public ZahlformContainer Zahlform { get; set; }

        public int KontoId { get; set; }

        public int RechnungId { get; set; }

        public string ZielStatus { get; set; }

        public int FirmaId { get; set; }

        public int Menge { get; set; }

        public string Info { get; set; }

        public string Notiz { get; set; }

        public bool Platzreservierungsmodus { get; set; }

        public List<ANMELDUNG> Anmeldungen { get; set; }

        public string Anmeldeart { get; set; }

        public string Debitor { get; set; }

        public string Rechnung { get; set; }

        public DiscountDetails DiscountDetails { get; set; }

        /// <summary>
        /// Delegate from one SQL string to another; it is not set by the constructor, so it is null
        /// unless the caller assigns it.
        /// </summary>
        public Func<string, string> TranslateSql { get; set; }

        public int Tan { get; set; }

        public Int64 OrderId { get; set; }

        public bool IsMainModule { get; set; }

        public OrderDetailType Type { get; set; }

        /// <summary>
        /// Nullable and not set by the constructor, so it stays null unless assigned, as does
        /// SubModuleCount.
        /// </summary>
        public int? MainModuleId { get; set; }

        public int? SubModuleCount { get; set; }

        /// <summary>
        /// Only used when booking from an IOrderDetailContainer
        /// </summary>
        public InternalOrderDetail OrderDetail { get; set; }

        public Attendant Attendant { get; set; }

        public List<CourseFee> ExtraFees { get; set; }

        public string Quelle { get; set; }

        public bool AllowReductionOfSeats { get; set; }

        public bool CoopRegistration { get; set; }
    }
}
