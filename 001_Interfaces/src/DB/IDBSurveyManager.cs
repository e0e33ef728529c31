namespace Interfaces.DB
{
    public interface IDBSurveyManager
    {
    }
}
