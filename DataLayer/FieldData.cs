/*
 * Wraps one extraction field, either a document field or a folder field, as a serializable object
 * and copies state between it and that underlying field. Each public constructor sets the source
 * field, style and name, then calls LoadFieldData. LoadFieldData pulls the text, validation state,
 * region and words from the source, plus rows for table fields, and then clears the dirty flag.
 * UpdateField and UpdateVerificationField work the other way: they apply an edited copy back onto
 * this object and the source field, and UpdateField hands changed table cells to UpdateTableField.
 * IsFolder decides which source field every method reads and writes, and the constructors set only
 * that one.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Galtarix.Cascade.XDoc;
using Galtarix.GALNEREL.Backend;
using Galtarix.GALNEREL.Services;
using System;
using System.ComponentModel;
using Galtarix.Cascade.Extensions;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Representation of an XDoc extraction field.
    /// </summary>
    [DataContract]
    [KnownType(typeof(FieldDataCorrection))]
    public class FieldData : FieldDataBase
    {
        /// <summary>
        /// Copied from the source field's name and used as the key into the XDoc field collection
        /// and the statistics objects.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; protected internal set; }

        /// <summary>
        /// Set only in LoadFieldData, from the source's ValidatedText passed through
        /// Utils.EncodeValue.
        /// </summary>
        [DataMember(Name = "enValidValue")]
        public string EncodedValidatedValue { get; private set; }

        [DataMember(Name = "table")]
        public FieldTableData Table { get; protected internal set; }

        [DataMember(Name = "isFolder")]
        public bool IsFolder { get; protected internal set; }

        [DataMember(Name = "derived")]
        public string Derived { get; protected internal set; }

        /// <summary>
        /// Not a data member, so it is not serialized. It defaults to Standard, and the Combobox
        /// value changes the text format used by GetXFieldValue and SetXFieldValue.
        /// </summary>
        public FieldDefStyle FieldStyle { get; private set; }

        /// <summary>
        /// Starts at -1 from the parameterless constructor and is not assigned anywhere else in
        /// this class.
        /// </summary>
        public int Index { get; protected internal set; }

        /// <summary>
        /// Set only for document fields. Folder fields use XFolderField instead, and Clear nulls
        /// both.
        /// </summary>
        public CscXDocField XDocField { get; protected internal set; }

        public CscXFolderField XFolderField { get; protected internal set; }

        /// <summary>
        /// Not serialized. It is cleared after every load and set when an update changes the
        /// validity of the field or of one of its table cells.
        /// </summary>
        public bool Dirty { get; private set;  }

        /// <summary>
        /// Defaults shared by every public constructor, which chains here before assigning the
        /// source field and loading.
        /// </summary>
        protected internal FieldData() 
        {
            Index = -1;
            Derived = string.Empty;
            ResetDirty();
            FieldStyle = FieldDefStyle.Standard;
        }

        public FieldData(LoginModule loginModule, Document doc, CscXDocField xDocField, FieldDefStyle fieldStyle) : this()
        {
            XDocField = xDocField;
            FieldStyle = fieldStyle;
            // Built without a table definition. Rows are filled later by LoadFieldData, and only
            // when the field type is table.
            Table = new FieldTableData(xDocField.Table);
            this.Name = xDocField.Name;
            this.IsFolder = false;

            this.LoadFieldData(loginModule, doc);
        }

        public FieldData(LoginModule loginModule, Document doc, CscXDocField xDocField, FieldDef fieldDef) : this()
        {
            XDocField = xDocField;
			FieldStyle = fieldDef.FieldStyle;
            // A FieldTable definition is passed along so the table data can use its column
            // definitions.
            Table = fieldDef is FieldTable ? new FieldTableData(xDocField.Table, fieldDef as FieldTable) : new FieldTableData(xDocField.Table);
            this.Name = xDocField.Name;
            this.IsFolder = false;

			this.LoadFieldData(loginModule, doc);
		}

        public FieldData(LoginModule loginModule, CscXFolderField xFolderField, FieldDefStyle fieldStyle) : this()
        {
            XFolderField = xFolderField;
            FieldStyle = fieldStyle;
			this.Name = xFolderField.Name;
            this.IsFolder = true;

            // Folder fields have no document, so null is passed; the folder branch of
            // LoadFieldData never reads doc.
            this.LoadFieldData(loginModule, null);
        }

        public void SetDirty()
        {
            Dirty = true;
        }

        public void ResetDirty()
        {
            Dirty = false;
        }

        public string GetXFieldValue()
        {
            // For a Combobox field with text "Paris", the result is "Paris", then
            // COMBOBOX_VALUE_SEP, then '0'. All other styles return the text unchanged.
            StringBuilder recoValue = new StringBuilder(IsFolder ? XFolderField.Text : XDocField.Text);

            if (FieldStyle == FieldDefStyle.Combobox)
            {
                recoValue.Append(ComboBoxSettings.COMBOBOX_VALUE_SEP);
                recoValue.Append('0');
            }

            return recoValue.ToString();
        }

        /// <summary>
        /// Reverses GetXFieldValue for Combobox fields by cutting at the last separator, so "Paris"
        /// plus separator plus "0" stores "Paris". A value without a separator is stored whole.
        /// </summary>
        public void SetXFieldValue(string value)
        {
            string xFieldValue = value;

            if (FieldStyle == FieldDefStyle.Combobox)
            {
                int ind = value.LastIndexOf(ComboBoxSettings.COMBOBOX_VALUE_SEP);
                if (ind != -1)
                {
                    xFieldValue = value.Substring(0, ind);
                }
            }

            if (IsFolder)
            {
                XFolderField.Text = xFieldValue;
            }
            else
            {
                XDocField.Text = xFieldValue;
            }
        }

        /// <summary>
        /// Clears the forced-valid state and puts the prompt for the verification mode into the
        /// error description. ConfirmWithoutChange formats the current Value into its message, so
        /// Value must already be loaded. Both double-keying modes share one message, and any other
        /// mode gets an empty description.
        /// </summary>
        public void InitVerificationField(FieldDefVerification defField)
        {
            ForcedValid = false;
            ForcedValidDescription = String.Empty;

            switch (defField.VerificationMode)
            {
                case FieldDefVerificationMode.Confirm:
                    ErrorDescription = Properties.Resources.VerificationConfirm_Message;
                    EncodedErrorDescription = Utils.EncodeValue(ErrorDescription);
                    break;
                case FieldDefVerificationMode.ConfirmWithoutChange:
                    ErrorDescription = String.Format(Properties.Resources.VerificationConfirmNoChange_Message, Value);
                    EncodedErrorDescription = Utils.EncodeValue(ErrorDescription);
                    break;
                case FieldDefVerificationMode.DoubleKeying:
                case FieldDefVerificationMode.DoubleKeyingBlind:
                    ErrorDescription = Properties.Resources.VerificationDoubleKeying_Message;
                    EncodedErrorDescription = Utils.EncodeValue(ErrorDescription);
                    break;
                default:
                    ErrorDescription = string.Empty;
                    EncodedErrorDescription = Utils.EncodeValue(ErrorDescription);
                    break;
            }
        }

        public void LoadFieldData(LoginModule loginModule, Document doc = null)
        {
            // Value holds the display form, which gets the combobox suffix when the style is
            // Combobox.
            Value = GetXFieldValue();
            EncodedValue = Utils.EncodeValue(GetXFieldValue());

            if (IsFolder)
            {
                this.ValidatedValue = XFolderField.ValidatedText;
                this.EncodedValidatedValue = Utils.EncodeValue(XFolderField.ValidatedText);
                // In the Verification module Valid comes from Verified, and the error and
                // forced-valid data are left as they are. Other modules copy all of them from the
                // source.
                if (loginModule == LoginModule.Verification)
                {
                    this.Valid = XFolderField.Verified;
                }
                else
                {
                    this.Valid = XFolderField.Valid;
                    this.ErrorDescription = XFolderField.ErrorDescription;
                    this.EncodedErrorDescription = Utils.EncodeValue(ErrorDescription);
                    ForcedValid = XFolderField.ForcedValid;
                    ForcedValidDescription = XFolderField.ForcedValidDescription;
                }
                this.Height = XFolderField.Height;
                this.Width = XFolderField.Width;
                this.Top = XFolderField.Top;
                this.Left = XFolderField.Left;
                this.PageIndex = XFolderField.PageIndex;
            }
            else
            {
                this.ValidatedValue = XDocField.ValidatedText;
                this.EncodedValidatedValue = Utils.EncodeValue(XDocField.ValidatedText);
                if (loginModule == LoginModule.Verification)
                {
                    this.Valid = XDocField.Verified;
                }
                else
                {
                    this.Valid = XDocField.Valid;
                    this.ErrorDescription = XDocField.ErrorDescription;
                    this.EncodedErrorDescription = Utils.EncodeValue(ErrorDescription);
                    ForcedValid = XDocField.ForcedValid;
                    ForcedValidDescription = XDocField.ForcedValidDescription;
                }

                this.PageIndex = XDocField.PageIndex;
                // Document fields get their region through the resolution conversion with doc.
                // Folder fields copy their coordinates directly instead.
                ResolutionConversionUtils.LoadFromXDocField(doc, this);

                // Cleared first so that reloading the same field does not duplicate its words.
                SourceWords.Clear();
                if (XDocField.Words.Count > 0)
                {
                    // A page is looked up only when doc is given and PageIndex is non-negative;
                    // otherwise the word conversion receives null.
                    Page page = doc != null && PageIndex >= 0 ? doc.Pages[PageIndex] : null;

                    int count = XDocField.Words.Count;
                    for (int i = 0; i < count; ++i)
                    {
                        Word word = new Word(XDocField.Words[i]);
                        word = ResolutionConversionUtils.ConvertFromXDocCoordinates(page, word);
                        SourceWords.Add(word);
                    }
                }

                if (XDocField.FieldType == CscExtractionFieldType.cscEXTFieldTypeTable)
                {
                    Table.LoadTableData(XDocField.Table, doc);
                }
            }

            // Resets the dirty flag so that freshly loaded state counts as unchanged.
            this.ResetDirty();
        }

        /// <summary>
        /// Drops the references to both source fields and empties the table rows. Name and the
        /// loaded values stay as they were.
        /// </summary>
        public void Clear()
        {
            XFolderField = null;
            XDocField = null;
            if (Table != null && Table.Rows != null)
            {
                Table.Rows.Clear();
            }            
        }

        /// <summary>
        /// Applies an edited copy onto this field and its source. It returns false without touching
        /// anything when the definition is read-only, and true otherwise.
        /// </summary>
        public bool UpdateField(FieldData updatedField, FieldDef fieldDef, Document doc, Folder folder)
        {
            if (fieldDef.ReadOnly) 
                return false;

            // Only a change in validity marks the field dirty; a changed value alone does not.
            if (Valid != updatedField.Valid)
            {
                SetDirty();
            }

            // Compared before Value is overwritten below, and used later to decide whether the
            // Modified flags get restored.
            bool valueChanged = Value != updatedField.Value;
            if (updatedField.UserChanged)
            {
                if (updatedField.IsFolder)
                {
                    //set user changed in XFolder statistics object for folder fields
                    CscXFolderField xFolderField = folder.XFolder.Fields[updatedField.Name] as CscXFolderField;

                    if (xFolderField != null)
                    {
                        xFolderField.UserChanged = true;
                    }
                }
                else
                {
                    //set user changed in XDoc statistics object for document or table fields
                    doc.XDocInfo.ActiveSessionStatistics.FieldStatistics.SetUserChanged(updatedField.Name, true);

                    // Only non-table fields whose definition enables automatic training, and whose
                    // XDoc field reports that training is needed, switch on SpecificOnlineEnabled
                    // for the document.
                    if ((updatedField.FieldStyle != FieldDefStyle.Table) && fieldDef.ExecuteAutomaticTraining && ((CscXDocField) ((CscXDocument) doc.XDoc).Fields[updatedField.Name]).IsExtractionTrainingNeeded())
                    {
                        doc.SpecificOnlineEnabled = true;
                    }
                }
            }

            this.Value = updatedField.Value;
            this.EncodedValue = Utils.EncodeValue(updatedField.Value);
            this.Height = updatedField.Height;
            this.Width = updatedField.Width;
            this.Top = updatedField.Top;
            this.Left = updatedField.Left;
            this.PageIndex = updatedField.PageIndex;

            bool isModified = false;
            if (updatedField.IsFolder)
            {
                //set new regions for folder fields
                CscXFolderField xFolderField = XFolderField;
                xFolderField.Height = updatedField.Height;
                xFolderField.Width = updatedField.Width;
                xFolderField.Top = updatedField.Top;
                xFolderField.Left = updatedField.Left;
                xFolderField.PageIndex = updatedField.PageIndex;
            }
            else
            {
                //recalculate words indices
                this.SourceWords.Clear();
                // The Modified flag is captured before the words are replaced. It is put back
                // further down when the value did not change, whatever the word edits did to it.
                isModified = XDocField.Modified;

                CscXDocWords words = XDocField.Words;
                int wordsCount = words.Count;
                // Removes the words from the last index down to 0.
                while (wordsCount != 0)
                {
                    words.Remove(--wordsCount);
                }

                foreach (Word word in updatedField.SourceWords)
                {
                    SourceWords.Add(word);
                    // Each word is looked up by Id in the document's word collection, so every
                    // incoming Id must be a valid index there.
                    words.Append(doc.XDoc.Words[word.Id]);
                }

                if (!valueChanged)
                {
                    XDocField.Modified = isModified;
                }

                //set new regions for document fields
                XDocField.PageIndex = updatedField.PageIndex;
                ResolutionConversionUtils.UpdateXDocField(doc, this);

                //Update tables
                if (fieldDef.FieldStyle == FieldDefStyle.Table)
                {
                    UpdateTableField(updatedField, fieldDef as FieldTable, doc);
                }
            }

            // Captured a second time because SetXFieldValue writes the text. Folder fields have no
            // XDocField, so they skip this.
            if (XDocField != null)
            {
                isModified = XDocField.Modified;
            }

            SetXFieldValue(updatedField.Value);

            if (XDocField != null && !valueChanged)
            {
                XDocField.Modified = isModified;
            }
            
            return true;
        }

        /// <summary>
        /// Writes each changed cell of the incoming table into this table and into the XDoc table.
        /// It returns early when the incoming table reports no changed cells.
        /// </summary>
        public void UpdateTableField(FieldData field, FieldTable fieldTableDef, Document doc)
        {
            if (field.Table.ChangedCells == null)
                return;

            foreach (FieldTableDataCell changedCell in field.Table.ChangedCells)
            {
                int rowIndex = changedCell.Row;
                int colIndex = changedCell.Col;

                GridColumnDef columnDef = fieldTableDef.ColumnDefs[colIndex];
                // Column 0 and read-only columns are never written. Grid column 0 has no XDoc
                // cell, as the offset below shows.
                if ((colIndex == 0) || columnDef.ReadOnly)
                    continue;

                FieldTableDataRow row = this.Table.Rows[rowIndex];
                FieldTableDataCell cell = row.Cells[colIndex];

                if (cell.Valid != changedCell.Valid)
                {
                    cell.SetDirty();
                    row.SetDirty();
                    SetDirty();
                }

                // Anything from the first line feed onward is dropped, so "12.50\n87" is stored as
                // "12.50".
                int confIndex = changedCell.Value.IndexOf('\n');
                cell.Value = confIndex < 0 ? changedCell.Value : changedCell.Value.Substring(0, confIndex);
                cell.EncodedValue = Utils.EncodeValue(confIndex < 0 ? changedCell.Value : changedCell.Value.Substring(0, confIndex));

                cell.Height = changedCell.Height;
                cell.Left = changedCell.Left;
                cell.Top = changedCell.Top;
                cell.Width = changedCell.Width;
                cell.PageIndex = changedCell.PageIndex;

                // XDoc cells are offset by one from the grid columns, so grid column 3 maps to
                // XDoc cell 2.
                CscXDocTableCell xDocCell = XDocField.Table.Rows[rowIndex].Cells[colIndex - 1];
                // Both values are taken before the text is written, so Modified can be restored
                // when the text is the same.
                bool cellTextChanged = xDocCell.Text != cell.Value;
                bool oldModified = xDocCell.Modified;

                if (changedCell.SourceWords != null)
                {
                    CscXDocWords words = doc.XDoc.Words;
                    foreach (Word word in changedCell.SourceWords)
                    {
                        // The words are added to the cell by Id, and any words the cell already
                        // holds are not removed first.
                        xDocCell.AddWordData(words[word.Id]);
                    }
                }

                if (changedCell.UserChanged)
                {
                    //set user changed in XDoc statistics object for table cells
                    doc.XDocInfo.ActiveSessionStatistics.FieldStatistics.SetCellUserChanged(xDocCell, true);
                }

                xDocCell.Text = cell.Value;
                xDocCell.PageIndex = cell.PageIndex;

                if (!cellTextChanged)
                {
                    xDocCell.Modified = oldModified;
                }

                //Set new regions for XDoc table cell
                ResolutionConversionUtils.UpdateXDocTableCell(doc, cell, xDocCell);
            }
        }

        /// <summary>
        /// Returns false without changes in OnlyShown mode and true otherwise. A valid incoming
        /// field's new value is taken unless the mode is ConfirmWithoutChange. An invalid one's new
        /// value is taken only in Confirm mode.
        /// </summary>
        public bool UpdateVerificationField(FieldData field, FieldDefVerification fieldDef, Document doc, Folder folder)
        {
            if (fieldDef.VerificationMode == FieldDefVerificationMode.OnlyShown) 
                return false;

            if (field.UserChanged)
            {
                if (field.IsFolder)
                {
                    //set user changed in XFolder statistics object for folder fields
                    folder.XFolder.ActiveSessionStatistics.XFolderFieldStatistics.SetUserChanged(field.Name, true);
                }
                else
                {
                    //set user changed in XDoc statistics object for document or table fields
                    doc.XDocInfo.ActiveSessionStatistics.FieldStatistics.SetUserChanged(field.Name, true);
                }
            }
            
            // Calls Equals on the incoming value, so field.Value must not be null here.
            bool valueChanges = !field.Value.Equals(Value);
            if (field.Valid)
            {
                if (valueChanges && fieldDef.VerificationMode != FieldDefVerificationMode.ConfirmWithoutChange)
                {
                    this.Value = field.Value;
                    this.EncodedValue = Utils.EncodeValue(field.Value);
                    SetXFieldValue(field.Value);
                }
            }
            else
            {
                if (valueChanges && fieldDef.VerificationMode == FieldDefVerificationMode.Confirm)
                {
                    this.Value = field.Value;
                    this.EncodedValue = Utils.EncodeValue(field.Value);
                    SetXFieldValue(field.Value);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false in OnlyShown mode and otherwise the incoming validity. When the incoming
        /// field is invalid, it also clears Verified on this object's source field.
        /// </summary>
        public bool NeedToVerify(FieldData field, FieldDefVerification fieldDef)
        {
            if (fieldDef.VerificationMode == FieldDefVerificationMode.OnlyShown)
                return false;

            ICscXDocVerificationItem verificationField = this.IsFolder ? this.XFolderField as ICscXDocVerificationItem : this.XDocField as ICscXDocVerificationItem;
            if (!field.Valid && verificationField.Verified)
            {
                verificationField.Verified = false;
            }

            return field.Valid;
        }
    }
}
