/*
 * Shared contract for person-style records: an integer key NR plus name, address, bank and
 * display-contact fields, all held as strings. TEILNEHM implements it, so code typed against this
 * interface can read or set these columns without knowing the concrete entity.
 */
namespace cyvivan.Connect.Privoria.Entities
{
    public interface IPerson
    {
        /// <summary>
        /// Integer key; TEILNEHM marks it as its required primary key.
        /// </summary>
        int NR { get; set; }
        string ANREDE { get; set; }
        string ANSPRACHE { get; set; }
        string NAME_TITEL { get; set; }
        string NAME { get; set; }
        string VORNAME { get; set; }
        string NAME_VORNAME { get; set; }
        string SUCHBEGRIFF { get; set; }
        string ZUSATZ { get; set; }
        string ZUSATZ2 { get; set; }
        string STRASSE { get; set; }
        string ORT { get; set; }
        string NATION { get; set; }
        string GESCHLECHT { get; set; }
        string BERUF { get; set; }
        string BANKBEZ { get; set; }
        string BIC { get; set; }
        string BLZ { get; set; }
        string IBAN { get; set; }
        string KONTO { get; set; }
        string SEPA { get; set; }
        string KONTONAME { get; set; }
        string EMAIL_ANZEIGE { get; set; }
        string MOBIL_ANZEIGE { get; set; }
        string FAX_ANZEIGE { get; set; }
        string TEL_ANZEIGE { get; set; }
        string TEL2_ANZEIGE { get; set; }
    }
}
