/*
 * Explicit numbers: LogOut 0, LogIn 1, the Open actions 10 to 120 in steps of ten, and Insert
 * 1001, Update 1002.
 */
namespace cyvivan.Connect.LISSY
{
    public enum LogUserAction
    {
        LogOut = 0,
        LogIn = 1,
        OpenTeilnehmerP = 10,
        OpenDozentP = 20,
        OpenFirma = 30,
        OpenSchulen = 40,
        OpenKurs = 50,
        OpenVerraum = 60,
        OpenAnmeldung = 70,
        OpenPauschalanmeldung = 80,
        OpenDozent2Kurs = 90,
        OpenRaum2Kurs = 100,
        OpenTextverarbeitung = 110,
        OpenAbrechnung = 120,
        Insert = 1001,
        Update = 1002
    }
}
