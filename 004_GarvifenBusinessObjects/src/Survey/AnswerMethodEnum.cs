namespace Garvifen.BusinessObjects.Survey
{
    /// <summary>
    /// Способ ответа на вопрос опроса.
    /// </summary>
    public enum AnswerMethodEnum
    {
        Single = 0,
        Multiple = 1
    }
}
