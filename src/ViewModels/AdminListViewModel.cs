/*
 * Drives the administrator's study list screen, where each navigation to it rereads the data
 * context and rebuilds Studies without the studies being imported or deleted. Fourteen commands,
 * each enabled only while IsBusy is false, mostly navigate the shared "ContentRegion" to another
 * screen, passing the command parameter as "StudyId" when a study is involved. Session close,
 * duplicate and delete run their database work on a background task and show progress through the
 * properties below. Each command sets IsBusy first and clears it, along with the wait cursor, in a
 * finally block, so a thrown exception does not leave the screen locked.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ExportToExcel;
using Welronia.Fpsico.Data;
using Welronia.Fpsico.Helpers;
using Welronia.Fpsico.Models;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Mvvm;
using Prism.Regions;
using WPFSetup.Util;

namespace Welronia.Fpsico.ViewModels
{
    /// <summary>
    /// The progress properties are bound by the view, and this object is also passed as the last
    /// argument to the duplicate and delete operations.
    /// </summary>
    public class AdminListViewModel : BindableBase, INavigationAware, IProgressProperties
    {
        public InteractionRequest<INotification> NotificationRequest { get; private set; }
        public DelegateCommand<object> CloseSessionCommand { get; set; }
        public DelegateCommand<object> ImportStudyCommand { get; set; }
        public DelegateCommand<object> NewStudyCommand { get; set; }
        public DelegateCommand<object> DisclaimerCommand { get; set; }
        public DelegateCommand<object> HelpCommand { get; set; }
        public DelegateCommand<object> PasswordCommand { get; set; }
        public DelegateCommand<object> EditStudyCommand { get; set; }
        public DelegateCommand<object> ManualStudyCommand { get; set; }
        public DelegateCommand<object> PdfStudyCommand { get; set; }
        public DelegateCommand<object> ReportStudyCommand { get; set; }
        public DelegateCommand<object> ExportStudyCommand { get; set; }
        public DelegateCommand<object> DuplicateStudyCommand { get; set; }
        public DelegateCommand<object> DeleteStudyCommand { get; set; }
        public DelegateCommand<object> ExportDescriptiveDataCommand { get; set; }
        /// <summary>
        /// The collection is replaced as a whole rather than edited in place, which is why the
        /// setter is private and OnNavigatedTo raises the change notification by hand.
        /// </summary>
        public ObservableCollection<Study> Studies { get; private set; }
        /// <summary>
        /// Every navigation in this class targets the region named "ContentRegion".
        /// </summary>
        private readonly RegionManager _regionManager;
        private bool _showProgress;
        public bool ShowProgress
        {
            get { return _showProgress; }
            set { SetProperty(ref _showProgress, value); }
        }

        /// <summary>
        /// When true the progress display has no fixed range; the session-close command sets it
        /// before compacting.
        /// </summary>
        private bool _isIndeterminated;
        public bool IsIndeterminated
        {
            get { return _isIndeterminated; }
            set { SetProperty(ref _isIndeterminated, value); }
        }

        private int _startingValue;
        public int StartingValue
        {
            get { return _startingValue; }
            set { SetProperty(ref _startingValue, value); }
        }

        private int _endValue;
        public int EndValue
        {
            get { return _endValue; }
            set { SetProperty(ref _endValue, value); }
        }

        private string _progressMessage;
        public string ProgressMessage
        {
            get { return _progressMessage; }
            set { SetProperty(ref _progressMessage, value); }
        }

        private bool _isBusy;
        /// <summary>
        /// Every command can execute only while this is false, so a change asks them all again.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // The array is built from the command properties at each assignment, so IsBusy
                // must not be set before the constructor has created all fourteen commands, or the
                // loop meets a null command. Every command is asked again even when SetProperty
                // finds the value unchanged.
                SetProperty(ref _isBusy, value);
                foreach (var command in new[] { CloseSessionCommand, ImportStudyCommand, NewStudyCommand, DisclaimerCommand, HelpCommand, PasswordCommand, EditStudyCommand, ManualStudyCommand, PdfStudyCommand, ReportStudyCommand, ExportStudyCommand, DuplicateStudyCommand, DeleteStudyCommand, ExportDescriptiveDataCommand })
                {
                    command.RaiseCanExecuteChanged();
                }
            }
        }

        public AdminListViewModel(RegionManager regionManager)
        {
            _regionManager = regionManager;
            NotificationRequest = new InteractionRequest<INotification>();

            // Each canExecute lambda ignores its argument and depends only on IsBusy, so the
            // setter above is what re-enables the buttons.
            CloseSessionCommand = new DelegateCommand<object>(ExecuteCloseSessionCommand, x => { return !IsBusy; });
            ImportStudyCommand = new DelegateCommand<object>(ExecuteImportStudyCommand, x => { return !IsBusy; });
            NewStudyCommand = new DelegateCommand<object>(ExecuteNewStudyCommand, x => { return !IsBusy; });
            DisclaimerCommand = new DelegateCommand<object>(ExecuteDisclaimerCommand, x => { return !IsBusy; });
            HelpCommand = new DelegateCommand<object>(ExecuteHelpCommand, x => { return !IsBusy; });
            PasswordCommand = new DelegateCommand<object>(ExecutePasswordCommand, x => { return !IsBusy; });
            EditStudyCommand = new DelegateCommand<object>(ExecuteEditStudyCommand, x => { return !IsBusy; });
            ManualStudyCommand = new DelegateCommand<object>(ExecuteManualStudyCommand, x => { return !IsBusy; });
            PdfStudyCommand = new DelegateCommand<object>(ExecutePdfStudyCommand, x => { return !IsBusy; });
            ReportStudyCommand = new DelegateCommand<object>(ExecuteReportStudyCommand, x => { return !IsBusy; });
            ExportStudyCommand = new DelegateCommand<object>(ExecuteExportStudyCommand, x => { return !IsBusy; });
            DuplicateStudyCommand = new DelegateCommand<object>(ExecuteDuplicateStudyCommand, x => { return !IsBusy; });
            DeleteStudyCommand = new DelegateCommand<object>(ExecuteDeleteStudyCommand, x => { return !IsBusy; });
            ExportDescriptiveDataCommand = new DelegateCommand<object>(ExecuteExportDescriptiveDataCommand, x => { return !IsBusy; });

            LoadData();
        }

        private void LoadData()
        {
        }

        /// <summary>
        /// Compacts the database file before leaving the administrator area; async void, so the UI
        /// thread is free while the compaction runs.
        /// </summary>
        private async void ExecuteCloseSessionCommand(object param)
        {
            IsBusy = true;
            try
            {
                // Send priority makes the delegate run ahead of queued dispatcher work, so the
                // indeterminate progress panel and its message are in place before compaction
                // starts.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    IsIndeterminated = true;
                    ProgressMessage = "Compactando datos ...";
                    ShowProgress = true;
                }), System.Windows.Threading.DispatcherPriority.Send);

                Mouse.OverrideCursor = Cursors.Wait;

                // The file name is relative, so it is resolved against the process's current
                // working directory.
                await Task.Run(() => JetUtilities.CompactJetDatabase("fpsico.mdb"));
            }
            catch (Exception) { MessageBox.Show((string)Application.Current.FindResource("ErrorCompactingDB"), (string)Application.Current.FindResource("MBoxTitleInformation"), MessageBoxButton.OK, MessageBoxImage.Warning); }
            finally
            {
                // Navigation sits in finally, so the user is sent to UserHome whether compaction
                // succeeded or failed; on failure the warning box above is shown first.
                _regionManager.RequestNavigate("ContentRegion", "UserHome");

                Mouse.OverrideCursor = null;
                IsBusy = false;
                ShowProgress = false;
            }
        }

        private void ExecuteImportStudyCommand(object param)
        {
            IsBusy = true;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Any exception from the navigation request is caught and discarded; finally still
                // restores the cursor and IsBusy.
                _regionManager.RequestNavigate("ContentRegion", "Import");
            }
            catch (Exception) { }
            finally
            {
                Mouse.OverrideCursor = null;
                IsBusy = false;
            }
        }

        private void ExecuteNewStudyCommand(object param)
        {
            IsBusy = true;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _regionManager.RequestNavigate("ContentRegion", "AdminStudyDetail");
            }
            catch (Exception) { }
            finally
            {
                Mouse.OverrideCursor = null;
                IsBusy = false;
            }
        }

        private void ExecuteDisclaimerCommand(object param)
        {
            IsBusy = true;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _regionManager.RequestNavigate("ContentRegion", "UserDisclaimer");
            }
            catch (Exception) { }
            finally
            {
                Mouse.OverrideCursor = null;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the user manual PDF with the shell's associated program; unlike the navigation
        /// commands it sets no wait cursor.
        /// </summary>
        private void ExecuteHelpCommand(object param)
        {
            IsBusy = true;

            string basedir = AppDomain.CurrentDomain.BaseDirectory;

            // UseShellExecute lets a document, not an executable, be started, and the working
            // directory is the application's base directory.
            var info = new ProcessStartInfo
            {
                CreateNoWindow = true,
                UseShellExecute = true,
                WorkingDirectory = basedir,
                FileName = "FPSICO_Manual_Uso.pdf"
            };

            try
            {
                Process.Start(info);
            }
            catch (Exception)
            {
                // Failure to start the viewer, for example when no program is associated with PDF
                // files, ends here with an error box.
                string error = (string)Application.Current.FindResource("ErrorOpeningFile");

                MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                MessageBox.Show(error, (string)Application.Current.FindResource("MBoxTitleInformation"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void ExecutePasswordCommand(object param)
        {
            IsBusy = true;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _regionManager.RequestNavigate("ContentRegion", "AdminPassword");
            }
            catch (Exception) { }
            finally
            {
                Mouse.OverrideCursor = null;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Targets the same screen as the new-study command; the only difference is the StudyId
        /// parameter, passed on as the untyped command parameter.
        /// </summary>
        private void ExecuteEditStudyCommand(object param)
        {
            IsBusy = true;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                var parameters = new NavigationParameters();
                parameters.Add("StudyId", param);

                _regionManager.RequestNavigate("ContentRegion", new Uri("AdminStudyDetail", UriKind.Relative), parameters);
            }
            catch (Exception) { }
            finally
            {
                Mouse.OverrideCursor = null;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Like the edit command, but opens AdminManualAnswers for the given study.
        /// </summary>
        private void ExecuteManualStudyCommand(object param)
        {
            IsBusy = true;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                var parameters = new NavigationParameters();
                parameters.Add("StudyId", param);

                _regionManager.RequestNavigate("ContentRegion", new Uri("AdminManualAnswers", UriKind.Relative), parameters);
            }
            catch (Exception) { }
            finally
            {
                Mouse.OverrideCursor = null;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Same navigation pattern; the target screen is AdminPdfReport.
        /// </summary>
        private void ExecutePdfStudyCommand(object param)
        {
            IsBusy = true;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                var parameters = new NavigationParameters();
                parameters.Add("StudyId", param);

                _regionManager.RequestNavigate("ContentRegion", new Uri("AdminPdfReport", UriKind.Relative), parameters);
            }
            catch (Exception) { }
            finally
            {
                Mouse.OverrideCursor = null;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Same navigation pattern; the target screen is AdminGeneralReport.
        /// </summary>
        private void ExecuteReportStudyCommand(object param)
        {
            IsBusy = true;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                var parameters = new NavigationParameters();
                parameters.Add("StudyId", param);

                _regionManager.RequestNavigate("ContentRegion", new Uri("AdminGeneralReport", UriKind.Relative), parameters);
            }
            catch (Exception) { }
            finally
            {
                Mouse.OverrideCursor = null;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Same navigation pattern; the target screen is Export.
        /// </summary>
        private void ExecuteExportStudyCommand(object param)
        {
            IsBusy = true;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                var parameters = new NavigationParameters();
                parameters.Add("StudyId", param);

                _regionManager.RequestNavigate("ContentRegion", new Uri("Export", UriKind.Relative), parameters);
            }
            catch (Exception) { }
            finally
            {
                Mouse.OverrideCursor = null;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Copies a study after the user confirms, then rebuilds the list.
        /// </summary>
        private async void ExecuteDuplicateStudyCommand(object param)
        {
            IsBusy = true;

            try
            {
                // The cast requires a boxed int; any other parameter throws InvalidCastException,
                // which the empty catch swallows, so the command does nothing.
                var study = App.Current.DB.Studies.FirstOrDefault(x => x.StudyId == (int)param);
                // An unknown id returns early; finally still clears IsBusy.
                if (study == null) { return; }

                MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                if (MessageBox.Show(string.Format((string)Application.Current.FindResource("DuplicateStudy"), study.Name), (string)Application.Current.FindResource("MBoxTitleDuplicateStudy"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) { return; }

                // The wait cursor appears only after the user answers Yes, so the question box
                // shows the normal cursor.
                Mouse.OverrideCursor = Cursors.Wait;

                // Source and destination strings are built from the same provider and the same
                // name, so the copy is written into the same database it is read from.
                string sourceConnectionString = Constants.GetConnectionstring(App.Current.CurrentProvider, "FPSICO");
                string destConnectionString = Constants.GetConnectionstring(App.Current.CurrentProvider, "FPSICO");
                // The study is looked up on the UI thread and only its id is used inside the
                // background task.
                await Task.Run(() => OleDbOperations.DuplicateStudy(study.StudyId, sourceConnectionString, destConnectionString, false, true, this));

                // The list is read afresh, as on arriving at this screen.
                OnNavigatedTo(null);
            }
            catch (Exception) { }
            finally
            {
                Mouse.OverrideCursor = null;
                // Progress is hidden here as well, in case it was shown during the background
                // work.
                ShowProgress = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Deletes a study after checks and confirmation, then rebuilds the list.
        /// </summary>
        private async void ExecuteDeleteStudyCommand(object param)
        {
            IsBusy = true;

            try
            {
                var study = App.Current.DB.Studies.FirstOrDefault(x => x.StudyId == (int)param);
                if (study == null) { return; }

                // Active studies are refused with an information box before any confirmation is
                // asked.
                if (study.State == StudyState.Active)
                {
                    MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                    MessageBox.Show((string)Application.Current.FindResource("CannotDeleteActiveStudy"), (string)Application.Current.FindResource("MBoxTitleDeleteStudy"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                string info = (string)Application.Current.FindResource("StudyWillBeDeleted");
                // The message depends on SurveyCount: 1 uses the singular text with the study
                // name, 3 uses the plural text with the name and the count 3, and 0 keeps the
                // generic text with no formatting.
                if (study.SurveyCount == 1)
                {
                    info = string.Format((string)Application.Current.FindResource("StudyWithSurveysWillBeDeletedSingularConfirmation"), study.Name);
                }
                else if (study.SurveyCount > 1)
                {
                    info = string.Format((string)Application.Current.FindResource("StudyWithSurveysWillBeDeletedPluralConfirmation"), study.Name, study.SurveyCount);
                }

                MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                // No is passed as the default result, so pressing Enter does not delete.
                if (MessageBox.Show(info, (string)Application.Current.FindResource("MBoxTitleDeleteStudy"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) { return; }

                Mouse.OverrideCursor = Cursors.Wait;

                string sourceConnectionString = Constants.GetConnectionstring(App.Current.CurrentProvider, "FPSICO");
                await Task.Run(() => OleDbOperations.DeleteStudy(study.StudyId, sourceConnectionString, this));

                // The list is read afresh, as on arriving at this screen.
                OnNavigatedTo(null);
            }
            catch (Exception) { }
            finally
            {
                Mouse.OverrideCursor = null;
                ShowProgress = false;
                IsBusy = false;
            }
        }

        private void ExecuteExportDescriptiveDataCommand(object param)
        {
            IsBusy = true;

            try
            {
                var study = App.Current.DB.Studies.FirstOrDefault(x => x.StudyId == (int)param);
                if (study == null) { return; }

                // Example: study 7 suggests the name "Encuesta_7" in the user's Documents folder,
                // with the filter taken from the ExcelFormat resource.
                using (var dialog = new System.Windows.Forms.SaveFileDialog() { FileName = $"Encuesta_{study.StudyId}", InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal), Filter = (string)Application.Current.FindResource("ExcelFormat") })
                {
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;

                        // First throws when no language has code "es-ES"; that exception reaches
                        // the catch below.
                        var languageId = App.Current.DB.Languages.First(x => x.Code == "es-ES").LanguageId;
                        var result = CreateExcelFile.CreateExcelDocument(new ExportToXlsDataModelWrapper(languageId, study.StudyId), dialog.FileName, study.Name);
                        // A false result closes silently with no message.
                        if (result)
                        {
                            MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                            MessageBox.Show((string)Application.Current.FindResource("FileSaved"), (string)Application.Current.FindResource("MBoxTitleExportToExcel"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, whatever its cause, is reported with this same fixed message
                // about insufficient memory.
                MessageBox.Show(string.Format("Este ordenador no tiene memoria suficiente para generar el documento. Por favor, pruebe de exportar los datos descriptivos en otro ordenador con más capacidad de memoria RAM.", ex.Message), (string)Application.Current.FindResource("MBoxTitleInformation"), MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                IsBusy = false;
            }
        }

        /// <summary>
        /// The context argument is never read, which is why the duplicate and delete commands can
        /// call this with null.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The data context is refreshed first so the query below sees changes made by
            // background operations.
            App.Current.RefreshDataContext();

            // Studies in the Importing or Deleting state are hidden and the rest are ordered by
            // id, ascending.
            Studies = new ObservableCollection<Study>(App.Current.DB.Studies.Where(x => x.State != StudyState.Importing && x.State != StudyState.Deleting).OrderBy(x => x.StudyId));
            RaisePropertyChanged(nameof(Studies));
        }

        /// <summary>
        /// Returning false makes Prism create a new view for each navigation here instead of
        /// reusing this one, so the constructor runs again each time.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => false;

        public void OnNavigatedFrom(NavigationContext navigationContext) { }
    }
}
