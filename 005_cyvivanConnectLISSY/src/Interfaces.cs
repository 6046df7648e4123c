namespace cyvivan.Connect.LISSY
{
    using System;
    using cyvivan.Connect.ServiceModel;

    /// <summary>
    /// Inputs for working out a due date, given either relative or absolute.
    /// </summary>
    public interface IComputeDueDateOptions
    {
        /// <summary>
        /// Relative Fälligkeit
        /// </summary>
        string FaelligkeitRelativ { get; }

        /// <summary>
        /// Absolute Fälligkeit
        /// </summary>
        DateTime? FaelligkeitAbsolut { get; set; }

        /// <summary>
        /// Wir verlassen uns darauf, daß bereits das korrekte Datum hier übergeben wurde.
        /// Also Uhrzeit bereits auf Min bzw Max gesetzt.
        /// </summary>
        DateTime? KursBeginn { get; }

        /// <summary>
        /// Wir verlassen uns darauf, daß bereits das korrekte Datum hier übergeben wurde.
        /// Also Uhrzeit bereits auf Min bzw Max gesetzt.
        /// </summary>
        DateTime? KursEnde { get; }

        /// <summary>
        /// Wir verlassen uns darauf, daß bereits das korrekte Datum hier übergeben wurde.
        /// Also Uhrzeit bereits auf Min bzw Max gesetzt.
        /// </summary>
        DateTime? AnmeldeDatum { get; }
    }

    public interface IErtrag
    {
        /// <summary>
        /// Income booking; Clone returns a separate IErtrag instance.
        /// </summary>
        string AUTO { get; set; }

        /// <summary>
        /// Bei Neuanlage muss 'DATUM' gesetzt werden.
        /// </summary>
        DateTime? DATUM { get; set; }

        int ERTRAG_ID { get; set; }

        int? LFD { get; set; }

        /// <summary>
        /// Bei Neuanlage muss 'PREIS' gesetzt werden.
        /// </summary>
        decimal? PREIS { get; set; }

        string TYP { get; set; }

        /// <summary>
        /// Man muss evtl. vorher 'ZahlplanNew' für die Sparte bestimmen.
        /// </summary>
        string ZAHLUNGSPLAN { get; set; }

        IErtrag Clone();
    }

    /// <summary>
    /// Adds the new division's payment plan and the discount type to the due date inputs.
    /// </summary>
    public interface IPaymentScheduleOptions : IComputeDueDateOptions
    {
        /// <summary>
        /// Zahlungsplan der neuen Sparte.
        /// </summary>
        string ZahlplanNeu { get; set; }

        DiscountType ErmTyp { get; set; }
    }

    /// <summary>
    /// Common person fields; AKTIV, SPERRE and ASPERRE are strings, not bools.
    /// </summary>
    public interface IPerson
    {
        string NR { get; set; }

        string NAME { get; set; }

        string VORNAME { get; set; }

        string STRASSE { get; set; }

        string PLZ { get; set; }

        string ORT { get; set; }

        string LAND { get; set; }

        string ANREDE { get; set; }

        string TITEL { get; set; }

        string GESCHLECHT { get; set; }

        DateTime? GEBDAT { get; set; }

        string EMAIL { get; set; }

        string HANDY { get; set; }

        string FAX { get; set; }

        string TELEFON { get; set; }

        string TELEFON2 { get; set; }

        string ASPERRE { get; set; }

        string SPERRE { get; set; }

        string AKTIV { get; set; }

        string AKTIV_GRUND { get; set; }

        string ADRZUSATZ { get; set; }
    }
}
