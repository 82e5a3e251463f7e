/*
 * The custom values of a header or a line, of one CustomFieldTypeEnum. FillList reads them for many
 * documents by a named query; Insert hands them to the accounting engine.
 */
using System.Collections.Generic;

namespace DalApi.Document.Main
{
    public class CustomFieldList : List<CustomFields>
    {
        public CustomFieldTypeEnum Type { get; set; }

        public static List<CustomFields> FillList(string queryName, string prefix, object[] parameters)
        {
            var list = FillObject.FromDBList<CustomFields>(queryName, "", parameters);
            list.ForEach(field => field.Name = prefix + field.FieldNo);
            return list;
        }

        public string Insert(dynamic syveRix, int lineNo)
        {
            string message = "Create";
            foreach (var field in this)
                message = syveRix.Create_AddFld((int)Type, lineNo, field.FieldNo, field.Value);
            return message;
        }
    }
}
