/*
 * Declares the web contract behind the document view. It loads a document or a single page and
 * streams page images. Database lookups and custom buttons return a ValidationDataContainer. It
 * creates, saves and deletes annotations. A set of void Update calls records view state such as
 * rejection, group expansion, active tab, zoom, page index and selected table rows. Apart from
 * GetPageImage, every operation is a POST with a JSON body.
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
    [ServiceContract (Namespace = "http://galnerel.galtarix.com/services/documentservice")]
    public interface IDocumentService
    {
        /// <summary>
        /// Besides the IDs, the load is steered by four flags: reloadDoc, backgroundLoading,
        /// runDocLoadedEvent and runFolderLoadedEvent.
        /// </summary>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        DocumentDataContainer GetDocumentFromBatch(string batchID, string docID, bool reloadDoc, bool backgroundLoading, bool runDocLoadedEvent, bool runFolderLoadedEvent);

        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        Page GetPageFromDocument(string batchID, string docID, int indexOfPage);

        /// <summary>
        /// A GET returning a raw image Stream. Its parameters, including the ImageResolution enum
        /// and the float zoomLevel, come from the query string, so they must be given as text that
        /// converts to those types.
        /// </summary>
        [WebInvoke(Method = WebRequestMethods.Http.Get)]
        [OperationContract]
        Stream GetPageImage(string batchID, string pageID, ImageResolution imgRes, float zoomLevel);

        /// <summary>
        /// GetDBSearchResult returns rows as a GridDataSet. PopulateDBSearchResult then takes the
        /// same dbButtonName and a list of indexes plus changedFields, and returns a
        /// ValidationDataContainer instead of rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        GridDataSet<DbRowResult> GetDBSearchResult(string batchID, string docID, string className, string dbButtonName, List<DataMapItem> queryItems, string queryRequest, Boolean isImmediateSearch);

        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ValidationDataContainer PopulateDBSearchResult(string batchID, string docID, string className, List<FieldData> changedFields, string dbButtonName, List<Int32> index);

        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ValidationDataContainer HandleCustomButtonClick(string batchID, string docID, string className, List<FieldData> changedFields, string buttonName, Boolean isFolderButton);

        /// <summary>
        /// CreateAnnotation and SaveAnnotation send and receive a whole Annotation, while
        /// DeleteAnnotation needs only the annotation's ID.
        /// </summary>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        Annotation CreateAnnotation(String batchID, String docID, Annotation annotation);

        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        Annotation SaveAnnotation(String batchID, String docID, Annotation annotation);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void DeleteAnnotation(String batchID, String docID, String annotationID);

        /// <summary>
        /// The void Update operations use Wrapped, so both the request and the response are
        /// wrapped.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UpdateRejectionState(string batchID, string docID, Boolean isRejected, string enRejectNote);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UpdateGroupState(string batchID, string docID, string groupName, Boolean groupIsFolder, Boolean isExpanded);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UpdateActiveTabIndex(string batchID, string docID, Int32 activeTabIndex);

        /// <summary>
        /// UpdateZoomSettings takes no docID, so its settings are tied to the batch only. zoomMode
        /// is a plain Int32, not an enum.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UpdateZoomSettings(string batchID, Double zoomValue, Int32 zoomMode);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UpdatePageIndex(string batchID, string docID, Int32 pageIndex);

        /// <summary>
        /// rowIndexes lists the selected rows of the table field named by tableFieldName.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UpdateSelectedRowIndexes(string batchID, string docID, string tableFieldName, Int32[] rowIndexes);
    }
}
