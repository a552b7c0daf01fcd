/*
 * Declares two SOAP operations and calls them over HTTP: I2LeakTest2 sends a string and a byte
 * array and gets a string back, and I2LeakTest3 sends a string and gets bytes back. Each call
 * wraps its arguments in a body object and then in an unwrapped message whose single body member
 * carries the operation's element name. The XML body therefore holds just that element, with its
 * fields in their Order. The client builds its binding and endpoint from the settings rather than
 * from a configuration file.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading.Tasks;

namespace DordeVan {
    // The client of the update web service, as a service reference generates it, with only the
    // members the program calls. Its address is the ServiceUrl user setting.

    [ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "DordeVan.LeakTestWsSoap")]
    public interface LeakTestWsSoap {
        /// <summary>
        /// ReplyAction "*" accepts a reply carrying any action, so the reply's action header is not
        /// matched against the operation.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/I2LeakTest2", ReplyAction = "*")]
        Task<I2LeakTest2Response> I2LeakTest2Async(I2LeakTest2Request request);

        [OperationContract(Action = "http://tempuri.org/I2LeakTest3", ReplyAction = "*")]
        Task<I2LeakTest3Response> I2LeakTest3Async(I2LeakTest3Request request);
    }

    /// <summary>
    /// With IsWrapped false and one body member, that member's element (here I2LeakTest2) becomes
    /// the whole message body instead of sitting inside an extra wrapper element.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class I2LeakTest2Request {
        [MessageBodyMember(Name = "I2LeakTest2", Namespace = "http://tempuri.org/", Order = 0)]
        public I2LeakTest2RequestBody Body;
        public I2LeakTest2Request(I2LeakTest2RequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace = "http://tempuri.org/")]
    public class I2LeakTest2RequestBody {
        /// <summary>
        /// With EmitDefaultValue false, a null s or ba is left out of the XML instead of being sent
        /// as a nil element.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string s;
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public byte[] ba;
        public I2LeakTest2RequestBody(string s, byte[] ba) { this.s = s; this.ba = ba; }
    }

    [MessageContract(IsWrapped = false)]
    public class I2LeakTest2Response {
        [MessageBodyMember(Name = "I2LeakTest2Response", Namespace = "http://tempuri.org/", Order = 0)]
        public I2LeakTest2ResponseBody Body;
    }

    [DataContract(Namespace = "http://tempuri.org/")]
    public class I2LeakTest2ResponseBody {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string I2LeakTest2Result;
    }

    [MessageContract(IsWrapped = false)]
    public class I2LeakTest3Request {
        [MessageBodyMember(Name = "I2LeakTest3", Namespace = "http://tempuri.org/", Order = 0)]
        public I2LeakTest3RequestBody Body;
        public I2LeakTest3Request(I2LeakTest3RequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace = "http://tempuri.org/")]
    public class I2LeakTest3RequestBody {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string s;
        public I2LeakTest3RequestBody(string s) { this.s = s; }
    }

    [MessageContract(IsWrapped = false)]
    public class I2LeakTest3Response {
        [MessageBodyMember(Name = "I2LeakTest3Response", Namespace = "http://tempuri.org/", Order = 0)]
        public I2LeakTest3ResponseBody Body;
    }

    [DataContract(Namespace = "http://tempuri.org/")]
    public class I2LeakTest3ResponseBody {
        /// <summary>
        /// The reply's byte array arrives as Base64 text inside this element and is turned back
        /// into bytes on deserialisation.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public byte[] I2LeakTest3Result;
    }

    public class LeakTestWsSoapClient : ClientBase<LeakTestWsSoap> {
        public enum EndpointConfiguration { LeakTestWsSoap }

        /// <summary>
        /// ServiceUrl is read when the client is built, so a changed setting affects only clients
        /// made afterwards. Transport security is used only when the address starts with "https".
        /// MaxReceivedMessageSize is raised from its 65536-byte default so that a large byte reply
        /// can be received.
        /// </summary>
        public LeakTestWsSoapClient(EndpointConfiguration endpointConfiguration)
            : base(new BasicHttpBinding(Properties.Settings1.Default.ServiceUrl.StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None) { MaxReceivedMessageSize = int.MaxValue },
                   new EndpointAddress(Properties.Settings1.Default.ServiceUrl)) { }

        /// <summary>
        /// These overloads wrap plain arguments in the request and body objects and then call the
        /// contract through Channel.
        /// </summary>
        public Task<I2LeakTest2Response> I2LeakTest2Async(string s, byte[] ba) {
            return Channel.I2LeakTest2Async(new I2LeakTest2Request(new I2LeakTest2RequestBody(s, ba)));
        }

        public Task<I2LeakTest3Response> I2LeakTest3Async(string s) {
            return Channel.I2LeakTest3Async(new I2LeakTest3Request(new I2LeakTest3RequestBody(s)));
        }
    }
}
