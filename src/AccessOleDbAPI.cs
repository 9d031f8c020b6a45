namespace Server.API
{
    /// <summary>
    /// The station tables in the local database (one file per catalog in the Local DB folder).
    /// </summary>
    public class AccessOleDbAPI : DatabaseAPI
    {
    }
}
