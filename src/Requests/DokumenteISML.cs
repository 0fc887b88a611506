/*
 * Request and response types for fetching documents by a list of IDs, plus the dokumente type both
 * responses share; each element carries the id and dateiname used for the local file name, the raw
 * bytes in dokument_bin, and optional infos text.
 */
using ServiceStack;
using System.Collections.Generic;

namespace CyviVik.Beleg.Requests
{
    /// <summary>
    /// Abfruf Webservice /cyvivik/DokumenteISML
    /// </summary>
    [Route("/cyvivik/DokumenteISML", "POST,GET")]
    public class DokumenteISMLRequest : IReturn<DokumenteISMLResponse>
    {
        public List<string> beraterGuids { get; set; }
        public List<long> dokumente_ids { get; set; }

    }

    public class DokumenteISMLResponse
    {
        public List<dokumente> dokumente { get; set; }
    }

    public class dokumente
    {
        public long id { get; set; }
        public byte[] dokument_bin { get; set; }
        public string dateiname { get; set; }
        public string guid { get; set; }
        public string hash { get; set; }
        public long? mandant { get; set; }
        public long? berater { get; set; }
        public long? bnr { get; set; }
        public string infos { get; set; }
    }

}
