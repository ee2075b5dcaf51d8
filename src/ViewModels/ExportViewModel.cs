/*
 * Exports one study into a new .mdb database file that the user picks. OnNavigatedTo resolves the
 * StudyId navigation parameter against App.Current.DB. The export command then copies a
 * template.mdb from beside the executing assembly to the chosen path. It duplicates the study into
 * that copy over OLE DB on a background task, with or without its surveys. The view model passes
 * itself to the duplication call, which is how its IProgressProperties members can be updated.
 * Both commands are disabled while IsBusy is true.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Welronia.Fpsico.Data;
using Welronia.Fpsico.Helpers;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using WPFSetup.Util;

namespace Welronia.Fpsico.ViewModels
{
    public class ExportViewModel : BindableBase, INavigationAware, IProgressProperties
    {
        private readonly RegionManager _regionManager;

        public ResourceDictionary ResourceDictionary { get; set; }

        public DelegateCommand<object> BackCommand { get; }
        public DelegateCommand<object> ExportCommand { get; }

        private bool _includeSurveys;
        /// <summary>
        /// These fields back the IProgressProperties members. Nothing in this class writes them;
        /// the object passed to DuplicateStudy is the only route shown for updating them.
        /// </summary>
        private bool _showProgress;
        private bool _isIndeterminated;
        private int _startingValue;
        private int _endValue;
        private string _progressMessage;
        /// <summary>
        /// Set by OnNavigatedTo. It stays null when no StudyId parameter arrives or no study has
        /// that id, and the export then fails inside its background task with the
        /// ExportingDataError message.
        /// </summary>
        private Study _study;

        public Study Study
        {
            get { return _study; }
            set { SetProperty(ref _study, value); }
        }

        public bool IncludeSurveys
        {
            get { return _includeSurveys; }
            set { SetProperty(ref _includeSurveys, value); }
        }

        public bool ShowProgress
        {
            get { return _showProgress; }
            set { SetProperty(ref _showProgress, value); }
        }

        public bool IsIndeterminated
        {
            get { return _isIndeterminated; }
            set { SetProperty(ref _isIndeterminated, value); }
        }

        public int StartingValue
        {
            get { return _startingValue; }
            set { SetProperty(ref _startingValue, value); }
        }

        public int EndValue
        {
            get { return _endValue; }
            set { SetProperty(ref _endValue, value); }
        }

        public string ProgressMessage
        {
            get { return _progressMessage; }
            set { SetProperty(ref _progressMessage, value); }
        }

        private bool _isBusy;
        /// <summary>
        /// Both commands use !IsBusy as their can-execute check, so each change must raise
        /// CanExecuteChanged or bound buttons keep their old enabled state.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                SetProperty(ref _isBusy, value);
                BackCommand.RaiseCanExecuteChanged();
                ExportCommand.RaiseCanExecuteChanged();
            }
        }

        public ExportViewModel(RegionManager regionManager)
        {
            _regionManager = regionManager;

            ResourceDictionary = new ResourceDictionary();
            ResourceDictionary.Source = App.GetLanguageUri(App.Current.CurrentLanguage.Code);

            BackCommand = new DelegateCommand<object>(ExecuteBackCommand, _ => !IsBusy);
            ExportCommand = new DelegateCommand<object>(ExecuteExportCommand, _ => !IsBusy);

            IncludeSurveys = true;
        }

        /// <summary>
        /// Navigation exceptions are swallowed, and the finally block always restores the cursor
        /// and clears IsBusy.
        /// </summary>
        private void ExecuteBackCommand(object param)
        {
            IsBusy = true;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _regionManager.RequestNavigate("ContentRegion", "AdminList");
            }
            catch (Exception)
            {

            }
            finally
            {
                IsBusy = false;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// The outer catch keeps any exception from leaving this async void handler. Each failing
        /// step shows its own message: copying the template shows GenerateFileError, duplicating
        /// the data shows ExportingDataError, and a cancelled dialog shows nothing. The early
        /// returns still pass through the finally block.
        /// </summary>
        private async void ExecuteExportCommand(object param)
        {
            IsBusy = true;
            try
            {
                using (System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog())
                {
                    dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    dialog.AddExtension = true;
                    // With AddExtension set, a name typed without an extension gets .mdb appended,
                    // e.g. study becomes study.mdb.
                    dialog.DefaultExt = "mdb";

                    MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        string fileName = dialog.FileName;

                        try
                        {
                            // If the template is missing next to the assembly, File.Copy throws
                            // and GenerateFileError is shown.
                            string templatePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "template.mdb");

                            Mouse.OverrideCursor = Cursors.Wait;

                            // Overwrite is true, so an existing file at the chosen path is
                            // replaced by a fresh template copy before any data is written.
                            File.Copy(templatePath, fileName, true);
                        }
                        catch (Exception)
                        {
                            Mouse.OverrideCursor = null;
                            MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                            MessageBox.Show((string)ResourceDictionary["GenerateFileError"], (string)ResourceDictionary["MBoxTitleExportStudy"], MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }

                        try
                        {
                            string sourceConnectionString = Constants.GetConnectionstring(App.Current.CurrentProvider, "FPSICO");
                            // Points at the file just copied, through the Jet 4.0 OLE DB provider;
                            // the source is the application's own FPSICO connection.
                            string destConnectionString = $@"Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Database Password=<db-password>;Data source={fileName}";

                            // The duplication runs on a thread-pool thread, and awaiting it
                            // rethrows any failure into the catch below.
                            await Task.Run(() =>
                            {
                                OleDbOperations.DuplicateStudy(Study.StudyId, sourceConnectionString, destConnectionString, IncludeSurveys, false, this);
                            });

                            MessageBox.Show((string)ResourceDictionary["MensajeReportGuardado"], (string)ResourceDictionary["MBoxTitleExportStudy"], MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        catch (Exception)
                        {
                            Mouse.OverrideCursor = null;
                            MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                            MessageBox.Show((string)ResourceDictionary["ExportingDataError"], (string)ResourceDictionary["MBoxTitleExportStudy"], MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }

                        Mouse.OverrideCursor = null;
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // Runs on every path, including a cancelled dialog and the early returns above.
                IsBusy = false;
            }
        }

        #region Navegación
        /// <summary>
        /// The StudyId parameter must be a boxed int or the cast throws. Without the parameter, the
        /// previous Study is kept.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext != null)
            {
                if (navigationContext.Parameters["StudyId"] != null)
                {
                    //Cargamos el estudio
                    int studyId = (int)navigationContext.Parameters["StudyId"];
                    Study = App.Current.DB.Studies.FirstOrDefault(x => x.StudyId == studyId);
                }
            }
        }

        /// <summary>
        /// False makes Prism create a new view for each navigation instead of reusing this one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }
        #endregion
    }
}
