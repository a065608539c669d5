// Stands in for the compounds web API that ChemSpiderService calls (filter, status, results,
// details and image requests). It listens on loopback and answers from the compound list the
// caller gives it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace ChemSpiderStandIn
{
    /// <summary>
    /// One compound the server knows; the record id is its position in the list plus one.
    /// </summary>
    public class Compound
    {
        public string CommonName { get; set; }
        public string Formula { get; set; }
        public string InChIKey { get; set; }
        public string SMILES { get; set; }
        public double MonoisotopicMass { get; set; }
        public string Mol2D { get; set; }
        public byte[] Image { get; set; }
    }

    public sealed class ChemSpiderServer : IDisposable
    {
        private readonly List<Compound> compounds;
        private readonly Dictionary<string, List<int>> queries = new Dictionary<string, List<int>>();
        private readonly HttpListener listener = new HttpListener();
        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        private readonly Thread thread;

        /// <summary>
        /// Address to give ChemSpiderService.BaseAddress, ending in '/'.
        /// </summary>
        public string BaseAddress { get; }

        public ChemSpiderServer(IEnumerable<Compound> compounds)
        {
            this.compounds = compounds.ToList();
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseAddress = "http://127.0.0.1:" + port + "/compounds/v1/";
            listener.Prefixes.Add(BaseAddress);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                int status = 200;
                object reply;
                try
                {
                    reply = Answer(context.Request);
                }
                catch (Exception ex)
                {
                    status = 400;
                    reply = new { error = ex.Message };
                }
                if (reply == null)
                {
                    status = 404;
                    reply = new { error = "not found" };
                }
                byte[] body = Encoding.UTF8.GetBytes(serializer.Serialize(reply));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private object Answer(HttpListenerRequest request)
        {
            string[] path = request.Url.AbsolutePath.Substring(new Uri(BaseAddress).AbsolutePath.Length).Trim('/').Split('/');
            lock (queries)
            {
                if (request.HttpMethod == "POST" && path.Length == 2 && path[0] == "filter")
                {
                    string text = new System.IO.StreamReader(request.InputStream).ReadToEnd();
                    Dictionary<string, object> filter = serializer.Deserialize<Dictionary<string, object>>(text);
                    string queryId = Guid.NewGuid().ToString();
                    queries[queryId] = Find(path[1], filter);
                    return new { queryId };
                }
                if (path.Length == 3 && path[0] == "filter" && queries.TryGetValue(path[1], out List<int> ids))
                {
                    if (path[2] == "status")
                    {
                        return new { status = "Complete", count = ids.Count };
                    }
                    if (path[2] == "results")
                    {
                        return new { results = ids };
                    }
                }
                if (path.Length == 3 && path[0] == "records" && int.TryParse(path[1], out int id) && id >= 1 && id <= compounds.Count)
                {
                    Compound compound = compounds[id - 1];
                    if (path[2] == "details")
                    {
                        return Details(compound, request.QueryString["fields"]);
                    }
                    if (path[2] == "image" && compound.Image != null)
                    {
                        return new { image = Convert.ToBase64String(compound.Image) };
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Ids of the compounds whose field equals the filter value, ignoring case.
        /// </summary>
        private List<int> Find(string field, Dictionary<string, object> filter)
        {
            Func<Compound, string> value;
            switch (field)
            {
                case "inchikey": value = c => c.InChIKey; break;
                case "smiles": value = c => c.SMILES; break;
                case "name": value = c => c.CommonName; break;
                case "formula": value = c => c.Formula; break;
                default: throw new ArgumentException("unknown filter " + field);
            }
            string wanted = filter[field].ToString();
            return Enumerable.Range(1, compounds.Count).Where(i => string.Equals(value(compounds[i - 1]), wanted, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private static Dictionary<string, object> Details(Compound compound, string fields)
        {
            Dictionary<string, object> all = new Dictionary<string, object>
            {
                { "SMILES", compound.SMILES },
                { "Formula", compound.Formula },
                { "InChIKey", compound.InChIKey },
                { "CommonName", compound.CommonName },
                { "MonoisotopicMass", compound.MonoisotopicMass },
                { "Mol2D", compound.Mol2D }
            };
            if (string.IsNullOrEmpty(fields))
            {
                return all;
            }
            List<string> wanted = fields.Split(',').ToList();
            return all.Where(pair => wanted.Contains(pair.Key, StringComparer.OrdinalIgnoreCase)).ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
