/*
 * Runs the built program against the shared test server and checks which documents end up in its
 * temp folder and which paths get opened. Each test places files through the server fixture,
 * starts a fresh Lauf with /dok_id or /fbnr arguments, and then reads the exit code, output, temp
 * folder and opened paths. Every test uses its own document ids because the server's folder is
 * shared by the whole collection.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CyviVik.Beleg.Tests
{
    [Collection("Belegserver")]
    public class DokumenteTests
    {
        readonly Lauf.Belegserver server;

        public DokumenteTests(Lauf.Belegserver server) => this.server = server;

        [Fact]
        public void DokId_SchreibtUndÖffnetDokumente_UngültigeIdWirdGewarnt()
        {
            var pdf = server.Dokument(2001, "7_8_9", "Rechnung.pdf");
            var txt = server.Dokument(2002, "7_8_9", "Notiz.txt");
            var lauf = new Lauf();
            // Ids are separated by underscores. The non-numeric x1 only produces a warning: the
            // run still exits with 0 and fetches both valid ids.
            Assert.Equal(0, lauf.Starte("/dok_id:2001_x1_2002"));
            Assert.Contains("ID keine gültige Zahl (x1)", lauf.Ausgabe);
            Assert.Equal(pdf, File.ReadAllBytes(Path.Combine(lauf.TmpDir, "2001.pdf")));
            Assert.Equal(txt, File.ReadAllBytes(Path.Combine(lauf.TmpDir, "2002.txt")));
            // Geöffnet is sorted, so 2001.pdf comes before 2002.txt whatever order they were
            // opened in.
            Assert.Equal(new[] { Path.Combine(lauf.TmpDir, "2001.pdf"), Path.Combine(lauf.TmpDir, "2002.txt") }, lauf.Geöffnet);
        }

        [Fact]
        public void Fbnr_HoltAlleDokumenteDesBelegs()
        {
            server.Dokument(3001, "56_60001_77", "Rechnung.pdf");
            server.Dokument(3002, "56_60001_77", "Lieferschein.txt");
            server.Dokument(3003, "56_60001_78", "Quittung.txt");
            var lauf = new Lauf();
            // 56_60001_77 selects the documents whose three fbnr parts all match. 3003 differs in
            // the last part (78), so it must not be fetched.
            Assert.Equal(0, lauf.Starte("/fbnr:56_60001_77"));
            Assert.Equal(new[] { "3001.pdf", "3002.txt" }, Directory.GetFiles(lauf.TmpDir).Select(Path.GetFileName).Order());
            Assert.Equal(2, lauf.Geöffnet.Length);
        }

        [Theory]
        [InlineData("/fbnr:56_60001", "FBNR ungültig muss 3 teile haben")]
        [InlineData("/fbnr:56_x_77", "FBNR 2. teil muss Mandantennummer (zahl) sein")]
        public void Fbnr_Ungültig_WarnungOhneAnfrage(string arg, string warnung)
        {
            var lauf = new Lauf();
            Assert.Equal(0, lauf.Starte(arg));
            Assert.Contains("WARN ", lauf.Ausgabe);
            Assert.Contains(warnung, lauf.Ausgabe);
            Assert.False(lauf.Angefragt);
        }

        [Fact]
        public void WebserviceNichtErreichbar_FehlerGeloggt_LokalesDokumentÖffnet()
        {
            var lauf = new Lauf();
            // Points the program at port 9 instead of the test server, so requests fail. 4002
            // exists locally beforehand and 4001 does not.
            lauf.Einstellung("CyvivikWebServiceUrl", "http://localhost:9/ws_alpha");
            var lokal = Path.Combine(lauf.TmpDir, "4002.txt");
            File.WriteAllText(lokal, "lokal");
            Assert.Equal(0, lauf.Starte("/dok_id:4001_4002", "/fbnr:56_60001_77"));
            // Splitting on ERROR yields one more piece than there are occurrences, so exactly two
            // errors are expected. The run still reaches its end and opens only the local file.
            Assert.Equal(2, lauf.Ausgabe.Split("ERROR").Length - 1);
            Assert.Contains("Ende ...", lauf.Ausgabe);
            Assert.Equal(new[] { lokal }, lauf.Geöffnet);
        }

        [Fact]
        public void DokId_ZweiterLauf_ÖffnetLokaleDateienOhneAnfrage()
        {
            server.Dokument(5001, "7_8_9", "Rechnung.pdf");
            server.Dokument(5002, "7_8_9", "Notiz.txt");
            var lauf = new Lauf();
            // The same Lauf keeps its TmpDir, so the second run finds both files already saved.
            // Angefragt reflects only the output of the latest run.
            lauf.Starte("/dok_id:5001_5002");
            Assert.True(lauf.Angefragt);
            Assert.Equal(0, lauf.Starte("/dok_id:5001_5002"));
            Assert.Contains("Keine Webservice Requests nötig", lauf.Ausgabe);
            Assert.False(lauf.Angefragt);
            Assert.Equal(new[] { Path.Combine(lauf.TmpDir, "5001.pdf"), Path.Combine(lauf.TmpDir, "5002.txt") }, lauf.Geöffnet);
        }

        [Fact]
        public void TempBereinigung_LöschtDateienÄlterAlsEinstellung()
        {
            var lauf = new Lauf();
            lauf.Einstellung("TempFilesLoeschenNachMinuten", "60");
            var alt = Path.Combine(lauf.TmpDir, "alt.txt");
            var neu = Path.Combine(lauf.TmpDir, "neu.txt");
            File.WriteAllText(alt, "alt");
            File.WriteAllText(neu, "neu");
            // With the limit at 60 minutes, the file 120 minutes old is deleted and the one 30
            // minutes old is kept, even in a run without arguments.
            File.SetCreationTime(alt, DateTime.Now.AddMinutes(-120));
            File.SetCreationTime(neu, DateTime.Now.AddMinutes(-30));
            Assert.Equal(0, lauf.Starte());
            Assert.False(File.Exists(alt));
            Assert.True(File.Exists(neu));
        }
    }
}
