/*
 * Declares the web contract for edits made during validation: inserting, deleting and
 * interpolating table rows, fetching combo box content, changing the document class, confirming a
 * field and verifying fields. Every operation is a POST with a wrapped JSON request, sends the
 * client's changedFields and returns a ValidationDataContainer.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Galtarix.GALNEREL.DataLayer;

namespace Galtarix.GALNEREL.Services
{
    [ServiceContract(Namespace = "http://galnerel.galtarix.com/services/validationservice")]
    public interface IValidationService
    {
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ValidationDataContainer InsertTableRow(string batchID, string docID, string className, List<FieldData> changedFields, string tableFieldName, int rowIndex);
        
        /// <summary>
        /// DeleteTableRow takes a list of rows, while InsertTableRow takes a single rowIndex.
        /// </summary>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ValidationDataContainer DeleteTableRow(string batchID, string docID, string className, List<FieldData> changedFields, string tableFieldName, List<int> rows);
        
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ValidationDataContainer Interpolate(string batchID, string docID, string className, List<FieldData> changedFields, string tableFieldName, int selectedIndex);
        
        /// <summary>
        /// Combo and confirm calls use isFolder to say whether the field belongs to a folder. Row
        /// and column indexes address a cell in a table.
        /// </summary>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ValidationDataContainer GetComboContentAndValidate(string batchID, string docID, string className, List<FieldData> changedFields, string comboFieldName, bool isFolder, int rowIndex, int colIndex);
        
        /// <summary>
        /// Both the previous and the new class name are sent, along with the fields changed before
        /// the switch.
        /// </summary>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ValidationDataContainer ChangeDocClassAndValidate(string batchID, string docID, string prevClassName, string className, List<FieldData> changedFields);
        
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ValidationDataContainer ConfirmFieldAndValidate(string batchID, string docID, string className, List<FieldData> changedFields, string fieldNameToConfirm, bool isFolder, bool forceToValid, int tableRow, int tableColumn);

        /// <summary>
        /// VerifyFields is the only operation here without a className.
        /// </summary>
        [OperationContract]
        [WebInvoke(RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        ValidationDataContainer VerifyFields(String batchID, String docID, List<FieldData> changedFields);
    }

}
