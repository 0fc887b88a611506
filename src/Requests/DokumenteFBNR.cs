/*
 * Request and response types for looking up documents by berater, mandant and bnr; the Route
 * attribute supplies the path JsonServiceClient posts to, and IReturn fixes the type Post returns.
 */
using ServiceStack;
using System.Collections.Generic;

namespace CyviVik.Beleg.Requests
{
    /// <summary>
    /// Abfruf Webservice /cyvivik/DokumenteFBNR
    /// </summary>
    [Route("/cyvivik/DokumenteFBNR", "POST,GET")]
    public class DokumenteFBNRRequest : IReturn<DokumenteFBNRResponse>
    {
        public List<string> beraterGuids { get; set; }

        public long berater { get; set; }
        public long mandant { get; set; }
        public long bnr { get; set; }

    }

    public class DokumenteFBNRResponse
    {
        public List<dokumente> dokumente { get; set; }
    }


}
