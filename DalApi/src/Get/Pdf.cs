/*
 * A data-contract result holding a document number and file bytes; Select logs the call, sets DocNo
 * and reads BytePdf as it is from {ServerPath}\{Company}\{Year}\{docNo}.pdf only when that file
 * exists, and otherwise returns a Pdf with no bytes.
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
            string pdfPath = string.Format(@"{0}\{1}\{2}\{3}.pdf", DB.GlobalSetting.ServerPath, DB.GlobalSetting.Company, DB.GlobalSetting.Year, docNo);
            doc.DocNo = docNo;
            if (File.Exists(pdfPath))
                doc.BytePdf = File.ReadAllBytes(pdfPath);
            return doc;


        }
    }
}
