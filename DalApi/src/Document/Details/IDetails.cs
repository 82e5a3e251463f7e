/*
 * Contract for writing document detail lines through an untyped engine object.
 */
namespace DalApi.Document.Details {
    public interface IDetails {
        string InsertCustomFld(object syveRix);

        string Insert(object syveRix, Main.MainDocs deal);

        void SetDefault();
    }
}
