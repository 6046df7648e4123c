using System;
using System.Linq;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY {
  /// <summary>
  /// Supports tests against a LISSY database. ResetLissyTestData removes test people with their
  /// dependent rows and recomputes course counters. GetRandomKurs picks a random course that still
  /// has free places.
  /// </summary>
  public static class TestingExtensions {
    /// <summary>
    /// With warning - drops all relevant test data!
    /// </summary>
    /// <param name="dbContext"></param>
    public static void ResetLissyTestData(this IOrmLiteDbContext dbContext) {
      // Test people are addresses whose NAME starts with 'Muster'. Their address, participant,
      // lecturer and company ids are first copied into the temp table #t1, so later deletes still
      // find them after parent rows are gone. Children are deleted before parents: bookings,
      // revenues, notes and vouchers before ANMELDUNG, then lecturer assignment rows before
      // DOZENT2KURS, then mandates before bank accounts. The DATA tables and ADRESSEN come last.
      // The > 0 guards keep id 0 rows out of those deletes, and companies named 'Muster%' are
      // removed too.
      var script = @"
select ADRESSEN_ID, TEILN_ID, DOZENT_ID, FIRMA_ID into #t1 from adressen where name like 'Muster%'

delete from BUCH2ANMELD where ANMELD_ID in (SELECT ANMELD_ID from ANMELDUNG where TEILN_ID in (select TEILN_ID from #t1))
delete from ERTRAG2ANMELD where ANMELD_ID in (SELECT ANMELD_ID from ANMELDUNG where TEILN_ID in (select TEILN_ID from #t1))
delete from NOTIZ where [SID] in (SELECT ANMELD_ID from ANMELDUNG where TEILN_ID in (select TEILN_ID from #t1))
delete from GUTSCHEIN where KAUF_ANMELD_ID in (select ANMELD_ID from ANMELDUNG where TEILN_ID in (select TEILN_ID from #t1))
delete from ANMELDUNG where TEILN_ID in (select TEILN_ID from #t1)
delete from TEILN2TEILN where TEILN_ID in (select TEILN_ID from #t1)


delete from AUS2ANMELD where DOZENT2KURS_ID in (SELECT DOZENT2KURS_ID from DOZENT2KURS where DOZENT_ID in (select DOZENT_ID from #t1))                            
delete from KOSTEN2ANMELD where DOZENT2KURS_ID in (SELECT DOZENT2KURS_ID from DOZENT2KURS where DOZENT_ID in (select DOZENT_ID from #t1))
delete from NOTIZ where [SID] in (SELECT DOZENT2KURS_ID from DOZENT2KURS where DOZENT_ID in (select DOZENT_ID from #t1))
delete from DOZENT2KURS where DOZENT_ID in (select DOZENT_ID from #t1)


delete from FIRMA where FIRMA1 like 'Muster%' and FIRMA_ID> 0 

delete from mandate where Bankkonten_ID in (select bankkonten_id from #t1 inner join BANKKONTEN on #t1.ADRESSEN_ID=bankkonten.Adressen_ID)
delete from Bankkonten where Adressen_ID in (select ADRESSEN_ID from #t1)
delete from web_logins where [SID] in (select ADRESSEN_ID from #t1)
delete from ADR2ADR where ADR1_ID in (select ADRESSEN_ID from #t1)
delete from ADR2ADR where ADR2_ID in (select ADRESSEN_ID from #t1)
delete from KOMMUNIKATION_DATA where [SID] in (select ADRESSEN_ID from #t1)

delete from DOZENTEN_DATA where DOZENT_ID in (select DOZENT_ID from #t1) and DOZENT_ID> 0 
delete from TEILNEHMER_DATA where TEILN_ID in (select TEILN_ID from #t1) and TEILN_ID> 0 
delete from FIRMA_DATA where FIRMA_ID in (select FIRMA_ID from #t1) and FIRMA_ID> 0 
delete from ADRESSEN where ADRESSEN_ID in (select ADRESSEN_ID from #t1) and ADRESSEN_ID> 0 

update kurs set tn_ist = (select count(*) from anmeldung where anmeldung.kurs_id = kurs.kurs_id and status = 'Angemeldet') where kurs.ANMELDEFORM like 'Einzel%'
update kurs set tn_wl = (select count(*) from anmeldung where anmeldung.kurs_id = kurs.kurs_id and status = 'Warteliste') where kurs.ANMELDEFORM like 'Einzel%'
update kurs set tn_interessent = (select isnull(count(*),0) from anmeldung where anmeldung.kurs_id = kurs.kurs_id and status = 'Interessentenliste') where kurs.ANMELDEFORM like 'Einzel%' 
update kurs set gep_geb = (select sum(ebas*preis) from ertrag2kurs where ertrag2kurs.kurs_id = kurs.kurs_id) where kurs.ANMELDEFORM like 'Einzel%'
update kurs set tn_ist = (select isnull(sum(anz_gesamt),0) from pausch2kurs where pausch2kurs.kurs_id = kurs.kurs_id) where kurs.ANMELDEFORM like 'Pausch%'

update KURS_VARIANTE set TN_IST = (select count(*) from ANMELDUNG anm where anm.[STATUS]='Angemeldet' and anm.KURS_ID=KURS_VARIANTE.KURS_ID and anm.KURS_VARIANTE_TYP=KURS_VARIANTE.TYP and anm.KURS_VARIANTE_NAME = KURS_VARIANTE.NAME)
update KURS_VARIANTE set TN_WL = (select count(*) from ANMELDUNG anm where anm.[STATUS]='Warteliste' and anm.KURS_ID=KURS_VARIANTE.KURS_ID and anm.KURS_VARIANTE_TYP=KURS_VARIANTE.TYP and anm.KURS_VARIANTE_NAME = KURS_VARIANTE.NAME)
update KURS_VARIANTE set TN_INTERESSENT = (select count(*) from ANMELDUNG anm where anm.[STATUS]='Interessentenliste' and anm.KURS_ID=KURS_VARIANTE.KURS_ID and anm.KURS_VARIANTE_TYP=KURS_VARIANTE.TYP and anm.KURS_VARIANTE_NAME = KURS_VARIANTE.NAME)

                   


delete from IMPORT_INTERNETANMELDUNG_item
delete from IMPORT_INTERNETANMELDUNG_order

delete from ITEM_JOBS_MAIL
delete from ITEM_JOBS_PUSH
delete from ITEM_JOBS_GENERIC
delete from ITEM_JOBS

delete from ITEM_ATT2REG
delete from ITEM_ATTS
delete from ITEM_SUBMODULES
delete from ITEM_ORDERDETAILS 
delete from ITEM_ORDERS 
delete from ITEM_RESERVATIONS
delete from ITEM_REQUESTLOGS

delete from [ITEM_COURSEREQUEST_ATTS]
delete from [ITEM_COURSEREQUESTS]
delete from [ITEM_COMPUTED_MODULES]
delete from [ITEM_CONFIRMATIONS]

delete from [ITEM_CHAT_POSTS]
delete from [ITEM_CHAT_CHANNEL_MEMBERS]
delete from [ITEM_CHAT_CHANNELS]

delete from [ITEM_PUSH_SUBSCRIPTIONS]

drop table #t1

";
      // The whole script runs as one ExecuteSql batch with a 60-second timeout. After the deletes
      // it recomputes the registered, waiting-list and interested counts and the fee totals on
      // every KURS and KURS_VARIANTE row from the remaining registrations, and it empties all
      // IMPORT_INTERNETANMELDUNG and ITEM_ tables regardless of name.
      dbContext.Connection.CommandTimeout = 60;
      dbContext.Connection.ExecuteSql(script);
    }

    public static KURS GetRandomKurs(this IOrmLiteDbContext dbContext) {
      // Orders the courses with tn_ist below tn_max by newid() and takes the first, which is a
      // random pick in SQL Server syntax. Returns null when no course qualifies.
      return dbContext.Connection.Single<KURS>("select top 1 * from kurs where tn_ist<tn_max order by newid()");
    }
  }

}
