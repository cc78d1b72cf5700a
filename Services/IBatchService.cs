/*
 * Declares the JSON web contract for picking and closing batches. It lists batches or fetches one,
 * optionally narrowed by a Backend.BatchFilter when useFilter is set. It closes a batch by commit,
 * suspend or reject, sending along the folders and documents the client changed. It also reads
 * lookup lists of published batch class names, batch field names and the values of one field. All
 * operations are POSTs with wrapped JSON requests.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Galtarix.GALNEREL.DataLayer;

namespace Galtarix.GALNEREL.Services
{
    [ServiceContract(Namespace = "http://galnerel.galtarix.com/services/batchservice")]
    public interface IBatchService
    {
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BatchList GetBatchList(bool useFilter, Backend.BatchFilter filter);

        /// <summary>
        /// BatchCorrection, BatchValidation and BatchVerification are declared as known types, so
        /// the serializer can return any of them where Batch is declared. GetNextBatch lists the
        /// same three.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(BatchCorrection))]
        [ServiceKnownType(typeof(BatchValidation))]
        [ServiceKnownType(typeof(BatchVerification))]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        Batch GetBatch(string batchID, string cachedProjectFileName);

        /// <summary>
        /// GetNextBatch adds includeSuspended to the same useFilter and filter pair that
        /// GetBatchList takes.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(BatchValidation))]
        [ServiceKnownType(typeof(BatchVerification))]
        [ServiceKnownType(typeof(BatchCorrection))]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        Batch GetNextBatch(bool includeSuspended, string cachedProjectFileName, bool useFilter, Backend.BatchFilter filter);

        /// <summary>
        /// CommitBatch, SuspendBatch and RejectBatch share one result type and the same
        /// changedFolders, changedDocs and executeInteractiveClosingEvent parameters. RejectBatch
        /// additionally takes a reason.
        /// </summary>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BatchServiceClosingResult CommitBatch(string batchID, List<FolderModified> changedFolders, List<DocumentModified> changedDocs, bool executeInteractiveClosingEvent);

        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BatchServiceClosingResult SuspendBatch(string batchID, List<FolderModified> changedFolders, List<DocumentModified> changedDocs, bool executeInteractiveClosingEvent);

        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BatchServiceClosingResult RejectBatch(string batchID, string reason, List<FolderModified> changedFolders, List<DocumentModified> changedDocs, bool executeInteractiveClosingEvent);

        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        List<String> GetPublishedBatchClassCollection();

        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        List<String> GetBatchFieldNamesCollection();

        /// <summary>
        /// GetBatchFieldValuesCollection takes the field name, which can be one of the names
        /// returned by GetBatchFieldNamesCollection.
        /// </summary>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        List<String> GetBatchFieldValuesCollection(String fieldName);
    }
}
