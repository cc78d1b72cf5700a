using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

namespace Galtarix.GALNEREL.Backend
{
    /// <summary>
    /// The batch filter sent by the client: a list of criteria.
    /// </summary>
    [DataContract]
    public class BatchFilter
    {
        [DataMember(Name = "criteria")]
        public List<BatchFilterCriteria> Criteria { get; set; }

        /// <summary>
        /// Writes a FilterCriteriaList element holding each criterion's FilterCriteria element.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("FilterCriteriaList");
            if (Criteria != null)
            {
                foreach (BatchFilterCriteria criteria in Criteria)
                {
                    if (criteria.Validate())
                        criteria.WriteXml(writer);
                }
            }
            writer.WriteEndElement();
        }
    }
}
