namespace DB
{
    /// <summary>
    /// The accounting program's Access databases; each member names its entry in connectionStrings.
    /// </summary>
    public enum ConnectionTypeEnum
    {
        OleDbME,
        Ari,
        Cash,
        OleDbAriTash
    }
}
