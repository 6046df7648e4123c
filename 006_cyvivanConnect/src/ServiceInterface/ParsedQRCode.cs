using System;
using System.Collections.Generic;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// A QR code read from a scanned document: the record it belongs to (Sid), how to process it,
    /// where the document goes, and the named fields of its payload (for SEPA mandates the fields
    /// QrCodeOptions.SepaMandateFields names: AnmeldId, TeilnId, KontoId, Ktonr, Blz, Iban, Bic,
    /// Druckdatum, SepaReference).
    /// </summary>
    public class ParsedQRCode
    {
        public int Sid { get; set; }
        public QrCodeProcessingStrategy ProcessingStrategy { get; set; }
        public string SourceDocument { get; set; }
        public string TargetPath { get; set; }
        public string TargetFilename { get; set; }
        public string TargetFolderId { get; set; }
        public string Description { get; set; }
        public Dictionary<string, string> Fields { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public int GetAnmeldId() => GetInt("AnmeldId");
        public int GetTeilnId() => GetInt("TeilnId");
        public int GetKontoId() => GetInt("KontoId");
        public string GetKtonr() => GetField("Ktonr");
        public string GetBlz() => GetField("Blz");
        public string GetIban() => GetField("Iban");
        public string GetBic() => GetField("Bic");
        public string GetDruckdatum() => GetField("Druckdatum");
        public string GetSepaReference() => GetField("SepaReference");

        private string GetField(string name) => Fields != null && Fields.TryGetValue(name, out var value) ? value?.Trim() : null;

        private int GetInt(string name) => int.TryParse(GetField(name), out var value) ? value : 0;
    }
}
