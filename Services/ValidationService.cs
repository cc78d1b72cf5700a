/*
 * Passes each field request on to the batch the session has open, fetched from BatchService by its
 * id as a BatchValidation together with the session's login token, and returns that batch's
 * ValidationDataContainer as it comes. VerifyFields works otherwise: it first requires a
 * Verification login and then fetches the batch as the BatchVerification base type.
 */
using System.Collections.Generic;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.Common;
using Galtarix.GALNEREL.DataLayer;
using Galtarix.GALNEREL.Services.Resources;

namespace Galtarix.GALNEREL.Services
{
    /// <summary>
    /// The field operations of the Validation module (VerifyFields: the Verification module) on the session's open batch.
    /// </summary>
    public class ValidationService : IValidationService
    {
        /// <summary>
        /// Expression-bodied, so the token is read from BatchService anew on every call rather than
        /// captured once.
        /// </summary>
        private static BackendLoginToken Token => BatchService.LoginToken;

        /// <summary>
        /// Every method except VerifyFields fetches its batch here, so each of them needs the open
        /// batch to be available as BatchValidation; BatchService.OpenedBatch decides what happens
        /// for another id or type.
        /// </summary>
        private static BatchValidation Opened(string batchId) => BatchService.OpenedBatch<BatchValidation>(batchId);

        public ValidationDataContainer InsertTableRow(string batchID, string docID, string className, List<FieldData> changedFields, string tableFieldName, int rowIndex)
        {
            return Opened(batchID).InsertTableRow(Token, docID, className, changedFields, tableFieldName, rowIndex);
        }

        public ValidationDataContainer DeleteTableRow(string batchID, string docID, string className, List<FieldData> changedFields, string tableFieldName, List<int> rows)
        {
            return Opened(batchID).DeleteTableRow(Token, docID, className, changedFields, tableFieldName, rows);
        }

        public ValidationDataContainer Interpolate(string batchID, string docID, string className, List<FieldData> changedFields, string tableFieldName, int selectedIndex)
        {
            return Opened(batchID).Interpolate(Token, docID, className, changedFields, tableFieldName, selectedIndex);
        }

        public ValidationDataContainer GetComboContentAndValidate(string batchID, string docID, string className, List<FieldData> changedFields, string comboFieldName, bool isFolder, int rowIndex, int colIndex)
        {
            return Opened(batchID).GetComboContentAndValidate(Token, docID, className, changedFields, comboFieldName, isFolder, rowIndex, colIndex);
        }

        public ValidationDataContainer ChangeDocClassAndValidate(string batchID, string docID, string prevClassName, string className, List<FieldData> changedFields)
        {
            return Opened(batchID).ChangeDocClassAndValidate(Token, docID, prevClassName, className, changedFields);
        }

        public ValidationDataContainer ConfirmFieldAndValidate(string batchID, string docID, string className, List<FieldData> changedFields, string fieldNameToConfirm, bool isFolder, bool forceToValid, int tableRow, int tableColumn)
        {
            return Opened(batchID).ConfirmFieldAndValidate(Token, docID, className, changedFields, fieldNameToConfirm, isFolder, forceToValid, tableRow, tableColumn);
        }

        /// <summary>
        /// BatchValidation derives from BatchVerification, so the module is checked, not only the batch's class.
        /// </summary>
        public ValidationDataContainer VerifyFields(string batchID, string docID, List<FieldData> changedFields)
        {
            // The check runs before the batch is fetched, so a session in any other module gets
            // error 431, with its own module formatted into the resource message.
            if (Token.LoginModule != LoginModule.Verification)
            {
                throw new DataException(431, string.Format(Resource.Error_Message_NotInModule, Token.LoginModule));
            }
            // Because this fetches the base type, the module check above is what limits who may
            // call it.
            return BatchService.OpenedBatch<BatchVerification>(batchID).VerifyFields(Token, docID, changedFields);
        }
    }
}
