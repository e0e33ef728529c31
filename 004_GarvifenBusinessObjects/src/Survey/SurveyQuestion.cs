namespace Garvifen.BusinessObjects.Survey
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Вопрос в опросе.
    /// </summary>
    [DataContract(Name = "SurveyQuestion", Namespace = "")]
    public class SurveyQuestion
    {
        /// <summary>
        /// Идентификатор вопроса.
        /// </summary>
        [DataMember]
        public int QuestionId { get; set; }

        /// <summary>
        /// Текст вопроса.
        /// </summary>
        [DataMember]
        public string QuestionText { get; set; }

        /// <summary>
        /// Тип сотображения вопроса.
        /// </summary>
        [DataMember]
        public AnswerTypeEnum LayoutType { get; set; }

        /// <summary>
        /// Метод выбора ответа на вопрос.
        /// </summary>
        [DataMember]
        public AnswerMethodEnum LayoutMethod { get; set; }

        /// <summary>
        /// Список ответов.
        /// </summary>
        [DataMember]
        public List<SurveyAnswer> Answers { get; set; }

        /// <summary>
        /// Преобразование экземпляра вопроса к строке.
        /// </summary>
        /// <returns> Строка вида: "Вопрос № QuestionID, Текст:QuestionText" </returns>
        public override string ToString()
        {
            // Only the identifier and the question text go into the string. The answer list is
            // left out, so a null Answers list has no effect here. A null QuestionText leaves the
            // part after the colon empty.
            return string.Format("Вопрос № {0}, Текст:{1}", this.QuestionId, this.QuestionText);
        }
    }
}
