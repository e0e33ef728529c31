namespace Garvifen.BusinessObjects.Survey
{
    using System.Runtime.Serialization;

    using Garvifen.BusinessObjects.Media;
    
    /// <summary>
    /// Вариант ответа.
    /// </summary>
    [DataContract(Name = "SurveyAnswer", Namespace = "")]
    public class SurveyAnswer
    {
        /// <summary>
        /// Идентификатор ответа.
        /// </summary>
        [DataMember]
        public int AnswerID { get; set; }

        /// <summary>
        /// Идентификатор вопроса.
        /// </summary>
        [DataMember]
        public int QuestionID { get; set; }

        /// <summary>
        /// Текст ответа.
        /// </summary>
        [DataMember]
        public string AnswerText { get; set; }

        /// <summary>
        /// Картинка для обычного состояния.
        /// </summary>
        [DataMember]
        public Multimedia NormalImage { get; set; }

        /// <summary>
        /// Картинка дя нажатого состояния.
        /// </summary>
        [DataMember]
        public Multimedia PressedImage { get; set; }

        /// <summary>
        /// Порядок сортировки.
        /// </summary>
        [DataMember]
        public int? SortOrder { get; set; }

        /// <summary>
        /// Идентификатор следующего вопроса. 
        /// Если null, то вопрос опроса заканчивается.
        /// </summary>
        [DataMember]
        public int? NextQuestionId { get; set; }
    }
}
