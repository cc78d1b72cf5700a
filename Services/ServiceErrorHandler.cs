using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Galtarix.GALNEREL.Common;

namespace Galtarix.GALNEREL.Services
{
    /// <summary>
    /// Turns every exception of an operation into an HTTP error reply with a JSON body
    /// {"message": ..., "code": ...}: a DataException gives 400 and its code, anything else 500 and no code.
    /// The reply is a plain message, not a fault, so the host keeps running. Added to a host as a service behavior.
    /// </summary>
    public partial class ServiceErrorHandler : IErrorHandler, IServiceBehavior
    {
        /// <summary>
        /// The exception to throw for an error the client is told about with a code.
        /// </summary>
        public static Exception ProcessAndConvertException(int code, string message, Exception inner)
        {
            return new DataException(code, message, inner);
        }

        public bool HandleError(Exception error) => true;

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            DataException dataError = error as DataException;
            fault = Message.CreateMessage(version, null, new ErrorReply { Message = error.Message, Code = dataError?.Code },
                new DataContractJsonSerializer(typeof(ErrorReply)));
            fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            var http = new HttpResponseMessageProperty { StatusCode = dataError != null ? HttpStatusCode.BadRequest : HttpStatusCode.InternalServerError };
            http.Headers[HttpResponseHeader.ContentType] = "application/json";
            fault.Properties.Add(HttpResponseMessageProperty.Name, http);
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        [DataContract]
        private class ErrorReply
        {
            [DataMember(Name = "message")]
            public string Message { get; set; }

            [DataMember(Name = "code")]
            public int? Code { get; set; }
        }
    }
}
