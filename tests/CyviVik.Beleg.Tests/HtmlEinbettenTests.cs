/*
 * Checks that with BelegInHtmlEinbetten set, a PDF is opened through a generated HTML page in
 * TmpDir that references it by file URL, while a text file is opened directly. It also checks that
 * without the template file the PDF is opened as it is.
 */
using System.IO;
using Xunit;

namespace CyviVik.Beleg.Tests
{
    [Collection("Belegserver")]
    public class HtmlEinbettenTests
    {
        readonly Lauf.Belegserver server;

        public HtmlEinbettenTests(Lauf.Belegserver server) => this.server = server;

        [Fact]
        public void BelegInHtmlEinbetten_PdfAlsHtmlSeite_TxtDirekt_OhneVorlageDirekt()
        {
            server.Dokument(6001, "7_8_9", "Rechnung.pdf");
            server.Dokument(6002, "7_8_9", "Notiz.txt");
            var lauf = new Lauf();
            lauf.Einstellung("BelegInHtmlEinbetten", "true");
            var pdf = Path.Combine(lauf.TmpDir, "6001.pdf");
            var txt = Path.Combine(lauf.TmpDir, "6002.txt");

            Assert.Equal(0, lauf.Starte("/dok_id:6001_6002"));
            Assert.Equal(2, lauf.Geöffnet.Length);
            // In the sorted paths, <TmpDir>/6002.txt comes before <TmpDir>/html-…, because '6'
            // sorts before 'h'.
            var seite = lauf.Geöffnet[1];
            Assert.Equal(lauf.TmpDir, Path.GetDirectoryName(seite));
            Assert.StartsWith("html-", Path.GetFileName(seite));
            Assert.Contains($"src=\"file://{pdf}\"", File.ReadAllText(seite));
            Assert.Contains("<title>6001</title>", File.ReadAllText(seite));
            Assert.Equal(txt, lauf.Geöffnet[0]);

            // Removing the template from this Lauf's program copy makes embedding impossible for
            // the next run.
            File.Delete(Path.Combine(lauf.Programm, "BelegInHtmlEinbetten.html"));
            Assert.Equal(0, lauf.Starte("/dok_id:6001"));
            Assert.Contains("BelegEinbettenInHtml nicht möglich", lauf.Ausgabe);
            Assert.Equal(new[] { pdf }, lauf.Geöffnet);
        }
    }
}
