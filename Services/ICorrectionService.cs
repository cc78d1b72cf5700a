/*
 * Declares the web contract for field correction. It covers an image snippet of one field, reading
 * correction fields by a start and end index, and writing changed correction fields back.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;
using Galtarix.GALNEREL.DataLayer;

namespace Galtarix.GALNEREL.Services
{
    [ServiceContract(Namespace = "http://galnerel.galtarix.com/services/correctionservice")]
    public interface ICorrectionService
    {
        /// <summary>
        /// A GET that returns a raw Stream rather than JSON. With no UriTemplate, batchID, docID
        /// and fieldID are read from the query string by their names.
        /// </summary>
        [WebInvoke(Method = WebRequestMethods.Http.Get)]
        [OperationContract]
        Stream GetFieldSnippet(string batchID, string docID, string fieldID);

        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        List<FieldDataCorrection> GetCorrectionFields(String batchID, Int32 startIndex, Int32 endIndex);

        /// <summary>
        /// Wrapped, unlike the WrappedRequest used above, wraps the response as well as the
        /// request, though this operation returns nothing.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void SetCorrectionFields(String batchID, List<FieldDataCorrection> changedFields);
    }
}
