/*
 * Starts the built program as a separate dotnet process in its own temporary folder, which holds a
 * program copy, its config and a TMPDIR, and captures the console output. Tests change appSettings
 * with Einstellung, call Starte, then read Ausgabe, Geöffnet and Angefragt, which all come from
 * the lines of the latest run. The nested Belegserver runs the document server on port 8088 once
 * per xUnit collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace CyviVik.Beleg.Tests
{
    /// <summary>Ein Start des gebauten Programms in einem eigenen Ordner (Programmkopie, eigene Config, eigenes TMPDIR)</summary>
    public class Lauf
    {
        /// <summary>
        /// Folder paths come from assembly metadata keyed Programm, Stubs and Belegserver. Single
        /// throws if a key is missing or repeated.
        /// </summary>
        static string Pfad(string name) => typeof(Lauf).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == name).Value;

        public readonly string Programm, Temp, TmpDir;
        public string[] Zeilen = new string[0];

        public Lauf()
        {
            var ordner = Directory.CreateTempSubdirectory("cyvivik-beleg-test").FullName;
            Programm = Path.Combine(ordner, "programm");
            Temp = Path.Combine(ordner, "tmp");
            TmpDir = Path.Combine(Temp, "CyviVik.Beleg");
            Directory.CreateDirectory(TmpDir);
            var gebaut = Pfad("Programm");
            foreach (var datei in Directory.GetFiles(gebaut, "*", SearchOption.AllDirectories))
            {
                var ziel = Path.Combine(Programm, Path.GetRelativePath(gebaut, datei));
                Directory.CreateDirectory(Path.GetDirectoryName(ziel));
                File.Copy(datei, ziel);
            }
        }

        string Config => Path.Combine(Programm, "CyviVik.Beleg.dll.config");

        /// <summary>appSettings-Wert setzen, null entfernt den Schlüssel</summary>
        public void Einstellung(string key, string value)
        {
            var config = XDocument.Load(Config);
            // Because of Single, only an existing key can be changed or removed. A missing key
            // throws instead of being added.
            var eintrag = config.Descendants("add").Single(e => (string)e.Attribute("key") == key);
            if (value == null) eintrag.Remove(); else eintrag.SetAttributeValue("value", value);
            config.Save(Config);
        }

        public string Ausgabe => string.Join("\n", Zeilen);

        public int Starte(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(Programm, "CyviVik.Beleg.dll"));
            foreach (var arg in args) start.ArgumentList.Add(arg);
            // TMPDIR points at Temp, and the Stubs folder is searched first on PATH. A temp path
            // read from TMPDIR therefore falls inside this Lauf, and programs in Stubs take
            // precedence over system ones.
            start.Environment["TMPDIR"] = Temp;
            start.Environment["PATH"] = Pfad("Stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            using var process = Process.Start(start);
            // Reads all output before WaitForExit so a full pipe buffer cannot block the child.
            // Stderr is not redirected, so it never appears in Zeilen.
            Zeilen = process.StandardOutput.ReadToEnd().Split('\n');
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>vom Stand-in xdg-open ausgegebene, geöffnete Pfade</summary>
        public string[] Geöffnet => Zeilen.Where(z => z.StartsWith("/")).Order().ToArray();

        public bool Angefragt => Ausgabe.Contains("Request =>");

        /// <summary>Der Ersatz-Webservice auf localhost:8088 mit einem eigenen Dokumente-Ordner</summary>
        public sealed class Belegserver : IDisposable
        {
            public readonly string Ordner = Directory.CreateTempSubdirectory("cyvivik-belege").FullName;
            readonly Process server;

            public Belegserver()
            {
                server = Process.Start(new ProcessStartInfo("dotnet", new[] { Pfad("Belegserver"), Ordner }));
                // Polls the port every 200 ms. After 100 failed attempts, about 20 seconds, the
                // filter no longer matches and the SocketException escapes the constructor.
                for (var i = 0; ; i++)
                {
                    try { new TcpClient("localhost", 8088).Dispose(); return; }
                    catch (SocketException) when (i < 100) { Thread.Sleep(200); }
                }
            }

            /// <summary>Dokument ablegen, liefert seinen Inhalt</summary>
            public byte[] Dokument(long id, string fbnr, string dateiname)
            {
                var inhalt = Guid.NewGuid().ToByteArray();
                // fbnr must be three underscore-separated numbers, giving names like
                // 3001_56_60001_77_Rechnung.pdf.
                File.WriteAllBytes(Path.Combine(Ordner, $"{id}_{fbnr}_{dateiname}"), inhalt);
                return inhalt;
            }

            public void Dispose() => server.Kill();
        }
    }

    /// <summary>
    /// xUnit creates one Belegserver for all classes in this collection and disposes it after them.
    /// The classes also run one after another, which matters because the port is fixed.
    /// </summary>
    [CollectionDefinition("Belegserver")]
    public class BelegserverSammlung : ICollectionFixture<Lauf.Belegserver> { }
}
