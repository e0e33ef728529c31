namespace Interfaces.DB
{
    public interface IExecuteQuery
    {
        /// <summary>
        /// Runs raw query text. A select returns its result as one string, and any other query
        /// returns an int.
        /// </summary>
        string ExecuteSelectQuery(string queryString);

        int ExecuteOtherQuery(string queryString);
    }
}
