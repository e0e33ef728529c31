namespace Interfaces.DB
{
    public interface IDBTerminalDataProvider
    {
        /// <summary>
        /// AddressesCount is the only long count; all the others are int.
        /// </summary>
        long AddressesCount { get; }

        int BillAcceptInfosCuont { get; }

        int BlacklistDetailsDictionaryCount { get; }

        int DetailsDictionaryCount { get; }

        int KioskPropertiesCount { get; }

        int LanguagesCount { get; }

        int PaymentMethodsCount { get; }

        int PlayListFilesCount { get; }

        int ServiceUsersCount { get; }

        int ServicesCount { get; }

        int SurveyQuestionCount { get; }
    }
}
