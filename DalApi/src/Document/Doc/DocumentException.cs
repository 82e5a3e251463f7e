using System;

namespace DalApi.Document.Doc
{
    /// <summary>
    /// An answer of the accounting engine that is not "Create ...".
    /// </summary>
    public class DocumentException : Exception
    {
        public DocumentException(string message) : base(message)
        {
        }
    }
}
