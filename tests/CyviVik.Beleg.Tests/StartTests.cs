/*
 * Checks start-up without documents: that the default configuration is logged to both console and
 * log file, and that the run stops early when BeraterGUIDs is missing.
 */
using System.IO;
using Xunit;

namespace CyviVik.Beleg.Tests
{
    /// <summary>
    /// Being in this collection keeps the class from running in parallel with the other test
    /// classes.
    /// </summary>
    [Collection("Belegserver")]
    public class StartTests
    {
        [Fact]
        public void OhneArgumente_LogtKonfigurationUndEnde()
        {
            var lauf = new Lauf();
            Assert.Equal(0, lauf.Starte());
            var log = File.ReadAllText(Path.Combine(lauf.Programm, "CyviVik.Beleg.log"));
            // Each line must appear both in the console output and in CyviVik.Beleg.log in the
            // program copy.
            foreach (var text in new[] { "Start...", "Konfiguration CyvivikWebServiceUrl: http://localhost:8088/ws_alpha",
                "Konfiguration BelegInHtmlEinbetten: False", "Konfiguration TempFilesLoeschenNachMinuten: 15",
                "Konfiguration BelegEinbettenInHtml: BelegInHtmlEinbetten.html",
                "Konfiguration FileExtBelegInHtmlEinbetten: .pdf,.jpg,.jpeg,.png", "TempBereinigung", "Ende ..." })
            {
                Assert.Contains(text, lauf.Ausgabe);
                Assert.Contains(text, log);
            }
        }

        [Fact]
        public void OhneBeraterGUIDs_BeendetVorTempBereinigung()
        {
            var lauf = new Lauf();
            lauf.Einstellung("BeraterGUIDs", null);
            // TmpDir is removed first, so its absence afterwards shows that the run stopped before
            // any temp handling, while still exiting with 0.
            Directory.Delete(lauf.TmpDir);
            Assert.Equal(0, lauf.Starte("/dok_id:1"));
            Assert.Contains("ERROR", lauf.Ausgabe);
            Assert.Contains("AppSettingsReader: BeraterGUIDs konnte nicht gefunden werden...", lauf.Ausgabe);
            Assert.Contains("Wegen Konfigurationsfehler beenden...", lauf.Ausgabe);
            Assert.DoesNotContain("TempBereinigung", lauf.Ausgabe);
            Assert.False(Directory.Exists(lauf.TmpDir));
        }
    }
}
