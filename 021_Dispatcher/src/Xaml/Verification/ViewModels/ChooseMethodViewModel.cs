/*
 * Backs the popup where the client picks how to verify. Initialize reads the methods offered in
 * ClientServiceContext.VerificationInfo and wraps each into a VerificationMethodModel, with its
 * picture resolved from the local multimedia store. If any picture is missing locally, it starts a
 * background download. If exactly one method exists, it is selected automatically at once.
 * Selecting a method opens the document-type page if VerificationHelper has one for it, and
 * otherwise the method's own verification page.
 */
using System.Collections.Generic;
using System.Linq;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.Xaml.Verification.Helpers;
using Interfaces.DB;
using Garvifen.BusinessObjects.Media;
using Utilities;

namespace Dispatcher.Xaml.Verification.ViewModels
{
    public class ChooseMethodViewModel
        : PageVM
            , IInitializableModel
    {
        #region Fields

            /// <summary>
            /// Backing list for VerificationMethods; it is replaced as a whole, never edited in
            /// place.
            /// </summary>
            private ICollection<VerificationMethodModel> _types;
            private int _selectedType;
            private readonly IDBMultimediaManager _multimediaDb;
            /// <summary>
            /// Starts true and is cleared only when a method with a non-zero type id is accepted.
            /// </summary>
            private bool _needInvokeCloseEvent = true;

        #endregion
            #region Properties

            public RelayCommand SelectCommand { get; }

            public ICollection<VerificationMethodModel> VerificationMethods
            {
                get => _types;

                set
                {
                    _types = value;

                    NotifyPropertyChanged(nameof(VerificationMethods));
                    // DisplayColumnsCount depends on the list size, so it is notified together
                    // with the list.
                    NotifyPropertyChanged(nameof(DisplayColumnsCount));
                }
            }

            public bool NeedInvokeCloseEvent
            {
                get => _needInvokeCloseEvent;

                set
                {
                    _needInvokeCloseEvent = value;

                    NotifyPropertyChanged(nameof(NeedInvokeCloseEvent));
                }
            }
            /// <summary>
            /// A null list gives null &gt; 1, which is false, so the result is 1; with one method
            /// it is 1; with two or more it is 2.
            /// </summary>
            public int DisplayColumnsCount => VerificationMethods?.Count > 1 ? 2 : 1;

            #endregion

        #region Constructor

        public ChooseMethodViewModel()
        {
            SelectCommand = new RelayCommand(SelectCommandExecute);
            _multimediaDb = DependencyManager.Resolve<IDBMultimediaManager>();

            Logger.Info("Відкриття вікна вибору методів верифікації");
        }

        #endregion

        #region Operations

        public void Initialize()
        {
            ICollection<Garvifen.BusinessObjects.Verification.VerificationMethod> methods =
                ClientServiceContext.VerificationInfo.VerificationMethods;

            // With a single method, the choice is made without waiting for the user; the list
            // below is still built afterwards.
            if (methods is not null && methods.Count() is 1)
            {
                Garvifen.BusinessObjects.Verification.VerificationMethod method = methods.First();
                Logger.Info($"Доступний 1 метод верифікації ({method.VerificationMethodName}), застосовуємо автовибір.");

                VerificationMethodModel currentVerificationMethod = new()
                {
                    TextHeader = method.TextHeader,
                    VerificationTypeId = method.VerificationTypeId,
                    Multimedia = method.MultimediaId is not null ? _multimediaDb.GetMultimedia(method.MultimediaId.Value) : null,
                    VerificationMethodName = method.VerificationMethodName,
                    VerificationDocumentTypesHeaderPopup = method.VerificationDocumentTypesHeaderPopup,
                    AvaliableVerificationDocumentTypes = method.AvaliableVerificationDocumentTypes,
                };

                SelectCommandExecute(currentVerificationMethod);
            }

            // Counts methods that reference a multimedia id with no local record; any such method
            // triggers one background download. The list built below keeps a null Multimedia for
            // those methods.
            if (methods != null && methods.Count(c => c.MultimediaId.HasValue && _multimediaDb.GetMultimedia(c.MultimediaId.Value) is null) > 0)
            {
                Run.OnBackgroundThread(() => ModuleContext.RemoteController.DownloadVerificationMultimedia());
            }

            // A null methods collection leaves VerificationMethods null, which DisplayColumnsCount
            // treats as one column.
            VerificationMethods = methods?.Select(vm => new VerificationMethodModel
            {
                TextHeader = vm.TextHeader,
                VerificationTypeId = vm.VerificationTypeId,
                Multimedia = vm.MultimediaId is not null ? _multimediaDb.GetMultimedia(vm.MultimediaId.Value) : null,
                VerificationMethodName = vm.VerificationMethodName,
                VerificationDocumentTypesHeaderPopup = vm.VerificationDocumentTypesHeaderPopup,
                AvaliableVerificationDocumentTypes = vm.AvaliableVerificationDocumentTypes
            }).ToList();
        }

        private void SelectCommandExecute(object obj)
        {
            // The command parameter must be a VerificationMethodModel; any other object makes the
            // cast throw.
            VerificationMethodModel verificationMethodModel = (VerificationMethodModel)obj;

            // A type id of 0 marks a method that cannot be used: message 2141 is shown and nothing
            // else changes.
            if (verificationMethodModel.VerificationTypeId == 0)
            {
                UIDispatcher.ShowTextMessageBox(2141, 30, true);

                return;
            }

            Logger.Info($"Обрано метод верифікації: '{ModuleContext.LanguageContext.Translate(verificationMethodModel?.TextHeader ?? 0)}'.");

            _selectedType = verificationMethodModel.VerificationTypeId;

            // Cleared before any page loads, so both navigation branches below see it as false.
            NeedInvokeCloseEvent = false;

            // Пробуем загрузить страницу выбора типа документа
            if (VerificationHelper.LoadSelectDocTypeVerificationPage(verificationMethodModel))
            {
                return;
            }

            // Если страницы типа документов нет или в списке только один тип - загружаем явно заданную страницу
            VerificationHelper.LoadVerificationPageOrDefault(verificationMethodModel);
        }

        #endregion
    }
}
