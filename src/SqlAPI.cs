namespace Server.API
{
    /// <summary>
    /// The station tables on SQL Server.
    /// </summary>
    public class SqlAPI : DatabaseAPI
    {
    }
}
