using System.Collections.Generic;
using DalApi.Document.Details;

namespace DalApi.Document.Main {
    public enum CustomFieldTypeEnum {
        DETAIL = 1,
        CAPTION = 2,
        PRINT = 3,
        CARD = 4
    }

    public interface ISalePoint {
        long SpNo { get; set; }
        long SpZCloseNo { get; set; }

        string Insert(object syveRix);
    }

    public interface IShipping {
        long DriverNo { get; set; }
        string DeliveryTo { get; set; }

        string Insert(object syveRix);
    }

    public interface IGarage {
        string CarNo { get; set; }
        long WorkNo { get; set; }

        string Insert(object syveRix);
    }

    public interface IMainDocs {
        string InsertCustomFld(object syveRix);

        string Insert(object syveRix, List<DocsDetails> details);

        string CreateEnd(object syveRix);
    }

    public interface IExtention {
        string Insert(object syveRix);
    }
}
