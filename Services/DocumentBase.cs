using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Galtarix.GALNEREL.DataLayer;
using Galtarix.Mailroom.ClientLogic.NewSamples;

namespace Galtarix.GALNEREL.Services
{
    /// <summary>
    /// What a document and a client's document changes share: id, class, fields, annotations,
    /// rejection and online-learning state.
    /// </summary>
    [DataContract]
    public class DocumentBase
    {
        [DataMember(Name = "hasRejectedPages")]
        protected bool hasRejectedPages;

        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "className")]
        public string DocClassName { get; set; }

        [DataMember(Name = "fields")]
        public List<FieldData> Fields { get; set; }

        /// <summary>
        /// The fields keyed by name; a live view of Fields.
        /// </summary>
        public FieldStore FieldDictionary => new FieldStore(Fields);

        [DataMember(Name = "annotations")]
        public List<Annotation> Annotations { get; set; }

        [DataMember(Name = "rejected")]
        public bool Rejected { get; set; }

        /// <summary>
        /// Plain text on a document; URL-encoded when it comes from the client.
        /// </summary>
        [DataMember(Name = "rejectNote")]
        public string RejectNote { get; set; }

        [DataMember(Name = "enRejectNote")]
        public string EncodedRejectNote { get; set; }

        public StatsCorrection CorrectionStats { get; set; }

        [DataMember(Name = "olGeneric")]
        public bool GenericOnlineEnabled { get; set; }

        [DataMember(Name = "olClassification")]
        public bool GenericOnlineClassification { get; set; }

        [DataMember(Name = "olExtraction")]
        public bool GenericOnlineExtraction { get; set; }

        [DataMember(Name = "olComment")]
        public string GenericOnlineLearningComment { get; set; }

        [DataMember(Name = "olSpecific")]
        public bool SpecificOnlineEnabled { get; set; }

        public DocumentBase()
        {
            Fields = new List<FieldData>();
            Annotations = new List<Annotation>();
            RejectNote = string.Empty;
            EncodedRejectNote = string.Empty;
            GenericOnlineLearningComment = string.Empty;
        }

        /// <summary>
        /// Marks or unmarks the document file for specific online learning, as SpecificOnlineEnabled says.
        /// </summary>
        public void UpdateSpecificOnlineLearning(string userName, string fileName)
        {
            var info = new OnlineLearningInfoFile(fileName) { OnlineLearningInfoDto = { NtUser = userName } };
            info.MarkForSpecificOnlineLearning(SpecificOnlineEnabled);
        }

        /// <summary>
        /// Fields by name over a field list; Add refuses a name already present.
        /// </summary>
        public class FieldStore
        {
            private readonly List<FieldData> _fields;

            public FieldStore(List<FieldData> fields)
            {
                _fields = fields;
            }

            public FieldData this[string name]
            {
                get
                {
                    FieldData field = _fields.Find(f => f.Name == name);
                    if (field == null)
                    {
                        throw new KeyNotFoundException(name);
                    }
                    return field;
                }
            }

            public bool ContainsKey(string name) => _fields.Exists(f => f.Name == name);

            public void Add(string name, FieldData field)
            {
                if (ContainsKey(name))
                {
                    throw new ArgumentException("A field named " + name + " is already present.");
                }
                _fields.Add(field);
            }

            public void Clear() => _fields.Clear();
        }
    }
}
