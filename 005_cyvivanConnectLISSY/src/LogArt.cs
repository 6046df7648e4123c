/*
 * Eight log kinds, implicitly numbered 0 to 7 in declaration order.
 */
namespace cyvivan.Connect.LISSY
{
    public enum LogArt
    {
        Kontoanlage,
        Kontoänderung,
        Kontolöschung,
        Buchung,
        Mandatanlage,
        Mandatänderung,
        Mandatlöschung,
        Mandatverlängerung
    }
}
