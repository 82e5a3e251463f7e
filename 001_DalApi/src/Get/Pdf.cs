/*
 * A data-contract result holding a document number and file bytes; Select logs the call and fills
 * BytePdf through StaticFunc only when a file exists at pdfPath, and otherwise returns a Pdf with
 * no bytes.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace DalApi.Get
{
    [DataContract]
    public class Pdf
    {
        [DataMember]
        public string DocNo { get; set; }
        [DataMember]
        public byte[] BytePdf { get; set; }

        public static Pdf Select(DateTime fromDate ,string docNo)
        {
            Log4NetGlobal.Log.Info(Log4NetGlobal.Log.GetCurrentMethod());
            Pdf doc = new Pdf();
            string pdfPath = @"";
            if (File.Exists(pdfPath))
                doc.BytePdf = StaticFunc.PathToByteArray(pdfPath);
            return doc;


        }
    }
}
