/*
 * Declares the JSON web contract for structural edits to a batch: rotating, moving, splitting,
 * deleting and merging pages, documents and folders. Every operation is a POST with a wrapped JSON
 * request. Each one carries the client's changedFields for the item being edited along with the
 * edit itself, and each returns a BatchEdit.BatchEditResults. Folder operations that involve a
 * second folder also carry changedDestinationFields for that folder.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Collections.Generic;
using Galtarix.GALNEREL.DataLayer;

namespace Galtarix.GALNEREL.Services
{
    [ServiceContract(Namespace = "http://galnerel.galtarix.com/services/batcheditservice")]
    public interface IBatchEditService
    {
        /// <summary>
        /// With WrappedRequest the JSON body is an object whose members are matched to these
        /// parameter names, so renaming a parameter here changes what every client must send.
        /// pageIndexes selects the pages, and imgRotation is one of the three ImageRotation values.
        /// </summary>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BatchEdit.BatchEditResults RotateDocumentImages(string batchID, string docID, string className, List<FieldData> changedFields, int[] pageIndexes, ImageRotation imgRotation);

        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BatchEdit.BatchEditResults MovePages(string batchID, string docID, string toDocID, string className, List<FieldData> changedFields, int[] pageIndexes, int insertIndex);
         
        /// <summary>
        /// Unlike the other page operations, SplitDocument takes a single pageIndex rather than an
        /// array.
        /// </summary>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BatchEdit.BatchEditResults SplitDocument(string batchID, string docID, string className, List<FieldData> changedFields, int pageIndex);
        
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BatchEdit.BatchEditResults DeletePages(string batchID, string docID, string className, List<FieldData> changedFields, int[] pageIndexes);

        /// <summary>
        /// The destination of MoveDocument is a folder given by folderID, together with an
        /// insertIndex.
        /// </summary>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BatchEdit.BatchEditResults MoveDocument(string batchID, string docID, string className, List<FieldData> changedFields, string folderID, int insertIndex);
        
        /// <summary>
        /// MergeDocument takes no page list, only the two document IDs.
        /// </summary>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BatchEdit.BatchEditResults MergeDocument(string batchID, string docID, string toDocID, string className, List<FieldData> changedFields);
        
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BatchEdit.BatchEditResults DeleteDocument(string batchID, string docID, string className, List<FieldData> changedFields);

        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BatchEdit.BatchEditResults CreateFolder(string batchID, string folderID, List<FieldData> changedFields);

        /// <summary>
        /// MoveFolder and MergeFolders carry edited fields for both the moved folder and the
        /// destination folder.
        /// </summary>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BatchEdit.BatchEditResults MoveFolder(string batchID, string folderID, List<FieldData> changedFields, string destinationFolderID, List<FieldData> changedDestinationFields, int insertIndex);

        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BatchEdit.BatchEditResults DeleteFolder(string batchID, string folderID, List<FieldData> changedFields);

        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BatchEdit.BatchEditResults MergeFolders(string batchID, string folderID, List<FieldData> changedFields, string destinationFolderID, List<FieldData> changedDestinationFields);

        /// <summary>
        /// SplitFolder takes a single index instead of a destination.
        /// </summary>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        BatchEdit.BatchEditResults SplitFolder(string batchID, string folderID, List<FieldData> changedFields, int index);
    }
}
