using System;
using System.Text;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
    /// <summary>
    /// The texts LISSY keeps per object id (SID): the note (NOTIZ: VALUE as RTF, VALUEPLAIN as
    /// plain text), the content (INHALT) and the web text (WEB.beschreibung).
    /// </summary>
    public static class NotizExtensions
    {
        public static string GetNotizPlain(this IOrmLiteDbContext db, int sid) => db.Connection.Single<NOTIZ>(x => x.SID == sid)?.VALUEPLAIN;

        public static string GetNotizRtf(this IOrmLiteDbContext db, int sid) => db.Connection.Single<NOTIZ>(x => x.SID == sid)?.VALUE;

        /// <summary>
        /// Sets the plain note (appended on a new line when <paramref name="append"/>); the RTF
        /// note becomes <paramref name="rtf"/>, or the plain text as RTF.
        /// </summary>
        public static void SetNotizPlain(this IOrmLiteDbContext db, int sid, string text, bool append = false, string rtf = null)
        {
            var notiz = GetOrCreateNotiz(db, sid);
            notiz.VALUEPLAIN = append && !string.IsNullOrEmpty(notiz.VALUEPLAIN) ? notiz.VALUEPLAIN + "\r\n" + text : text;
            notiz.VALUE = rtf ?? notiz.VALUEPLAIN.ToRtf();
            db.Connection.Save(notiz);
        }

        public static void SetNotizRtf(this IOrmLiteDbContext db, int sid, string rtf)
        {
            var notiz = GetOrCreateNotiz(db, sid);
            notiz.VALUE = rtf;
            db.Connection.Save(notiz);
        }

        public static string GetWebtext(this IOrmLiteDbContext db, int sid) => db.Connection.Single<WEB>(x => x.sid == sid)?.beschreibung;

        public static void SetWebtext(this IOrmLiteDbContext db, int sid, string text)
        {
            var web = db.Connection.Single<WEB>(x => x.sid == sid) ?? new WEB { Id = db.GetNextId(), sid = sid };
            web.beschreibung = text;
            db.Connection.Save(web);
        }

        /// <summary>Sets the second content text (INHALT.VALUE2) of the object.</summary>
        public static void SetInhalt2(this IOrmLiteDbContext db, int sid, string text)
        {
            var inhalt = db.Connection.Single<INHALT>(x => x.SID == sid) ?? new INHALT { Id = db.GetNextId(), SID = sid, ROWID = Guid.NewGuid() };
            inhalt.VALUE2 = text;
            db.Connection.Save(inhalt);
        }

        /// <summary>Plain text as an RTF document: one paragraph per line, RTF's special characters escaped.</summary>
        public static string ToRtf(this string text)
        {
            if (text == null)
                return null;
            var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\f0 ");
            foreach (var c in text.Replace("\r\n", "\n"))
            {
                if (c == '\\' || c == '{' || c == '}')
                    rtf.Append('\\').Append(c);
                else if (c == '\n')
                    rtf.Append(@"\par ");
                else if (c > 127)
                    rtf.Append(@"\u").Append((short)c).Append('?');
                else
                    rtf.Append(c);
            }
            return rtf.Append('}').ToString();
        }

        private static NOTIZ GetOrCreateNotiz(IOrmLiteDbContext db, int sid) =>
            db.Connection.Single<NOTIZ>(x => x.SID == sid) ?? new NOTIZ { Id = db.GetNextId(), SID = sid, ROWID = Guid.NewGuid() };
    }
}
