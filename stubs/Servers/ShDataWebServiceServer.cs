// Stand-in for the Shanghai municipal data web service (SHDataServiceReference.ISHDataWebService) that SHDataWebServiceClient calls over SOAP 1.1 (BasicHttpBinding).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace ObviTix.Stubs
{
    /// <summary>One call of the SH data web service and whether it was accepted.</summary>
    public class ShDataCall
    {
        public DateTime Time;
        public string Path;
        public string SoapAction;
        public string ContentType;
        /// <summary>Process_InOutRecords, LoginDT or UpLoadTrafficCardChargeDT.</summary>
        public string Operation;
        /// <summary>The parameters by name as sent (InOutRecordId, userType …); null for xsi:nil.</summary>
        public Dictionary<string, string> Args = new Dictionary<string, string>();
        public bool Accepted;
        /// <summary>Why a call was refused (the fault text), or null.</summary>
        public string Error;
    }

    /// <summary>
    /// The service on http://127.0.0.1:9310/ (any path below it). Contract namespace http://tempuri.org/, wrapped
    /// operations, SOAPAction "http://tempuri.org/ISHDataWebService/{op}". A call whose action matches its body
    /// element and whose parameters are all present (the int ones as integers; strings may be nil) is kept as
    /// accepted and answered with the empty &lt;{op}Response xmlns="http://tempuri.org/"/&gt; (all three are void);
    /// anything else is kept as refused and answered with a SOAP fault (HTTP 500).
    /// </summary>
    public static class ShDataWebServiceServer
    {
        public const int DefaultPort = 9310;
        public const string ContractNamespace = "http://tempuri.org/";

        /// <summary>Parameters of each operation in contract order; true = int.</summary>
        private static readonly Dictionary<string, KeyValuePair<string, bool>[]> Operations = new Dictionary<string, KeyValuePair<string, bool>[]>
        {
            ["Process_InOutRecords"] = Params("InOutRecordId:int", "userType", "IsInOut", "InOrOutTime", "stopSJ", "totalMoney", "payMoney", "payType"),
            ["LoginDT"] = Params("OperatorId:int", "batchCode"),
            ["UpLoadTrafficCardChargeDT"] = Params("OperatorId:int", "batchCode", "bizSn", "tradeType:int", "recordType:int", "consumeType:int", "consumeCardRecordsId:int"),
        };

        public static int Port => server.Port;
        /// <summary>Every call, accepted or not, in order.</summary>
        public static ConcurrentQueue<ShDataCall> Calls { get; private set; } = new ConcurrentQueue<ShDataCall>();

        private static readonly StandIn server = new StandIn();

        /// <summary>Starts listening on http://127.0.0.1:port/; a second call does nothing.</summary>
        public static void Start(int port = DefaultPort)
        {
            server.Http(port, "ShDataWebServiceServer", Serve);
        }

        public static void Stop()
        {
            server.Stop();
        }

        /// <summary>Forgets every call.</summary>
        public static void Reset()
        {
            Calls = new ConcurrentQueue<ShDataCall>();
        }

        private static KeyValuePair<string, bool>[] Params(params string[] names)
        {
            return names.Select(n => new KeyValuePair<string, bool>(n.Split(':')[0], n.EndsWith(":int"))).ToArray();
        }

        private static void Serve(HttpListenerContext ctx)
        {
            ShDataCall call = new ShDataCall
            {
                Time = DateTime.Now,
                Path = ctx.Request.Url.AbsolutePath,
                SoapAction = ctx.Request.Headers["SOAPAction"],
                ContentType = ctx.Request.ContentType
            };
            string reply;
            int status = 200;
            try
            {
                Check(StandIn.Text(ctx), call);
                call.Accepted = true;
                reply = "<s:Envelope xmlns:s=\"" + StandIn.SoapNs + "\"><s:Body><" + call.Operation + "Response xmlns=\"" + ContractNamespace + "\"/></s:Body></s:Envelope>";
            }
            catch (Exception ex)
            {
                status = 500;
                call.Error = ex.Message;
                reply = "<s:Envelope xmlns:s=\"" + StandIn.SoapNs + "\"><s:Body><s:Fault><faultcode>s:Client</faultcode><faultstring xml:lang=\"en-US\">"
                    + System.Security.SecurityElement.Escape(ex.Message) + "</faultstring></s:Fault></s:Body></s:Envelope>";
            }
            Calls.Enqueue(call);
            StandIn.Reply(ctx, status, "text/xml; charset=utf-8", reply);
        }

        /// <summary>Reads the call into call.Operation/Args; throws with the reason when it is not well-formed.</summary>
        private static void Check(string text, ShDataCall call)
        {
            XElement op = StandIn.SoapOperation(text, call.Args, "empty SOAP Body");
            call.Operation = op.Name.LocalName;
            KeyValuePair<string, bool>[] parameters;
            if (op.Name.NamespaceName != ContractNamespace || !Operations.TryGetValue(call.Operation, out parameters))
                throw new InvalidDataException("unknown operation {" + op.Name.NamespaceName + "}" + call.Operation);
            string action = (call.SoapAction ?? "").Trim('"');
            if (action != ContractNamespace + "ISHDataWebService/" + call.Operation)
                throw new InvalidDataException("SOAPAction '" + action + "' does not match " + call.Operation);
            foreach (KeyValuePair<string, bool> p in parameters)
            {
                XElement a = op.Elements().FirstOrDefault(e => e.Name.LocalName == p.Key);
                if (a == null) throw new InvalidDataException("parameter " + p.Key + " missing");
                if (a.Name.NamespaceName != ContractNamespace) throw new InvalidDataException("parameter " + p.Key + " not in " + ContractNamespace);
                int n;
                if (p.Value && !int.TryParse(a.Value, out n)) throw new InvalidDataException("parameter " + p.Key + " is not an integer");
            }
        }
    }
}
