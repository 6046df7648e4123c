/*
 * Files a scanned document whose QR code has already been parsed. Process dispatches on
 * ProcessingStrategy. The default path moves the file into a target folder and registers it
 * through CreateOle. A privacy consent first saves a policy record for the address and then takes
 * the default path. A SEPA mandate resolves a bank account through a chain of fallbacks, moves the
 * file into the mandate directory, creates or updates a MANDATE row with a BankkontenLOG entry,
 * and deletes the matching open request. All paths and switches come from
 * ConfigurationManager.Settings. After a move, ParsedQRCode.TargetPath holds the destination.
 */
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using System;
using System.IO;
using System.Linq;
using ServiceStack.OrmLite;
using ServiceStack.Logging;

namespace cyvivan.Connect.LISSY
{
    public class QrCodeProcessor : IQrCodeProcessor
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(QrCodeProcessor));

        /// <summary>
        /// Must be assigned before Process is called, because every branch reads Settings through
        /// it.
        /// </summary>
        public IConfigurationManager ConfigurationManager { get; set; }

        public void Process(IOrmLiteDbContext dbContext, ParsedQRCode parsedQRCode)
        {
            switch (parsedQRCode.ProcessingStrategy)
            {
                // Both SEPA strategies share one handler, which reads ProcessingStrategy again to
                // choose between one-time and recurring.
                case QrCodeProcessingStrategy.SepaMandateRecurrring:
                case QrCodeProcessingStrategy.SepaMandateOnetime:
                    ProcessSepaMandate(dbContext, parsedQRCode);
                    break;
                case QrCodeProcessingStrategy.PrivacyPolicyConsent:
                    ProcessPrivacyConsent(dbContext, parsedQRCode);
                    break;
                case QrCodeProcessingStrategy.Default:
                    ProcessDefault(dbContext, parsedQRCode);
                    break;
                // Any strategy not listed, including new enum values, throws
                // NotSupportedException.
                default:
                    throw new System.NotSupportedException(string.Format(@"QrCodeProcessingStrategy '{0}' is not supported.", parsedQRCode.ProcessingStrategy));
            }
        }

        private void ProcessDefault(IOrmLiteDbContext dbContext, ParsedQRCode parsedQRCode)
        {
            var targetPath = "";
            var oleDirectoryId = parsedQRCode.TargetFolderId;
            s_log.Debug(@"OLE-TARGET_DIR-ID : " + oleDirectoryId);
            // The name comes from TargetFilename, with WithDefault falling back to the source name
            // without extension. The extension is always taken from the source, and GetFileName
            // drops any directory part. Example: source C:\scan\a.pdf and TargetFilename "Vertrag"
            // give "Vertrag.pdf".
            var targetFilename = Path.GetFileName(StringHelper.WithDefault(parsedQRCode.TargetFilename, Path.GetFileNameWithoutExtension(parsedQRCode.SourceDocument)) + Path.GetExtension(parsedQRCode.SourceDocument));

            // An explicit TargetPath wins. Otherwise the root comes from the OLE mapping with that
            // folder id, then from DefaultTargetDir or LissyOleDirUnc, and the final path is built
            // with DefaultPathStrategy.
            if (!string.IsNullOrWhiteSpace(parsedQRCode.TargetPath))
            {
                targetPath = parsedQRCode.TargetPath;
            }
            else
            {
                string targetPathRoot = null;

                if (!string.IsNullOrWhiteSpace(oleDirectoryId))
                {
                    Folder oleMapping;

                    if ((ConfigurationManager.Settings.QrCodeOptions?.OleMappings).TryGetFirstOrDefault(x => x.Id == oleDirectoryId, out oleMapping))
                    {
                        targetPathRoot = oleMapping.Path;
                    }
                    else
                    {
                        s_log.Warn(@"Could not find ole mapping: " + oleDirectoryId);
                    }
                }

                if (string.IsNullOrWhiteSpace(targetPathRoot))
                {
                    targetPathRoot = StringHelper.WithDefault(ConfigurationManager.Settings.QrCodeOptions.DefaultTargetDir, ConfigurationManager.Settings.NotificationOptions.LissyOleDirUnc);
                }

                targetPath = PathHelper.CreateGroupedPath(targetPathRoot, targetFilename, ConfigurationManager.Settings.QrCodeOptions.DefaultPathStrategy);
            }

            s_log.Debug(@"Pfad für Dokument: " + parsedQRCode.SourceDocument);
            s_log.Debug(@"Zielpfad für Dokument: " + targetPath);

            // The move is skipped only when an explicit TargetPath already exists as a file, so a
            // document processed again does not fail on a missing source. CreateOle below runs in
            // both cases.
            if (!string.IsNullOrWhiteSpace(parsedQRCode.TargetPath) && File.Exists(parsedQRCode.TargetPath))
            {
                s_log.Debug(@"Target document already in place. => Skip.");
            }
            else
            {
                File.Move(parsedQRCode.SourceDocument, targetPath);
                parsedQRCode.TargetPath = targetPath;
            }
            s_log.Info(string.Format(@"Gescanntes Dokument wurde für SID={0} verschoben nach:	 ", parsedQRCode.Sid) + targetPath);

            dbContext.CreateOle(parsedQRCode.Sid, parsedQRCode.Description ?? @"Dokument wurde durch LISSY.QRCodeReader verarbeitet.", targetPath, ConfigurationManager.Settings.NotificationOptions.LissyOleDirUnc, ConfigurationManager.GetLissyUserId());
            s_log.Info(@"Verarbeitung erfolgreich.");
        }

        private void ProcessPrivacyConsent(IOrmLiteDbContext dbContext, ParsedQRCode parsedQRCode)
        {
            // The address is checked before anything is written or moved. A missing address throws
            // NotFoundException.
            var adr = dbContext.GetAdressById(parsedQRCode.Sid);

            if (adr == null)
            {
                throw new NotFoundException(string.Format(@"Could not find adress with sid= {0}", parsedQRCode.Sid));
            }

            // The policy row is written before ProcessDefault, so an exception from the file move
            // comes after this record already exists.
            dbContext.SavePolicy(adr.Id, "Adresse", "DSE", 1, "Schrift.", null, "Angelegt von QR-Code-Scanner");

            ProcessDefault(dbContext, parsedQRCode);
        }

        private void ProcessSepaMandate(IOrmLiteDbContext dbContext, ParsedQRCode parsedQRCode)
        {
            // Throws before any lookup when SepaMandateFields is not configured.
            if (ConfigurationManager.Settings.QrCodeOptions.SepaMandateFields.IsNullOrEmpty())
            {
                throw new Exception("Bitte die Serienbrief-Felder aus dem Aufbau des QR-Codes in die Konfiguration eintragen!");
            }

            // Any strategy other than SepaMandateOnetime is treated as recurring.
            var mandateType = parsedQRCode.ProcessingStrategy == QrCodeProcessingStrategy.SepaMandateOnetime ? @"einmalig" : @"wiederkehrend";
            var anmeldId = parsedQRCode.GetAnmeldId();
            var teilnId = parsedQRCode.GetTeilnId();
            var kontoId = parsedQRCode.GetKontoId();
            var ktonr = parsedQRCode.GetKtonr();
            var blz = parsedQRCode.GetBlz();
            var iban = parsedQRCode.GetIban();
            var bic = parsedQRCode.GetBic();
            var druckdatumString = parsedQRCode.GetDruckdatum();
            var sepaMandateRef =parsedQRCode.GetSepaReference();

            // Sid stands in for a missing id. For a one-time mandate without an anmeldId, Sid
            // becomes the registration id. In every other case with teilnId 0, Sid becomes the
            // participant id. Example: recurring, both ids 0, Sid 42 gives teilnId 42 and anmeldId
            // 0.
            if (anmeldId == 0 && mandateType == @"einmalig")
            {
                anmeldId = parsedQRCode.Sid;
            }
            else if (teilnId == 0)
            {
                teilnId = parsedQRCode.Sid;
            }

            Bankkonten bankKonto = null;

            // The lookup order is: the explicit konto id, then Sid as a bank-account id, then the
            // account of the latest open request with this reference, then the account of the
            // registration. Each step runs only while no account has been found.
            if (kontoId > 0)
            {
                bankKonto = dbContext.Connection.SingleById<Bankkonten>(kontoId);
            }

            if (bankKonto == null)
            {
                bankKonto = dbContext.Connection.SingleById<Bankkonten>(parsedQRCode.Sid);
            }

            if(bankKonto == null && !string.IsNullOrWhiteSpace(sepaMandateRef))
            {
                // Ordering by Druckdatum descending with Limit(1) picks the newest open request
                // when a reference occurs more than once.
                var sqlExp = dbContext.Connection.From<MANDATE_OFFEN>().Where(m => m.Referenz == sepaMandateRef).OrderByDescending(m => m.Druckdatum).Limit(1);
                var mandatOffen = dbContext.Connection.Select(sqlExp).FirstOrDefault();
                if(mandatOffen != null && mandatOffen.BANKKONTEN_ID > 0)
                {
                    bankKonto = dbContext.Connection.SingleById<Bankkonten>(mandatOffen.BANKKONTEN_ID.Value);
                }
            }

            if (bankKonto == null && anmeldId > 0)
            {
                bankKonto =  dbContext.Connection.Single<Bankkonten>("select * from BANKKONTEN where BANKKONTEN_ID in (select KONTO_ID from ANMELDUNG where ANMELD_ID=@id)", new { id = anmeldId });
            }

            // With no account found yet, the participant is resolved by TEILN_ID, then through the
            // registration, then by address Id equal to Sid. If none is found, the method throws.
            if (bankKonto == null)
            {
                ADRESSEN teilnehmer = null;

                if (teilnId > 0)
                {
                    teilnehmer = dbContext.Connection.Single<ADRESSEN>(ad => ad.TEILN_ID == teilnId);
                }
                else if (anmeldId > 0)
                {
                    teilnehmer = dbContext.Connection.Single<ADRESSEN>("select top 1 * from ADRESSEN where TEILN_ID in (select TEILN_ID from ANMELDUNG where ANMELD_ID=@id)", new { id = anmeldId });
                }

                if (teilnehmer == null && parsedQRCode.Sid > 0)
                {
                    teilnehmer = dbContext.Connection.Single<ADRESSEN>(ad => ad.Id == parsedQRCode.Sid);
                }

                if (teilnehmer == null)
                {
                    throw new Exception(@"Teilnehmer wurde nicht gefunden!");
                }

                // Only an account owned by this participant is accepted, and it must match either
                // account number with blz or bic with iban from the QR code.
                bankKonto = dbContext.Connection.Single<Bankkonten>(@"select top 1 bankkonten.* from adressen inner join bankkonten on adressen.ADRESSEN_ID=bankkonten.Adressen_ID where adressen.adressen_id=@adrId and ((bankkonten.kontonummer=@ktonr and bankkonten.blz=@blz) or (bankkonten.bic=@bic and bankkonten.iban=@iban))",
                    new { adrId = teilnehmer.Id, ktonr, blz, bic, iban });

                if (bankKonto == null)
                {
                    // Second try: an account linked to the participant through bankkonten2adr,
                    // with the same number-or-IBAN condition.
                    bankKonto = dbContext.Connection.Single<Bankkonten>(@"select bankkonten.* from adressen inner join bankkonten2adr on bankkonten2adr.adressen_id=adressen.adressen_id inner join bankkonten on bankkonten2adr.bankkonten_id=bankkonten.bankkonten_id where adressen.adressen_id=@adrId and ((bankkonten.kontonummer=@ktonr and bankkonten.blz=@blz) or (bankkonten.bic=@bic and bankkonten.iban=@iban))",
                        new { adrId = teilnehmer.Id, ktonr, blz, bic, iban });
                }

                if (bankKonto == null)
                {
                    // The account-holder names KTOIN_VORNAME and KTOIN_NAME are preferred when
                    // set, because the last fallback searches for any address carrying the
                    // holder's name with matching account data.
                    var vorname = teilnehmer.KTOIN_VORNAME ?? teilnehmer.VORNAME;
                    var name = teilnehmer.KTOIN_NAME ?? teilnehmer.NAME;
                    var strasse = teilnehmer.STRASSE;
                    var plz = teilnehmer.PLZ;
                    var ort = teilnehmer.ORT;

                    var similarKonto = dbContext.Connection.Single<Bankkonten>(@"select top 1 * from bankkonten inner join adressen on bankkonten.adressen_id=adressen.adressen_id where ((lower(adressen.name)=lower(@ktoinName) and lower(adressen.vorname)=lower(@ktoinVorname)) or (lower(adressen.vorname)=lower(@ktoinVorname) and lower(adressen.name)=lower(@ktoinName)) ) and ((bankkonten.kontonummer=@ktonr and bankkonten.blz=@blz) or (bankkonten.bic=@bic and bankkonten.iban=@iban))", new { ktoinName = name, ktoinVorname = vorname, ktonr, blz, bic, iban });

                    if (similarKonto != null)
                    {
                        bankKonto = similarKonto;
                    }
                }
            }

            if (bankKonto == null)
            {
                throw new Exception("Für die Mandatsanforderung aus dem QR-Code konnte kein Konto gefunden werden!");
            }

            // The mandate directory is created on first use, so File.Move below has an existing
            // root.
            if (!Directory.Exists(ConfigurationManager.Settings.QrCodeOptions.SepaMandateDir))
            {
                Directory.CreateDirectory(ConfigurationManager.Settings.QrCodeOptions.SepaMandateDir);
                s_log.Debug(@"Ordner für Mandate wurde angelegt!");
            }
            else
            {
                s_log.Debug(string.Format(@"Bank wurde gefunden: {0}", bankKonto.Id));
            }

            // Move to target folder
            var ext = Path.GetExtension(parsedQRCode.SourceDocument);
            // The file name is the configured prefix plus the mandate reference, passed through
            // ClearFileName, with the source file's extension. An empty reference leaves only the
            // prefix.
            var fileName = PathHelper.ClearFileName(ConfigurationManager.Settings.QrCodeOptions.SepaMandateFilenamePrefix + sepaMandateRef, @"");
            fileName = Path.ChangeExtension(fileName, ext);

            var targetPath = PathHelper.CreateGroupedPath(ConfigurationManager.Settings.QrCodeOptions.SepaMandateDir, fileName, ConfigurationManager.Settings.QrCodeOptions.SepaMandatePathStrategy);

            s_log.Debug(@"Pfad für Mandat: " + parsedQRCode.SourceDocument);
            s_log.Debug(@"Zielpfad für Mandat: " + targetPath);

            // Unlike ProcessDefault, the move is skipped whenever TargetPath is already set, even
            // if the file is not there. The logged path is still the newly computed one.
            if (string.IsNullOrWhiteSpace(parsedQRCode.TargetPath))
            {
                File.Move(parsedQRCode.SourceDocument, targetPath);
                parsedQRCode.TargetPath = targetPath;
            }
            s_log.Info(@"Gescanntes Mandat wurde verschoben nach:	 " + targetPath);

            // OleDatei stores the path relative to LissyOleDirUnc, not the absolute targetPath.
            var relativeTargetPath = PathHelper.GetRelativePath(ConfigurationManager.Settings.NotificationOptions.LissyOleDirUnc, targetPath);

            DateTime druckdatum;
            // An unparseable print date falls back to now, which then drives both
            // Ausstellungsdatum and the computed expiry.
            if (!DateTime.TryParse(druckdatumString, out druckdatum))
            {
                druckdatum = DateTime.Now;
            }

            MANDATE mandate = null;

            // An existing mandate is matched only within the same bank account, comparing trimmed
            // references. Without a reference, a new mandate is always created.
            if (!string.IsNullOrWhiteSpace(sepaMandateRef))
            {
                mandate = dbContext.Connection.Select<MANDATE>(@"select * from MANDATE where BANKKONTEN_ID = @id and REFERENZ is not null", new { id = bankKonto.Id }).Where(y => y.Referenz.Trim() == sepaMandateRef.Trim()).FirstOrDefault();
            }

            if (mandate == null)
            {
                // A recurring mandate stores Anmeld_ID 0; only one-time mandates keep the
                // registration id.
                mandate = new MANDATE
                {
                    Id = dbContext.GetNextId(), // order of calls is important here! Otherwise, next Ids won't fit
                    Bankkonten_ID = bankKonto.Id,
                    Typ = mandateType,
                    Anmeld_ID = mandateType == @"wiederkehrend" ? 0 : anmeldId,
                    Referenz = sepaMandateRef,
                    Ausstellungsdatum = druckdatum,
                    Eingangsdatum = DateTime.Now,
                    Ablaufdatum = druckdatum.ComputeSepaMandateExpiry(),
                    OleDatei = relativeTargetPath
                };
                dbContext.Connection.Insert(mandate);

                var log = new BankkontenLOG
                {
                    Id = dbContext.GetNextId(), // order of calls is important here! Otherwise, next Ids won't fit
                    Bankkonten_ID = bankKonto.Id,
                    Art = LogArt.Mandatanlage.ToString(),
                    Datum = DateTime.Now,
                    Mandat_ID = mandate.Id,
                    Mandat_Datum = mandate.Ausstellungsdatum,
                    Mandat_Buchung = 0
                };
                dbContext.Connection.Insert(log);
            }
            else
            {
                // Without SepaMandateReplace, an existing mandate causes an exception, and the
                // open request below is left in place.
                if (ConfigurationManager.Settings.QrCodeOptions.SepaMandateReplace)
                {
                    mandate.Referenz = sepaMandateRef;
                    mandate.Eingangsdatum = DateTime.Now;
                    // The original Ausstellungsdatum is kept, while the expiry is recomputed from
                    // the newly scanned print date.
                    mandate.Ablaufdatum = druckdatum.ComputeSepaMandateExpiry();
                    mandate.OleDatei = relativeTargetPath;
                    dbContext.Connection.Update(mandate);

                    var log = new BankkontenLOG
                    {
                        Id = dbContext.GetNextId(), // order of calls is important here! Otherwise, next Ids won't fit
                        Bankkonten_ID = bankKonto.Id,
                        Art = LogArt.Mandatänderung.ToString(),
                        Datum = DateTime.Now,
                        Mandat_ID = mandate.Id,
                        Mandat_Datum = mandate.Ausstellungsdatum,
                        Mandat_Buchung = 0
                    };
                    dbContext.Connection.Insert(log);
                }
                else
                {
                    throw new System.Exception(@"Es liegt schon ein Mandat für das Bankkonto vor.");
                }
            }

            // remove from open mandate requests
            dbContext.Connection.ExecuteNonQuery(@"delete from MANDATE_OFFEN where REFERENZ = @sepaRef", new { sepaRef = mandate.Referenz });
        }
    }
}
