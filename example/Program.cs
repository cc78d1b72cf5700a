/*
 * Merges the application settings with key=value command-line arguments, installs a CaptureServer
 * as the data layer, stores the user name and a login token in BatchService.Session, then opens
 * five web service hosts on one port and waits for Ctrl-C before closing them. The data layer and
 * session are set before any host opens, so the first request already finds them. Each host uses a
 * custom binding whose encoder turns an empty or unreadable request body into "{}" and keeps the
 * reading error on the message. Its behavior's request formatter rethrows that kept error wrapped
 * in a TargetInvocationException, and it reads JSON bodies of several parts member by member.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;
using System.Xml;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.Services;
using Galtarix.Mailroom.Reporting.Session;

namespace Galtarix.GALNEREL.Example
{
    /// <summary>
    /// Does the web server's part for one operator: logs the configured user in to the configured module
    /// and serves the services at http://127.0.0.1:PORT/&lt;Name&gt;.svc/ until stopped.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Copies every appSettings key into a mutable dictionary, so arguments below can
            // override keys or add new ones.
            var settings = ConfigurationManager.AppSettings.AllKeys.ToDictionary(key => key, key => ConfigurationManager.AppSettings[key]);
            foreach (string arg in args)
            {
                // Splits at the first '=': "Port=8080" sets Port to "8080", and "a=b=c" sets a to
                // "b=c". An argument without '=' gives IndexOf -1, so Substring(0, -1) throws
                // ArgumentOutOfRangeException.
                settings[arg.Substring(0, arg.IndexOf('='))] = arg.Substring(arg.IndexOf('=') + 1);
            }

            // Needs the BatchStore key; a missing key throws KeyNotFoundException from the
            // dictionary, as do UserName, LoginModule, ModuleStep and Port below.
            BackendDataLayerLoader.CurrentIBackendDataLayer = new CaptureServer.CaptureServer(settings["BatchStore"]);
            string userName = settings["UserName"];
            // Parsed case-insensitively, so "verification" is accepted; a name that is not in
            // LoginModule throws ArgumentException.
            var module = (LoginModule)Enum.Parse(typeof(LoginModule), settings["LoginModule"], true);
            ReportingSession reporting;
            // Only these three modules get a reporting session; any other parsed module stops
            // startup before any host is opened.
            switch (module)
            {
                case LoginModule.Validation:
                    reporting = new Mailroom.Reporting.Session.Validation(userName);
                    break;
                case LoginModule.Verification:
                    reporting = new Mailroom.Reporting.Session.Verification(userName);
                    break;
                case LoginModule.Correction:
                    reporting = new Mailroom.Reporting.Session.Correction(userName);
                    break;
                default:
                    throw new ArgumentException("LoginModule must be Validation, Verification or Correction.");
            }
            BatchService.Session[StringConstants.USER_NAME_ATTRIBUTE] = userName;
            // ModuleStep must be an integer string, or int.Parse throws FormatException before any
            // host opens.
            BatchService.Session[StringConstants.USER_LOGINTOKEN_ATTRIBUTE] = new BackendLoginToken(module, int.Parse(settings["ModuleStep"]), userName, reporting);

            string port = settings["Port"];
            ServiceHost[] hosts =
            {
                Open(typeof(BatchService), typeof(IBatchService), port),
                Open(typeof(DocumentService), typeof(IDocumentService), port),
                Open(typeof(ValidationService), typeof(IValidationService), port),
                Open(typeof(CorrectionService), typeof(ICorrectionService), port),
                Open(typeof(BatchEditService), typeof(IBatchEditService), port)
            };
            Console.WriteLine("{0} logged in to {1} step {2}, batch store {3}. Ctrl-C stops.", userName, module, settings["ModuleStep"], settings["BatchStore"]);

            // Unsignalled until Ctrl-C; the main thread blocks on it below.
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                // Cancelling the default termination lets Main return from WaitOne and close the
                // hosts.
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();
            // Closed one after another in array order once Ctrl-C has been pressed.
            foreach (ServiceHost host in hosts)
            {
                host.Close();
            }
        }

        private static ServiceHost Open(Type service, Type contract, string port)
        {
            // The path comes from the service type's class name, so renaming a service class
            // changes its URL.
            var host = new ServiceHost(service, new Uri("http://127.0.0.1:" + port + "/" + service.Name + ".svc/"));
            // Allows 10 * 1024 * 1024 = 10,485,760 bytes, both for a whole message and, on the
            // next line, for a single string value.
            var web = new WebHttpBinding { MaxReceivedMessageSize = 10 * 1024 * 1024 };
            web.ReaderQuotas.MaxStringContentLength = 10 * 1024 * 1024;
            // The binding is split into its elements so the message encoding element can be
            // replaced in place; keeping the same index keeps the transport as the last element.
            BindingElementCollection elements = web.CreateBindingElements();
            var encoding = elements.Find<MessageEncodingBindingElement>();
            elements[elements.IndexOf(encoding)] = new EmptyBodyEncodingElement(encoding);
            // The empty relative address puts the endpoint at the base address, and the JSON
            // behavior is attached to this endpoint only.
            host.AddServiceEndpoint(contract, new CustomBinding(elements), "").Behaviors.Add(new JsonWebHttpBehavior());
            // Added to the service description, so it covers every endpoint of this host.
            host.Description.Behaviors.Add(new ServiceErrorHandler());
            host.Open();
            // Printed only after Open succeeded; a failing Open throws out of Main before the
            // remaining hosts are created.
            Console.WriteLine(host.BaseAddresses[0]);
            return host;
        }
    }

    /// <summary>
    /// WebHttpBehavior with a request formatter of its own for JSON bodies of more than one part,
    /// which Mono's cannot read, and that hands every request's reading error to the error handler.
    /// </summary>
    internal class JsonWebHttpBehavior : WebHttpBehavior
    {
        /// <summary>
        /// Every operation gets a JsonPartsFormatter wrapping the base formatter, so the
        /// kept-reading-error check runs for all operations, not only those read by parts.
        /// </summary>
        protected override IDispatchMessageFormatter GetRequestDispatchFormatter(OperationDescription operationDescription, ServiceEndpoint endpoint)
        {
            IDispatchMessageFormatter formatter = base.GetRequestDispatchFormatter(operationDescription, endpoint);
            // True only when a WebInvokeAttribute declares Method "GET"; without that attribute
            // the null-conditional gives null and isGet is false.
            bool isGet = operationDescription.Behaviors.Find<WebInvokeAttribute>()?.Method == "GET";
            MessagePartDescriptionCollection parts = operationDescription.Messages[0].Body.Parts;
            // With one part or none, or for GET, null is passed and reading is left to the base
            // formatter.
            return new JsonPartsFormatter(parts.Count > 1 && !isGet ? parts : null, formatter);
        }

        /// <summary>
        /// Reads each part from the member of the JSON body object with its name (missing: the type's default),
        /// without parts as the base formatter does; replies are written by the base formatter.
        /// </summary>
        private class JsonPartsFormatter : IDispatchMessageFormatter
        {
            /// <summary>
            /// Null means the base formatter reads the request.
            /// </summary>
            private readonly MessagePartDescriptionCollection _parts;
            private readonly IDispatchMessageFormatter _baseFormatter;

            public JsonPartsFormatter(MessagePartDescriptionCollection parts, IDispatchMessageFormatter baseFormatter)
            {
                _parts = parts;
                _baseFormatter = baseFormatter;
            }

            public void DeserializeRequest(Message message, object[] parameters)
            {
                try
                {
                    object unread;
                    // Set by EmptyBodyEncodingElement when the real body could not be read;
                    // rethrowing it here puts it inside the wrapping catch below.
                    if (message.Properties.TryGetValue(EmptyBodyEncodingElement.UnreadBody, out unread))
                    {
                        throw (Exception)unread;
                    }
                    if (_parts == null)
                    {
                        _baseFormatter.DeserializeRequest(message, parameters);
                        return;
                    }
                    // The JSON encoder exposes the body in WCF's JSON-to-XML mapping: the object
                    // is the document element and each member a child element named after it, e.g.
                    // {"docID":"7","rows":[1,2]} gives children docID and rows.
                    var body = new XmlDocument { PreserveWhitespace = true };
                    body.Load(message.GetReaderAtBodyContents());
                    for (int i = 0; i < _parts.Count; i++)
                    {
                        // The XmlElement indexer returns the first child with that name, or null
                        // if the member is absent. parameters[i] follows the order of _parts. A
                        // missing int part becomes 0 and a missing bool false, while a missing
                        // string or list becomes null. The serializer is given the part name as
                        // root name, so it accepts that element.
                        XmlElement element = body.DocumentElement[_parts[i].Name];
                        // Through a dictionary reader: Mono reads an array (int[]) from a plain XmlNodeReader with an XmlException.
                        parameters[i] = element != null
                            ? new DataContractJsonSerializer(_parts[i].Type, _parts[i].Name).ReadObject(XmlDictionaryReader.CreateDictionaryReader(new XmlNodeReader(element)))
                            : _parts[i].Type.IsValueType ? Activator.CreateInstance(_parts[i].Type) : null;
                    }
                }
                catch (Exception e)
                {
                    // Mono hands only an operation's own (wrapped) exceptions to the error handlers.
                    throw new TargetInvocationException(e);
                }
            }

            /// <summary>
            /// Replies are written by the base formatter alone, for every operation.
            /// </summary>
            public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
            {
                return _baseFormatter.SerializeReply(messageVersion, parameters, result);
            }
        }
    }

    /// <summary>
    /// The web message encoding, reading an empty request body as "{}": Mono's throws on an empty JSON body
    /// outside any handler, which ends the process. A body it cannot read is read as "{}" too, with the error
    /// kept under UnreadBody for the request formatter.
    /// </summary>
    internal class EmptyBodyEncodingElement : MessageEncodingBindingElement
    {
        /// <summary>
        /// The message property key shared by the encoder, which sets it, and JsonPartsFormatter,
        /// which reads it.
        /// </summary>
        public const string UnreadBody = "UnreadBody";

        /// <summary>
        /// The web binding's own encoding element; every setting and all writing are passed on to
        /// it.
        /// </summary>
        private readonly MessageEncodingBindingElement _inner;

        public EmptyBodyEncodingElement(MessageEncodingBindingElement inner)
        {
            _inner = inner;
        }

        public override MessageVersion MessageVersion
        {
            get { return _inner.MessageVersion; }
            set { _inner.MessageVersion = value; }
        }

        /// <summary>
        /// The clone wraps a clone of the inner element, so copies the binding makes still read
        /// empty bodies as "{}".
        /// </summary>
        public override BindingElement Clone() => new EmptyBodyEncodingElement((MessageEncodingBindingElement)_inner.Clone());

        public override T GetProperty<T>(BindingContext context) => _inner.GetProperty<T>(context);

        /// <summary>
        /// Wraps the encoder of the inner element's factory.
        /// </summary>
        public override MessageEncoderFactory CreateMessageEncoderFactory() => new Factory(_inner.CreateMessageEncoderFactory().Encoder);

        private class Factory : MessageEncoderFactory
        {
            private readonly MessageEncoder _encoder;

            public Factory(MessageEncoder inner)
            {
                _encoder = new Encoder(inner);
            }

            public override MessageEncoder Encoder => _encoder;

            public override MessageVersion MessageVersion => _encoder.MessageVersion;
        }

        private class Encoder : MessageEncoder
        {
            private readonly MessageEncoder _inner;

            public Encoder(MessageEncoder inner)
            {
                _inner = inner;
            }

            public override string ContentType => _inner.ContentType;

            public override string MediaType => _inner.MediaType;

            public override MessageVersion MessageVersion => _inner.MessageVersion;

            public override bool IsContentTypeSupported(string contentType) => _inner.IsContentTypeSupported(contentType);

            public override T GetProperty<T>() => _inner.GetProperty<T>();

            /// <summary>
            /// Buffered input is read through the stream overload, so it gets the same empty-body
            /// handling; int.MaxValue stands for the header limit there.
            /// </summary>
            public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType) =>
                ReadMessage(new MemoryStream(buffer.Array, buffer.Offset, buffer.Count), int.MaxValue, contentType);

            public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
            {
                // The whole request is copied first, so its length can be checked and the bytes
                // read again in the catch.
                var body = new MemoryStream();
                stream.CopyTo(body);
                try
                {
                    // A body of length 0 is replaced by the two bytes of "{}"; any other body is
                    // passed on unchanged.
                    return _inner.ReadMessage(body.Length == 0 ? new MemoryStream(Encoding.UTF8.GetBytes("{}")) : new MemoryStream(body.ToArray()), maxSizeOfHeaders, contentType);
                }
                catch (XmlException e)
                {
                    // Only XmlException is caught; the message is rebuilt from "{}" and the error
                    // travels on it, so the request formatter raises it later inside the
                    // operation's handling. Other exceptions pass out of the encoder.
                    Message message = _inner.ReadMessage(new MemoryStream(Encoding.UTF8.GetBytes("{}")), maxSizeOfHeaders, contentType);
                    message.Properties[UnreadBody] = e;
                    return message;
                }
            }

            /// <summary>
            /// Replies are written by the inner encoder unchanged.
            /// </summary>
            public override void WriteMessage(Message message, Stream stream) => _inner.WriteMessage(message, stream);

            public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset) =>
                _inner.WriteMessage(message, maxMessageSize, bufferManager, messageOffset);
        }
    }
}
