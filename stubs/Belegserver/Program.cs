// Replacement for the CyviVik web service, for running and testing CyviVik.Beleg here:
// answers POST /ws_alpha/cyvivik/DokumenteISML and /ws_alpha/cyvivik/DokumenteFBNR on localhost:8088
// with the files of the documents folder given as argument, each named <id>_<berater>_<mandant>_<bnr>_<dateiname>.
using System;
using System.IO;
using System.Linq;
using CyviVik.Beleg.Requests;
using Microsoft.AspNetCore.Builder;

var ordner = args[0];
var app = WebApplication.Create();

app.MapPost("/ws_alpha/cyvivik/DokumenteISML", (DokumenteISMLRequest request) => new DokumenteISMLResponse
{
    dokumente = Dokumente().Where(d => request.dokumente_ids.Contains(d.id)).ToList()
});
app.MapPost("/ws_alpha/cyvivik/DokumenteFBNR", (DokumenteFBNRRequest request) => new DokumenteFBNRResponse
{
    dokumente = Dokumente().Where(d => d.berater == request.berater && d.mandant == request.mandant && d.bnr == request.bnr).ToList()
});
app.Run("http://localhost:8088");

dokumente[] Dokumente() => Directory.GetFiles(ordner).Select(datei =>
{
    var teile = Path.GetFileName(datei).Split('_', 5);
    return new dokumente
    {
        id = long.Parse(teile[0]),
        berater = long.Parse(teile[1]),
        mandant = long.Parse(teile[2]),
        bnr = long.Parse(teile[3]),
        dateiname = teile[4],
        dokument_bin = File.ReadAllBytes(datei)
    };
}).ToArray();
