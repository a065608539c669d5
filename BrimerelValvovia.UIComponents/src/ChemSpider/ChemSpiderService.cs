/*
 * Runs a compound search against a web API and turns the hits into ChemSpiderResult objects. The
 * public method posts one filter built from whichever search input is given. The reply carries a
 * query id. GetStatusAndResultsFromChemSpiderAsync polls that query's status, then reads the list
 * of record ids. GetChemspiderResults fetches each record's details and can also fetch a structure
 * image, which it saves as a PNG under the temp folder. Every HTTP call blocks on .Result. The URL
 * template fields are reset on each use, so they carry nothing between searches.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web.Script.Serialization;

namespace BrimerelValvovia.UIComponents.ChemSpider
{
    /// <summary>
    /// ChemSpiderService
    /// </summary>
    public class ChemSpiderService : IChemSpiderService
    {
        private const string QueryIdString = "queryId";
        private const string ResultsString = "results";
        private const string StatusString = "status";
        /// <summary>
        /// Pause between status polls in milliseconds; together with MaxStatusPolls this caps the
        /// wait at about 60 seconds of sleeping.
        /// </summary>
        private const int StatusPollDelay = 1000;
        private const int MaxStatusPolls = 60;

        /// <summary>
        /// URL templates whose {0} is the query id or record id; each is reassigned just before it
        /// is formatted.
        /// </summary>
        private string m_getResultsUrl;
        private string m_getStatusUrl;
        private string m_getImageResultsUrl;

        /// <summary>
        /// Address of the compounds web API, ending in '/'; the setting ChemSpiderBaseAddress
        /// overrides the public one.
        /// </summary>
        public string BaseAddress { get; set; } = ConfigurationManager.AppSettings["ChemSpiderBaseAddress"] ?? "https://api.rsc.org/compounds/v1/";

        /// <summary>
        /// Query statuses that end polling, matched case-sensitively against the status reply's
        /// "status" value.
        /// </summary>
        private readonly HashSet<string> m_finishedStatus = new HashSet<string> { "Suspended", "Failed", "Not Found", "Complete" };

        /// <summary>
        /// Method to Start Simple Search Async using HttpClient based on InChIKey, SMILES, compound name or chemical formula
        /// </summary>
        /// <param name="inchiKey">InChIKey</param>
        /// <param name="smileskey">SMILES</param>
        /// <param name="compoundName">Compound Name</param>
        /// <param name="formulaName">Chemical Formula</param>
        /// <param name="compoundsToDisplay">Compounds To Display</param>
        /// <param name="callFromChemSpiderSearch">Whether structure images are loaded as well</param>
        public List<ChemSpiderResult> StartSimpleSearchAsyncByInchiorSmilesKeyHttpClient(string inchiKey, string smileskey, string compoundName, string formulaName, int compoundsToDisplay = 0, bool callFromChemSpiderSearch = false)
        {
            // May end up null, because GetStatusAndResultsFromChemSpiderAsync returns null when
            // there are no hits or no details; callers must check for both null and an empty list.
            List<ChemSpiderResult> chemspiderResults = new List<ChemSpiderResult>();

            string content = string.Empty;
            string requestUrl = string.Empty;

            // Each non-empty input overwrites the filter and URL set by the checks before it, so
            // formula wins over name, name over SMILES and SMILES over InChIKey. For example, an
            // InChIKey plus a compound name searches by name. If all four are empty, content and
            // requestUrl stay empty.
            if (!string.IsNullOrEmpty(inchiKey))
            {
                var filter = new { inchikey = inchiKey };

                var serializer = new JavaScriptSerializer();
                content = serializer.Serialize(filter);

                requestUrl = BaseAddress + "filter/inchikey";
            }

            if (!string.IsNullOrEmpty(smileskey))
            {
                var filter = new { smiles = smileskey };

                var serializer = new JavaScriptSerializer();
                content = serializer.Serialize(filter);

                requestUrl = BaseAddress + "filter/smiles";
            }

            if (!string.IsNullOrEmpty(compoundName))
            {
                // Name and formula searches ask for hits sorted by reference count, highest first,
                // so a display limit keeps the most-cited compounds.
                var filter = new { name = compoundName, orderBy = "ReferenceCount", orderDirection = "Descending" };

                var serializer = new JavaScriptSerializer();
                content = serializer.Serialize(filter);

                requestUrl = BaseAddress + "filter/name";
            }

            if (!string.IsNullOrEmpty(formulaName))
            {
                var filter = new { formula = formulaName, orderBy = "ReferenceCount", orderDirection = "Descending" };

                var serializer = new JavaScriptSerializer();
                content = serializer.Serialize(filter);

                requestUrl = BaseAddress + "filter/formula";
            }

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("apikey", "YOUR_CHEMSPIDER_API_KEY");
                    StringContent stringContent = new StringContent(content);
                    // The reply to this post is JSON holding the queryId that the status and
                    // results calls use.
                    var response = client.PostAsync(requestUrl, stringContent).Result;
                    if (response != null)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            string contentd = response.Content.ReadAsStringAsync().Result;

                            chemspiderResults = GetStatusAndResultsFromChemSpiderAsync(client, contentd, compoundsToDisplay, callFromChemSpiderSearch);
                        }
                    }
                }
            }
            catch (HttpRequestException excepts)
            {
                // Tags a network failure with a marker in the exception's Data before rethrowing
                // it to the caller.
                excepts.Data.Add("CheckInternetConnection", System.Net.HttpStatusCode.InternalServerError);
                throw excepts;
            }
            catch (Exception)
            {
                // Any other failure, such as a missing queryId key or a bad image payload, ends
                // the search with the list as it stands, which is empty because the assignment
                // above never completed.
                return chemspiderResults;
            }

            return chemspiderResults;
        }

        private List<ChemSpiderResult> GetChemspiderResults(HttpClient client, dynamic[] results, int noOfResultsToDisplay = 0, bool callFromChemSpiderSearch = false)
        {
            List<ChemSpiderResult> chemspiderResults = new List<ChemSpiderResult>();

            if ((results != null) && (results.Count() > 0))
            {
                // {0} takes each hit's record id.
                string urlSegment = BaseAddress + "records/{0}/details";
                // Limits the fetch count to the number of hits. For example, 10 hits with 5
                // requested fetches 5, and 10 hits with 20 requested fetches 10. A request of 0
                // fetches all hits.
                noOfResultsToDisplay = (noOfResultsToDisplay > 0 && results.Count() > noOfResultsToDisplay) ? noOfResultsToDisplay : results.Count();
                for (int k = 0; k < noOfResultsToDisplay; k++)
                {
                    // Asks only for the fields that are copied into ChemSpiderResult.
                    string query = string.Format(urlSegment, results[k]) + "?fields=SMILES,Formula,InChIKey,CommonName,MonoisotopicMass,Mol2D";
                    var responseMessage = client.GetAsync(query).Result;
                    if (responseMessage != null)
                    {
                        if (responseMessage.IsSuccessStatusCode)
                        {
                            string contentm = responseMessage.Content.ReadAsStringAsync().Result;

                            var serializer = new JavaScriptSerializer();
                            ChemSpiderResult result = serializer.Deserialize<ChemSpiderResult>(contentm);

                            bool isChanged;
                            // Mol2D is replaced by its converted form before the result is stored.
                            result.Mol2D = ChemSpiderUtilities.ConvertMolString(result.Mol2D, out isChanged);
                            string txtOut;
                            if (!ChemSpiderUtilities.TryConvertFormula(result.Formula, out txtOut))
                            {
                                result.Formula = txtOut;
                            }
                            result.Formula = txtOut;
                            // The id comes from the hit list, not from the details reply.
                            result.ChemSpiderID = results[k];
                            if (callFromChemSpiderSearch)
                            {
                                // Image download happens only for calls that ask for it, which
                                // adds one extra request per hit.
                                m_getImageResultsUrl = BaseAddress + "records/{0}/image";
                                var imagequery = string.Format(m_getImageResultsUrl, results[k]);

                                var imageResultsResponseMessage = client.GetAsync(imagequery).Result;
                                if (imageResultsResponseMessage != null && imageResultsResponseMessage.IsSuccessStatusCode)
                                {
                                    var imageResultsResponseContent = imageResultsResponseMessage.Content.ReadAsStringAsync().Result;
                                    var imageSer = new JavaScriptSerializer();
                                    var queryIDResultsResponse = imageSer.Deserialize<object>(imageResultsResponseContent);
                                    string base64Image = string.Empty;
                                    // The image reply is a JSON object, and the value of its last
                                    // entry is taken as the base64 image.
                                    foreach (var r in queryIDResultsResponse)
                                    {
                                        base64Image = r.Value;
                                    }
                                    byte[] imageBytes = Convert.FromBase64String(base64Image);
                                    using (var ms = new MemoryStream(imageBytes, 0, imageBytes.Length))
                                    {
                                        ms.Write(imageBytes, 0, imageBytes.Length);
                                        using (var imageData = Image.FromStream(ms, true))
                                        {
                                            var tempPath = Path.GetTempPath();
                                            tempPath += "ChemSpiderMolStructure";
                                            if (!new DirectoryInfo(tempPath).Exists)
                                            {
                                                Directory.CreateDirectory(tempPath);
                                            }
                                            // For example, record id 2157 gives
                                            // <temp>\ChemSpiderMolStructure\2157.png. A file
                                            // already on disk is kept and reused rather than
                                            // overwritten.
                                            string path = tempPath + "\\" + result.ChemSpiderID + ".png";
                                            if (!File.Exists(path))
                                            {
                                                imageData.Save(path);
                                            }
                                            SetImagePath(result, path);
                                            imageData.Dispose();
                                        }
                                        ms.Dispose();
                                    }
                                }
                            }
                            // Results holds the total hit count, not the number fetched, so 10
                            // hits shown 5 at a time each carry 10.
                            result.Results = results.Count();
                            chemspiderResults.Add(result);
                        }
                    }
                }
            }

            // The count was reset above to the number fetched. It stays 0 only when the parameter
            // was 0 and there were no hits.
            if (noOfResultsToDisplay == 0)
            {
                return chemspiderResults;
            }

            return chemspiderResults.Take(noOfResultsToDisplay).ToList();
        }

        /// <summary>
        /// Kept apart from the search so that the search runs without the WPF assemblies.
        /// </summary>
        private static void SetImagePath(ChemSpiderResult result, string path)
        {
            result.ImagePath = new System.Windows.Media.Imaging.BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
        }

        private List<ChemSpiderResult> GetStatusAndResultsFromChemSpiderAsync(HttpClient client, string statusContent, int compoundsToDisplay, bool callFromChemSpiderSearch)
        {
            string queryId = null;
            object[] results = null;
            List<ChemSpiderResult> chemspiderResults = new List<ChemSpiderResult>();

            m_getStatusUrl = BaseAddress + "filter/{0}/status";

            var statusSerializer = new JavaScriptSerializer();
            // The submit reply must contain "queryId". If it is absent, the dictionary lookup
            // throws and the caller's general catch returns an empty list.
            dynamic queryIDResponseStatus = statusSerializer.Deserialize<object>(statusContent);
            queryId = queryIDResponseStatus[QueryIdString].ToString();
            var statusUrl = string.Format(m_getStatusUrl, queryId);

            // Polls once a second until a finished status arrives. A failed or unsuccessful status
            // reply repeats the request; after MaxStatusPolls requests the results are asked for
            // as they stand.
            for (int poll = 0; poll < MaxStatusPolls; poll++)
            {
                var statusResponseMessage = client.GetAsync(statusUrl).Result;
                if (statusResponseMessage != null)
                {
                    if (statusResponseMessage.IsSuccessStatusCode)
                    {
                        var statusResponseContent = statusResponseMessage.Content.ReadAsStringAsync().Result;
                        var queryIDsSerializer = new JavaScriptSerializer();
                        dynamic queryStatus = queryIDsSerializer.Deserialize<object>(statusResponseContent);
                        // A finished status leaves the loop before the sleep, so a query that is
                        // complete on the first poll costs no delay.
                        if (m_finishedStatus.Contains(queryStatus[StatusString].ToString()))
                        {
                            break;
                        }
                    }
                }
                // Sleeps also after unsuccessful replies, so failures use up polls at the same
                // pace as unfinished ones.
                System.Threading.Thread.Sleep(StatusPollDelay);
            }

            m_getResultsUrl = BaseAddress + "filter/{0}/results";
            var resultsUrl = string.Format(m_getResultsUrl, queryId);

            // If this request fails, results stays null, GetChemspiderResults returns an empty
            // list and this method returns null.
            var resultsResponseMessage = client.GetAsync(resultsUrl).Result;
            if (resultsResponseMessage != null)
            {
                if (resultsResponseMessage.IsSuccessStatusCode)
                {
                    var resultsResponseContent = resultsResponseMessage.Content.ReadAsStringAsync().Result;
                    dynamic queryIDResultsResponse = new JavaScriptSerializer().Deserialize<object>(resultsResponseContent);
                    // Some runtimes give JSON arrays as an ArrayList, others as an object array.
                    results = (queryIDResultsResponse[ResultsString] as System.Collections.IEnumerable)?.Cast<object>().ToArray();
                    if ((results == null) || (!results.Any()))
                    {
                        // An empty hit list returns null, not an empty list.
                        return null;
                    }
                }
            }

            // Uses the same client as the submit call, so every call shares its apikey header.
            chemspiderResults = GetChemspiderResults(client, results, compoundsToDisplay, callFromChemSpiderSearch);

            if (chemspiderResults.Count > 0)
            {
                return chemspiderResults;
            }

            // Also null when hits existed but no details request succeeded.
            return null;
        }
    }
}
