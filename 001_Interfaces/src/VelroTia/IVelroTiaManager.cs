/*
 * Bool-returning account and template operations for a VelroTia session, alongside
 * LastErrorMessage and ErrorUid properties. Templates live in MyTemplates, with CurrentIndex and
 * CurrentTemplate as the selection, and ActionType picks among the BnkContextActionType values.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Interfaces.VelroTia.Enums;
using Garvifen.BusinessObjects.VelroTia.Data;

namespace Interfaces.VelroTia
{
    public interface IVelroTiaManager
    {
        List<BnkServiceTemplate> MyTemplates { get; set; }
        int CurrentIndex { get; set; }
        BnkServiceTemplate CurrentTemplate { get; set; }

        void Clear();

        bool Authorize(string login, string password);

        bool RestorePassword(string login);

        bool Register(string login, string email, string password);

        bool RegisterConfirm(string smsPassword);

        void AddTemplate();

        bool DeleteTemplates(int[] selectedTemplateIds);

        bool EditTemplate(BnkServiceTemplate serviceTemplate);

        bool SaveTemplates(Interfaces.ClientService.IClientService[] clientServices);
        bool SendChecksToEmail();

        /// <summary>
        /// Переавторизация VelroTia сессии 
        /// </summary>
        bool IsReAuthorization { get; set; }

        /// <summary>
        /// PropertyChanged is declared directly rather than inherited from INotifyPropertyChanged.
        /// As a result, an instance is not an INotifyPropertyChanged, and binding code that tests
        /// for that interface will not see it.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
        string LastErrorMessage { get; set; }
        int? ErrorUid { get; set; }

        BnkContextActionType ActionType { get; set; }
        bool IsActive { get; }
        void InvalidateTemplatesCache();
        void RemoveInvalidTemplates();
        bool SaveTamplate();
        bool IsReloadTemplates { get; set; }
    }
}
