namespace Garvifen.BusinessObjects.Survey
{
    /// <summary>
    /// Вид поля ответа на вопрос опроса.
    /// </summary>
    public enum AnswerTypeEnum
    {
        Edit = 0,
        MultiEdit = 1,
        EditMask = 2
    }
}
