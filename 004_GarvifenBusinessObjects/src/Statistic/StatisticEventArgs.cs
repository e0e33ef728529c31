namespace Garvifen.BusinessObjects.Statistic
{
    using System;

    /// <summary>
    /// Аргументы события для трансфера статистики.
    /// </summary>
    public class StatisticEventArgs : EventArgs
    {
        /// <summary>
        /// Тип записи
        /// </summary>
        public int TypeID { get; set; }

        /// <summary>
        /// 	Идентификатор того, кто ее создал. Должен быть у всех типов, кроме 0.
        /// </summary>
        public int AuthorID { get; set; }

        /// <summary>
        /// Идентификатор объекта, с которым произошло событие
        /// </summary>
        public int? ObjectID { get; set; }

        /// <summary>
        /// 	Значение, связанное с записью
        /// </summary>
        public decimal Value { get; set; }

        /// <summary>
        /// Инициализирует новый экземпляр класса StatisticEventArgs.
        /// </summary>
        /// <param name="typeID">Тип записи.</param>
        /// <param name="objectID">Идентификатор объекта, с которым произошло событие.</param>
        /// <param name="value">Занчение, связанное с записью.</param>
        public StatisticEventArgs(int typeID, int objectID, decimal value)
        {
            // AuthorID is not a parameter here and keeps its default of 0 unless it is assigned
            // after construction.
            this.TypeID = typeID;
            // The parameter is a non-nullable int, so ObjectID always holds a value after
            // construction; it becomes null only if it is assigned later.
            this.ObjectID = objectID;
            this.Value = value;
        }
    }
}
