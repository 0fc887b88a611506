/*
 * Opens documents named on the command line. Main hides the console, loads required and optional
 * app settings, and purges expired files from a subfolder of the user temp directory. It then
 * handles each "/dok_id:" or "/fbnr:" argument by posting a request with JsonServiceClient and
 * writing the returned bytes as "<id><extension>" into that subfolder. Each file that exists
 * afterward is handed to the shell, optionally wrapped in an HTML page built from a template next
 * to the executable. The "/dok_id:" path asks the service only for IDs without a local file and
 * opens local copies for the rest, while static fields set once by GetAppSettings steer every
 * later step.
 */
using System;
using System.Runtime.InteropServices;
using ServiceStack;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using CyviVik.Beleg.Requests;
using System.Reflection;
using System.Configuration;

namespace CyviVik.Beleg
{
    /// <summary>
    /// All state lives in static fields, so GetAppSettings must run before any request method reads
    /// the URL, the GUID list or the HTML options.
    /// </summary>
    class CyviVikBeleg
    {
        /// <summary>
        /// Default base URL, replaced by the CyvivikWebServiceUrl app setting; Main stops when that
        /// key is missing, so requests always use the configured value.
        /// </summary>
        public static string CyvivikWebServiceUrl = "https://ws.example/ws_alpha";
        /// <summary>
        /// Filled by GetAppSettings from the comma-separated BeraterGUIDs setting and sent with
        /// every request of both kinds.
        /// </summary>
        public static List<string> BeraterGUIDs = new List<string>();
        /// <summary>
        /// Name of the temp subfolder; DokIdFileName embeds it as well, so local lookups only match
        /// files inside this folder.
        /// </summary>
        public static string CyviVikBelegTmpSub = "CyviVik.Beleg";

        /// <summary>
        /// Files in TempPath nach XX Minuten löschen
        /// </summary>
        public static int TempFilesLöschenNachMinuten = 15;

        /// <summary>
        /// default FALSE Belege <see cref="BelegEinbettenInHtml"/> und <see cref="FileExtBelegInHtmlEinbetten"/> verwenden
        /// </summary>
        public static bool BelegInHtmlEinbetten = false;
        /// <summary>
        ///  default BelegInHtmlEinbetten.html HTML-File für Darstellung von Belegen in einem Browser
        /// durch ersetzen von: {BelegFile} durch Temp Belegdatei wird dieses File angezeigt. {Title} durch Belegname ersetzt...)
        /// </summary>
        public static string BelegEinbettenInHtml = "BelegInHtmlEinbetten.html";
        /// <summary>
        /// Extension der Belege die in HTML eingebettet werden.. (nur wenn BelegInHtmlEinbetten = true ist);
        /// default pdf,jpg,jpeg,png, alle anderen Belege werden direkt geöffnet (kommagetrennte liste)
        /// </summary>
        public static string FileExtBelegInHtmlEinbetten = ".pdf,.jpg,.jpeg,.png";

        #region Session
        /// <summary>
        /// SessionID und Session Start für Used_Logging?
        /// </summary>
        public static string SessionID = Guid.NewGuid().ToString();
        /// <summary>
        /// Captured when the class initializes; Main subtracts it at the end to log the total run
        /// time.
        /// </summary>
        public static DateTime SessionStart = DateTime.Now;

        /// <summary>
        /// Subverzeichnis im TEMP-Verzeichnis, 
        /// alle Dateien werden im CyviVikBeleg-Subfolder geschrieben bzw. gehostet...
        /// </summary>
        // Ansonsten könnten temporäre Dateien an beliebigen Stellen im Filesystem landen (Desktop, Downloads,...) und der Benutzer verliert leicht die Übersicht..
        static string TmpDir = Path.GetTempPath() + CyviVikBelegTmpSub;
        /// <summary>
        /// Read once when the class initializes; GetConsoleWindow yields zero when the process has
        /// no console, and Hide and Show both reuse this value.
        /// </summary>
        static readonly IntPtr handle = GetConsoleWindow();//make the console window disappear during run time
        /// <summary>
        /// Win32 ShowWindow command values: 0 hides the window, 5 shows it in its current size and
        /// position.
        /// </summary>
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        #endregion

        #region Webservice Fehler Beleg/DokumenteFBNR
        /// <summary>
        /// Abfruf vom Webservice Beleg/Dokumente_FBNR (Anfrage templateBelege einlesen)
        /// </summary>
        /// <param name="arg">CommandLine Arg "/fbnr:56_50001_99039"</param>
        /// <exception cref="Exception"></exception>
        private static void VerarbeiteFBNR(string arg)
        {
            //berater_mandanten_bnr
            var fbnr = arg.ToLower().Replace(@"/fbnr:", "");

            // Example: "/fbnr:56_50001_99039" is lowercased and stripped to "56_50001_99039",
            // which splits into exactly three parts; any other count ends processing with a
            // warning.
            var fbnrTeile = fbnr.Split('_');

            if (fbnrTeile.Length != 3)
            {
                Log?.Warn($"{SessionID} FBNR ungültig muss 3 teile haben (zB berater_mandanten_bnr) ...");
                return;
            }
            //Array Teil-0
            var berater = fbnrTeile[0];
            // Each of the three parts must parse as a long; an empty or non-numeric part stops the
            // method before any request is made.
            if (string.IsNullOrEmpty(berater) || !long.TryParse(berater, out long lBerater))
            {
                Log?.Warn($"{SessionID} FBNR 1. teil muss Beraternummer (zahl) sein (zB berater_mandanten_bnr) ...");
                return;
            }
            //Array Teil-1
            var mandant = fbnrTeile[1];
            if (string.IsNullOrEmpty(mandant) || !long.TryParse(mandant, out long lMandant))
            {
                Log?.Warn($"{SessionID} FBNR 2. teil muss Mandantennummer (zahl) sein (zB berater_mandanten_bnr) ...");
                return;
            }
            //Array Teil-2
            var bnr = fbnrTeile[2];
            if (string.IsNullOrEmpty(bnr) || !long.TryParse(bnr, out long lBNr))
            {
                Log?.Warn($"{SessionID} FBNR 3. teil muss Belegnummer (zahl) sein (zB berater_mandanten_bnr) ...");
                return;
            }

            // Stays null when the call throws, which skips the whole write-and-open block below.
            DokumenteFBNRResponse response = null;
            Log?.Info($"{SessionID} Request Berater: {lBerater} Mandant: {lMandant} BNR: {lBNr}");
            // JsonServiceClient takes only the base URL; the path comes from the Route attribute
            // on the request type, and the client is disposed after the call.
            using (var clientFIBUCloud = new JsonServiceClient(CyvivikWebServiceUrl))
            {
                DateTime startTime = DateTime.Now;
                Log?.Info($"{SessionID} Request => {CyvivikWebServiceUrl}/cyvivik/DokumenteFBNR start");
                try
                {
                    response = clientFIBUCloud.Post(new DokumenteFBNRRequest
                    {
                        beraterGuids = BeraterGUIDs,
                        mandant = lMandant,
                        berater = lBerater,
                        bnr = lBNr
                    });
                }
                catch (Exception ex)
                {
                    // Only logs; execution continues with response still null.
                    AbfrufFehlerAnzeigen(ex);
                }
                // Elapsed seconds with two integer digits, e.g. 3.456 s is logged as 03.46s.
                Log?.Info($"{SessionID} Request => {CyvivikWebServiceUrl}/cyvivik/DokumenteFBNR ende, Laufzeit: {(DateTime.Now - startTime).TotalSeconds:0#.00}s");
            }

            if (response != null && response.dokumente != null && response.dokumente.Any())
            {
                foreach (var dokument in response.dokumente)
                {
                    // The local name is the document id plus the extension of the service-supplied
                    // file name, e.g. id 99039 with "scan.PDF" becomes "99039.PDF" in TmpDir.
                    var tmpFile = Path.Combine(TmpDir, $"{dokument.id}{Path.GetExtension(dokument.dateiname)}");
                    var fiFile = new FileInfo(tmpFile);
                    // Writes only when the file is missing or its length differs from the received
                    // bytes; an existing file of equal size is reused unchanged.
                    if (!fiFile.Exists || fiFile.Length != dokument.dokument_bin.Length)
                    {
                        try
                        {
                            Log?.Info($"{SessionID} Datei {dokument.dateiname} => {tmpFile} mit Größe {dokument.dokument_bin.Length} schreiben");
                            File.WriteAllBytes(tmpFile, dokument.dokument_bin);
                        }
                        catch (Exception ex)
                        {
                            Log?.Error($"{SessionID} Fehler beim schreiben in Datei {tmpFile}", ex);
                        }
                    }
                    else
                    {
                        Log?.Info($"{SessionID} Datei {dokument.dateiname} existiert bereits mit Größe {fiFile.Length} schreiben");
                    }

                    // FileInfo caches its state from the Exists check above, so Refresh is needed
                    // to see a file written just now; without it a new file would still report as
                    // missing.
                    fiFile.Refresh();
                    if (fiFile.Exists)
                    {
                        Log?.Info($"{SessionID} Datei {tmpFile} geschrieben. Größe {fiFile.Length}");
                        // Any file present after the write attempt is opened, including an older
                        // copy left in place when writing failed.
                        ShellExecute(tmpFile);
                    }
                    else
                    {
                        Log?.Warn($"{SessionID} Datei {tmpFile} konnte nicht geschrieben werden.");
                    }
                }
            }


        }
        #endregion

        #region Webservice Beleg/Dokumente_ISMl
        /// <summary>
        /// Abfruf vom Webservice Beleg/Dokumente_ISML
        /// </summary>
        /// <param name="arg">CommandLine Arg "/dok_id:1234_4213"</param>
        /// <exception cref="Exception"></exception>
        private static void VerarbeiteDok_Id(string arg)
        {

            // TmpDir must exist here; Main calls TempBereinigung first, which creates it,
            // otherwise GetFiles would throw.
            var tmpFiles = Directory.GetFiles(TmpDir);

            //Webservice Request am besten nur für dok_ids die nicht als File schon vorhanden sind...
            List<long> allDok_ids = new List<long>();
            List<long> webserviceDok_Ids = new List<long>();
            var dok_idListe = arg.ToLower().Replace(@"/dok_id:", "");
            // Example: "/dok_id:1234_4213" gives two IDs; unparseable pieces are logged and
            // skipped while the rest are still processed.
            var dok_ids = dok_idListe.Split('_');
            foreach (var tmpDok_id in dok_ids)
            {
                if (long.TryParse(tmpDok_id, out long lDok_Id))
                {
                    allDok_ids.Add(lDok_Id);
                    // An ID goes to the service only when no path in TmpDir contains its
                    // DokIdFileName pattern; IDs with a local file are kept only in allDok_ids.
                    if (!tmpFiles.Any(f => f.Contains(DokIdFileName(lDok_Id))))
                    {
                        webserviceDok_Ids.Add(lDok_Id);
                    }
                }
                else
                {
                    Log?.Warn($"{SessionID} ID keine gültige Zahl ({tmpDok_id})...");
                }
            }

            // Nothing valid was parsed, so neither the service nor local files are consulted.
            if (!allDok_ids.Any())
            {
                Log?.Warn($"{SessionID} nichts zu verarbeiten (arg: {arg})...");
                return;
            }

            DokumenteISMLResponse response = null;
            // When every ID already has a local file, no request is sent and response stays null,
            // so only the final loop opens files.
            if (webserviceDok_Ids.Any())
            {
                Log?.Info($"{SessionID} Dokumente_ids für Request: {string.Join(",", webserviceDok_Ids)}");
                using (var clientFIBUCloud = new JsonServiceClient(CyvivikWebServiceUrl))
                {
                    DateTime startTime = DateTime.Now;
                    Log?.Info($"{SessionID} Request => {CyvivikWebServiceUrl}/cyvivik/DokumenteISML start");
                    try
                    {
                        response = clientFIBUCloud.Post(new DokumenteISMLRequest
                        {
                            dokumente_ids = webserviceDok_Ids,
                            beraterGuids = BeraterGUIDs
                        });
                    }
                    catch (Exception ex)
                    {
                        AbfrufFehlerAnzeigen(ex);
                    }
                    Log?.Info($"{SessionID} Request => {CyvivikWebServiceUrl}/cyvivik/DokumenteISML ende, Laufzeit: {(DateTime.Now - startTime).TotalSeconds:0#.00}s");
                }
            }
            else
            {
                Log?.Info($"{SessionID} Keine Webservice Requests nötig, alle Dok_IDs lokal vorhanden...");
            }



            if (response != null && response.dokumente != null && response.dokumente.Any())
            {
                foreach (var dokument in response.dokumente)
                {
                    var tmpFile = Path.Combine(TmpDir, $"{dokument.id}{Path.GetExtension(dokument.dateiname)}");
                    // Per-document info text from the service is only logged as a warning and does
                    // not stop writing or opening the file.
                    if(!string.IsNullOrWhiteSpace(dokument.infos))
                        Log?.Warn($"{SessionID} Infos Dokumente Request: {dokument.infos}");

                    var fiFile = new FileInfo(tmpFile);
                    // Same reuse rule and Refresh step as in VerarbeiteFBNR.
                    if (!fiFile.Exists || fiFile.Length != dokument.dokument_bin.Length)
                    {
                        try
                        {
                            Log?.Info($"{SessionID} Datei {dokument.dateiname} => {tmpFile} mit Größe {dokument.dokument_bin.Length} schreiben");
                            File.WriteAllBytes(tmpFile, dokument.dokument_bin);
                        }
                        catch (Exception ex)
                        {
                            Log?.Error($"{SessionID} Fehler beim schreiben in Datei {tmpFile}", ex);
                        }
                    }
                    else
                    {
                        Log?.Info($"{SessionID} Datei {dokument.dateiname} existiert bereits mit Größe {fiFile.Length} schreiben");
                    }

                    fiFile.Refresh();
                    if (fiFile.Exists)
                    {
                        Log?.Info($"{SessionID} Datei {tmpFile} geschrieben. Größe {fiFile.Length}");
                        ShellExecute(tmpFile);
                    }
                    else
                    {
                        Log?.Warn($"{SessionID} Datei {tmpFile} konnte nicht geschrieben werden.");
                    }
                }
            }

            //eh schon die als File vorhandenen anzeigen bzw rausholen..
            tmpFiles = Directory.GetFiles(TmpDir);
            // The rescanned list includes files just written; this loop opens local copies only
            // for IDs the response did not contain, so files opened above are not opened again
            // here.
            foreach (var dok_id in allDok_ids)
            {
                //webservice requests bei einen request nicht oder nicht alle dokumente zurück bekommen
                // und dokument lokal vorhanden...
                if (!(response?.dokumente?.Any(f => f.id == dok_id)).GetValueOrDefault(false) && tmpFiles.Any(f => f.Contains(DokIdFileName(dok_id))))
                {
                    // The first match wins when several files contain the pattern, e.g. the same
                    // id saved with two extensions.
                    var tmpFile = tmpFiles.First(f => f.Contains(DokIdFileName(dok_id)));
                    if (File.Exists(tmpFile))
                    {
                        Log?.Info($"{SessionID} Datei {tmpFile} aus Temp-Verzeichniss anzeigen...");
                        ShellExecute(tmpFile);
                    }
                    else
                        Log?.Warn($"{SessionID} Dok_Id: {dok_id} bzw Datei {tmpFile} nicht vorhanden");
                }
            }
        }

        /// <summary>
        /// FileName "teil" zur Suche nach Dok-Id im TempDir
        /// </summary>
        /// <param name="dok_id"></param>
        /// <returns></returns>
        private static string DokIdFileName(long dok_id)
        {
            // Example on Windows with id 1234: "\CyviVik.Beleg\1234." The separator and folder
            // name restrict matches to TmpDir, and the separator before the id and the trailing
            // dot keep 1234 from matching "51234.pdf" or "12345.pdf".
            return string.Format("{0}{1}{0}{2}.", Path.DirectorySeparatorChar, CyviVikBelegTmpSub, dok_id);
        }
        #endregion

        /// <summary>
        /// Looked up by name on every access; log4net returns the same logger instance for a given
        /// name.
        /// </summary>
        public static log4net.ILog Log
        {
            get { return log4net.LogManager.GetLogger("CyviVik.Beleg"); }
        }

        private static string CurrentDir
        {
            get
            {
                // Location of the running assembly; GetHtmlCode reads the HTML template from this
                // directory, not from the working directory.
                string executingFile = Assembly.GetExecutingAssembly().Location;
                return Path.GetDirectoryName(executingFile);
            }
        }

        /// <summary>
        /// Konfiguration bzw Konfigurationsfehler / Initialisieren
        /// </summary>
        /// <returns></returns>
        private static bool GetAppSettings()
        {
            // GetValue throws when a key is absent, so each setting has its own try block:
            // BeraterGUIDs and CyvivikWebServiceUrl are required and return false, while the
            // others log a warning and keep their defaults.
            AppSettingsReader settingsReader = new AppSettingsReader();
            try
            {
                var strTmp = settingsReader.GetValue("BeraterGUIDs", Type.GetType("System.String")).ToString();
                // Entries are split on commas only and not trimmed, so spaces around a comma stay
                // part of each GUID.
                BeraterGUIDs = strTmp.Split(',').ToList();
            }
            catch (Exception ex)
            {
                Log?.Error($"{SessionID} AppSettingsReader: BeraterGUIDs konnte nicht gefunden werden...", ex);
                return false;
            }

            if (!BeraterGUIDs.Any())
            {
                Log?.Error($"{SessionID} Keine BeraterGUIDs vorhanden...");
                return false;
            }

            try
            {
                var strTmp = settingsReader.GetValue("CyvivikWebServiceUrl", Type.GetType("System.String")).ToString();
                CyvivikWebServiceUrl = strTmp;
            }
            catch (Exception ex)
            {
                Log?.Error($"{SessionID} AppSettingsReader: CyvivikWebServiceUrl konnte nicht gefunden werden...", ex);
                return false;
            }
            Log?.Info($"{SessionID} Konfiguration CyvivikWebServiceUrl: {CyvivikWebServiceUrl}");

            try
            {
                var strTmp = settingsReader.GetValue("BelegInHtmlEinbetten", Type.GetType("System.String")).ToString();
                // Only the text "true" in any letter case enables embedding; any other value
                // disables it.
                BelegInHtmlEinbetten = strTmp.ToLower() == "true";
            }
            catch (Exception ex)
            {
                Log?.Warn($"{SessionID} AppSettingsReader: BelegInHtmlEinbetten konnte nicht gefunden werden...", ex);
            }
            Log?.Info($"{SessionID} Konfiguration BelegInHtmlEinbetten: {BelegInHtmlEinbetten}");

            try
            {
                var strTmp = settingsReader.GetValue("TempFilesLoeschenNachMinuten", Type.GetType("System.String")).ToString();
                // A non-numeric value leaves the default unchanged without a warning.
                if (int.TryParse(strTmp, out int minuten)) TempFilesLöschenNachMinuten = minuten;
            }
            catch (Exception ex)
            {
                Log?.Warn($"{SessionID} AppSettingsReader: TempFilesLöschenNachMinuten konnte nicht gefunden werden", ex);
            }
            Log?.Info($"{SessionID} Konfiguration TempFilesLoeschenNachMinuten: {TempFilesLöschenNachMinuten}");

            try
            {
                var strTmp = settingsReader.GetValue("BelegEinbettenInHtml", Type.GetType("System.String")).ToString();
                BelegEinbettenInHtml = strTmp;
            }
            catch (Exception ex)
            {
                Log?.Warn($"{SessionID} AppSettingsReader: BelegEinbettenInHtml konnte nicht gefunden werden...", ex);
            }
            Log?.Info($"{SessionID} Konfiguration BelegEinbettenInHtml: {BelegEinbettenInHtml}");


            try
            {
                var strTmp = settingsReader.GetValue("FileExtBelegInHtmlEinbetten", Type.GetType("System.String")).ToString();
                // Lowercased because GetShellFileName compares the entries against a lowercased
                // file extension.
                FileExtBelegInHtmlEinbetten = (strTmp ?? "").ToLower();
            }
            catch (Exception ex)
            {
                Log?.Warn($"{SessionID} AppSettingsReader: FileExtBelegInHtmlEinbetten konnte nicht gefunden werden...", ex);
            }
            Log?.Info($"{SessionID} Konfiguration FileExtBelegInHtmlEinbetten: {FileExtBelegInHtmlEinbetten}");

            // Reached only when both required settings were read.
            return true;
        }

        /// <summary>
        /// Main Window verstecken (wenn nicht Debuggt wird...)
        /// </summary>
        public static void Hide()
        {
            ShowWindow(handle, SW_HIDE); //hide the console
        }
        /// <summary>
        /// Main Window anzeigen (für Debugging...)
        /// </summary>
        public static void Show()
        {
            ShowWindow(handle, SW_SHOW); //show the console
        }

        static void Main(string[] args)
        {

            //Main Window nur anzeigen wenn auf nicht als Debugger gestartet
            if (!Debugger.IsAttached)
            {
                // The console stays visible only under a debugger, where Main also waits for Enter
                // at the end.
                Hide();
            }

            Log?.Info($"{SessionID} Start...");
            Log?.Debug($"{SessionID} args: {(args != null && args.Length > 0 ? string.Join(",", args) : "(keine)")}");

            // Startup stops before touching TmpDir or the service when a required setting is
            // missing.
            if (!GetAppSettings())
            {
                Log?.Info($"{SessionID} Wegen Konfigurationsfehler beenden...");
                return;
            }

            // Must run before argument processing, because it creates TmpDir, which
            // VerarbeiteDok_Id lists at once. It also removes expired files, so those IDs are
            // requested from the service again.
            TempBereinigung();

            // Arguments are handled in order, each with its own request; the prefix check ignores
            // case, and arguments without either prefix are ignored.
            foreach (var arg in args)
            {
                //CyviVik:/dok_id:5091858
                if (arg.ToLower().StartsWith(@"/dok_id:")) VerarbeiteDok_Id(arg);
                //DokumenteFBNR
                //Beleg-Webservice "Dokumente_FBNR"
                if (arg.ToLower().StartsWith(@"/fbnr:")) VerarbeiteFBNR(arg);
            }

            Log?.Info($"{SessionID} Ende ... Laufzeit: {(DateTime.Now - SessionStart).TotalSeconds:0#.00}s");
            if (Debugger.IsAttached)
            {
                Console.ReadLine();
            }
        }

        /// <summary>
        /// TempFile mit Sell-Commando öffnen
        /// </summary>
        /// <param name="tmpFile"></param>
        private static void ShellExecute(string tmpFile)
        {
            // With UseShellExecute the OS opens the file with its associated program; Start does
            // not wait, and disposing only releases the Process object, not the started program.
            using (Process process = new Process())
            {
                process.StartInfo.FileName = GetShellFileName(tmpFile);
                process.StartInfo.UseShellExecute = true;
                Log.Info($"{SessionID} Start Shell mit {process.StartInfo.FileName}");
                process.Start();
            }
        }

        /// <summary>
        /// Bereinigung des Temp-Verzeichnis, zu alte Belege löschen
        /// </summary>
        /// <returns>verbliebende temp-files</returns>
        private static string[] TempBereinigung()
        {
            Log?.Info($"{SessionID} TempBereinigung");
            // Creates TmpDir if needed; CreateDirectory does nothing for an existing folder.
            Directory.CreateDirectory(TmpDir);
            var tmpFiles = Directory.GetFiles(TmpDir);

            Log?.Debug($"{SessionID} Anzahl der tmpFiles: {tmpFiles.Length} ...");
            foreach (var tmpFile in tmpFiles)
            {
                var fiFile = new FileInfo(tmpFile);

                // Age is taken from CreationTime. With the default 15 minutes, a file created 20
                // minutes ago is older than now minus 15 minutes and is deleted, while one created
                // 10 minutes ago is kept.
                if (fiFile.CreationTime < DateTime.Now.AddMinutes(-TempFilesLöschenNachMinuten))
                {
                    try
                    {
                        // A failed delete, e.g. a file still open in another program, is only
                        // logged and the loop continues.
                        File.Delete(tmpFile);
                        Log?.Debug($"{SessionID} Datei {tmpFile} gelöscht ...");
                    }
                    catch (Exception ex)
                    {
                        Log?.Debug($"{SessionID} Datei {tmpFile} konnte nicht gelöscht werden...");
                    }
                }
                else
                {
                    Log?.Debug($"{SessionID} Datei {tmpFile} wird nicht gelöscht da noch keine Stunde alt...");
                }
            }
            // The listing is taken after deletion, so it holds only files that were kept or could
            // not be deleted.
            return Directory.GetFiles(TmpDir);
        }

        /// <summary>
        /// HTML-Vorlage lesen und Variablen ersetzen
        /// </summary>
        /// <returns>htmlCode mit ersetzten Variablen</returns>
        private static string GetHtmlCode(string htmlFile, Dictionary<string, string> variablen)
        {

            string htmlCode = "";
            try
            {
                // The template path is relative to the executable's directory.
                htmlCode = File.ReadAllText(Path.Combine(CurrentDir, htmlFile));
            }
            catch (Exception)
            {
                Log?.Error($"{SessionID} Datei {htmlFile} konte nicht gelesen werden...");
                // An empty result makes GetShellFileName fall back to opening the document itself.
                return htmlCode;
            }

            // Only the placeholders {BelegFile} and {Title} are replaced, each at every
            // occurrence; other braces stay as they are.
            if (variablen.ContainsKey("BelegFile"))
                htmlCode = htmlCode.Replace("{BelegFile}", variablen["BelegFile"]);
            if (variablen.ContainsKey("Title"))
                htmlCode = htmlCode.Replace("{Title}", variablen["Title"]);

            Log?.Debug($"{SessionID} htmlCode:\n{htmlCode}");
            return htmlCode;
        }

        /// <summary>
        /// gibt das zu öffnende FileName zurück, entweder tmpFile selbst oder ein HTMLFile zum "BelegInHtmlEinbetten" für Dateiextensions zB PDF, JPG...
        /// </summary>
        /// <param name="tmpFile">belegname mit Extension</param>
        /// <returns></returns>
        private static string GetShellFileName(string tmpFile)
        {
            string fileExtension = Path.GetExtension(tmpFile).ToLower();
            // Entries are trimmed, so ".pdf, .jpg" matches as well.
            if (FileExtBelegInHtmlEinbetten.Split(',').Any(ext => ext.Trim() == fileExtension))
            {
                //FileExtBelegInHtmlEinbetten
                if (BelegInHtmlEinbetten)
                {
                    // A new GUID per call means each opening writes a fresh HTML file in the same
                    // folder, which a later TempBereinigung removes once it has expired.
                    var belegFile = Path.Combine(Path.GetDirectoryName(tmpFile), $"html-{Guid.NewGuid()}.html");
                    var htmlCode = GetHtmlCode(BelegEinbettenInHtml, new Dictionary<string, string>
                    {
                        { "BelegFile", "file://" + tmpFile.Replace("\\","/") },
                        { "Title", Path.GetFileNameWithoutExtension(tmpFile)}
                    });
                    if (!string.IsNullOrEmpty(htmlCode))
                    {
                        try
                        {
                            File.WriteAllText(belegFile, htmlCode);
                            // On success the shell opens the HTML page instead of the document.
                            return belegFile;
                        }
                        catch (Exception ex)
                        {
                            Log?.Error($"{SessionID} BelegInHtmlEinbetten HTML-File " + belegFile + " konnte nicht geschrieben werden!", ex);
                        }
                    }
                    else
                    {
                        Log?.Warn($"{SessionID} BelegEinbettenInHtml nicht möglich");
                    }
                }
            }
            // Fallback for extensions not in the list, embedding switched off, an empty template
            // or a failed write.
            return tmpFile;
        }

        private static void AbfrufFehlerAnzeigen(Exception ex)
        {
            // Logs the session ID as the message with the exception attached; callers then
            // continue with a null response.
            Log?.Error(SessionID, ex);
        }
    }
}
