using System.Runtime.Serialization;

namespace DalApi.Document.Main
{
    /// <summary>
    /// One custom value of a document header or line.
    /// </summary>
    [DataContract]
    public class CustomFields
    {
        public double DocNo { get; set; }

        public int LineNo { get; set; }

        [DataMember]
        public int FieldNo { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
