/*
 * Imports studies and survey data into the application database from a file the user picks, either
 * an .mdb export or a legacy .txt file. Selecting a file records its path and, for .mdb, lists the
 * studies the file contains; .txt clears that list and forces FullStudy. The import command
 * re-checks the extension. Text files are validated and loaded by TxtFileImport. .mdb studies are
 * duplicated whole or without surveys, or, in the remaining mode, checked with CheckStudy and
 * imported into the selected destination study by ImportStudy. The heavy calls run on background
 * tasks with this view model passed in, and IsBusy disables all three commands meanwhile.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Welronia.Fpsico.Data;
using Welronia.Fpsico.Helpers;
using Welronia.Fpsico.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using WPFSetup.Util;

namespace Welronia.Fpsico.ViewModels
{
    public class ImportViewModel : BindableBase, INavigationAware, IProgressProperties
    {
        private readonly RegionManager _regionManager;
        /// <summary>
        /// Full path of the chosen file; FileName holds only its name for display. Both become
        /// empty when opening the file fails, which makes the import command refuse to run.
        /// </summary>
        private string _filePath;

        public DelegateCommand<object> BackCommand { get; }
        public DelegateCommand<object> SelectFileCommand { get; }
        public DelegateCommand<object> ImportCommand { get; }

        private string _fileName;
        public string FileName
        {
            get { return _fileName; }
            set { SetProperty(ref _fileName, value); }
        }

        /// <summary>
        /// Replaced as a whole by the list read from an .mdb file, with the private setter raising
        /// the change, and cleared for .txt files.
        /// </summary>
        private ObservableCollection<BasicStudy> _sourceStudies;
        public ObservableCollection<BasicStudy> SourceStudies
        {
            get { return _sourceStudies; }
            private set { SetProperty(ref _sourceStudies, value); }
        }

        /// <summary>
        /// Chosen by the user, or set automatically when the file holds exactly one study.
        /// Otherwise it keeps its previous value, 0 at first.
        /// </summary>
        private int _selectedSourceStudyId;
        public int SelectedSourceStudyId
        {
            get { return _selectedSourceStudyId; }
            set { SetProperty(ref _selectedSourceStudyId, value); }
        }

        /// <summary>
        /// Filled once from App.Current.DB.Studies in the constructor; this class does not refresh
        /// it on later navigation.
        /// </summary>
        public ObservableCollection<Study> DestStudies { get; }

        private int _selectedDestStudyId;
        public int SelectedDestStudyId
        {
            get { return _selectedDestStudyId; }
            set { SetProperty(ref _selectedDestStudyId, value); }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                SetProperty(ref _isBusy, value);
                ImportCommand.RaiseCanExecuteChanged();
                BackCommand.RaiseCanExecuteChanged();
                SelectFileCommand.RaiseCanExecuteChanged();
            }
        }

        private bool _importTypeIsMDB;
        public bool ImportTypeIsMDB
        {
            get { return _importTypeIsMDB; }
            set { SetProperty(ref _importTypeIsMDB, value); }
        }

        /// <summary>
        /// The import decides only on FullStudy and NoSurveys. If either is true, the source study
        /// is duplicated; when both are false, the surveys-only path runs whatever SurveysOnly
        /// holds.
        /// </summary>
        private bool _fullStudy;
        public bool FullStudy
        {
            get { return _fullStudy; }
            set { SetProperty(ref _fullStudy, value); }
        }

        private bool _noSurveys;
        public bool NoSurveys
        {
            get { return _noSurveys; }
            set { SetProperty(ref _noSurveys, value); }
        }

        private bool _surveysOnly;
        public bool SurveysOnly
        {
            get { return _surveysOnly; }
            set { SetProperty(ref _surveysOnly, value); }
        }

        /// <summary>
        /// Set when CheckStudy rejects the source and destination pair. It is cleared when a file
        /// is chosen or an import starts, and it also suppresses the success message.
        /// </summary>
        private bool _surveysOnlyError;
        public bool SurveysOnlyError
        {
            get { return _surveysOnlyError; }
            set { SetProperty(ref _surveysOnlyError, value); }
        }

        #region IProgressProperties Members

        private bool _showProgress;
        public bool ShowProgress
        {
            get { return _showProgress; }
            set { SetProperty(ref _showProgress, value); }
        }

        private bool _isIndeterminated;
        public bool IsIndeterminated
        {
            get
            {
                return _isIndeterminated;
            }
            set
            {
                SetProperty(ref _isIndeterminated, value);
            }
        }

        private int _startingValue;
        /// <summary>
        /// Establece o devuelve el valor actual del indicador de progreso
        /// </summary>
        public int StartingValue
        {
            get
            {
                return _startingValue;
            }
            set
            {
                SetProperty(ref _startingValue, value);
            }
        }

        private int _endValue;
        /// <summary>
        /// Valor final de la barra de progreso
        /// </summary>
        public int EndValue
        {
            get
            {
                return _endValue;
            }
            set
            {
                SetProperty(ref _endValue, value);
            }
        }

        private string _progressMessage;
        public string ProgressMessage
        {
            get
            {
                return _progressMessage;
            }
            set
            {
                SetProperty(ref _progressMessage, value);
            }
        }
        #endregion

        public ImportViewModel(RegionManager regionManager)
        {
            _regionManager = regionManager;

            BackCommand = new DelegateCommand<object>(ExecuteBackCommand, _ => !IsBusy);
            SelectFileCommand = new DelegateCommand<object>(ExecuteSelectFileCommand, _ => !IsBusy);
            ImportCommand = new DelegateCommand<object>(ExecuteImportCommandAsync, _ => !IsBusy);

            SourceStudies = new ObservableCollection<BasicStudy>();
            DestStudies = new ObservableCollection<Study>(App.Current.DB.Studies);

            FullStudy = true;
        }

        /// <summary>
        /// Navigation errors are swallowed, and the finally block always clears IsBusy and the
        /// cursor.
        /// </summary>
        private void ExecuteBackCommand(object param)
        {
            try
            {
                IsBusy = true;
                Mouse.OverrideCursor = Cursors.Wait;
                _regionManager.RequestNavigate("ContentRegion", "AdminList");
            }
            catch (Exception)
            { }
            finally
            {
                IsBusy = false;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Records the chosen file and decides the import type from its extension. Any exception
        /// resets the path and shows OpenFileError; the return inside catch still runs the finally
        /// that clears IsBusy.
        /// </summary>
        private void ExecuteSelectFileCommand(object param)
        {
            try
            {
                IsBusy = true;

                SurveysOnlyError = false;

                using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
                {
                    dialog.AutoUpgradeEnabled = true;
                    dialog.CheckFileExists = true;

                    // The mdb filter is listed first, so .mdb files are shown by default. Picking
                    // All files lets any extension through, and anything not ending in .txt is
                    // then treated as .mdb.
                    dialog.Filter = "Exportación de datos (*.mdb)|*.mdb|Exportación de versiones anteriores (*.txt)|*.txt|Todos los archivos (*.*)|*.*";
                    dialog.DefaultExt = "mdb";
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        _filePath = dialog.FileName;
                        FileName = Path.GetFileName(dialog.FileName);

                        // The check is case-insensitive, so data.TXT counts as a text import while
                        // data.bak takes the .mdb branch.
                        if (string.Equals(Path.GetExtension(_filePath), ".txt", StringComparison.OrdinalIgnoreCase))
                        {
                            //Es un txt de importación, BBDD antigua
                            ImportTypeIsMDB = false;
                            // Text imports always run in full-study mode, and the study list is
                            // emptied because no studies are read from the file.
                            FullStudy = true;

                            SourceStudies.Clear();
                        }
                        else
                        {
                            ImportTypeIsMDB = true;
                            string source = $@"Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Database Password=<db-password>;Data source={_filePath}";
                            SourceStudies = OleDbOperations.GetBasicStudies(source);

                            // With exactly one study, that study is selected for the user. With
                            // several the user must choose, and with none the previous id remains.
                            if (SourceStudies.Count == 1)
                            {
                                SelectedSourceStudyId = SourceStudies[0].StudyId;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                _filePath = string.Empty;
                FileName = string.Empty;

                MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                MessageBox.Show(Application.Current.FindResource("OpenFileError") as string, Application.Current.FindResource("MBoxTitleImportStudy") as string, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Validates the request, then imports on a background task and reports the outcome. The
        /// missing-file check comes before the try block, the InDesign check before any data is
        /// copied, and CheckStudy before ImportStudy. Returns inside the try still reach the
        /// finally.
        /// </summary>
        private async void ExecuteImportCommandAsync(object param)
        {
            IsBusy = true;
            SurveysOnlyError = false;
            // Marks a rejected text file, so the success message is skipped even though no
            // exception occurred.
            bool otherImportError = false;

            if (string.IsNullOrEmpty(_filePath))
            {
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                MessageBox.Show(Application.Current.FindResource("AnyFileSelectedToImport") as string, Application.Current.FindResource("MBoxTitleImportStudy") as string, MessageBoxButton.OK, MessageBoxImage.Hand);
                // This return comes before the try/finally, so IsBusy must be cleared by hand
                // here.
                IsBusy = false;
                return;
            }

            try
            {
                string sourceConnectionString = $@"Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Database Password=<db-password>;Data source={_filePath}";
                string destConnectionString = Constants.GetConnectionstring(App.Current.CurrentProvider, "FPSICO");

                Mouse.OverrideCursor = Cursors.Wait;

                if (string.Equals(Path.GetExtension(_filePath), ".txt", StringComparison.OrdinalIgnoreCase))
                {
                    //Importar de un txt
                    int targetStructureElements = App.Current.DB.StudyTemplates.First(x => x.StudyTemplateId == 1).QuestionTemplates.Count; //Número de elementos que esperamos en la línea de importación

                    // The expected field count is the number of question templates in study
                    // template 1; First throws if that template is missing, which ends in
                    // ImportingDataError. Validate returns -1 for a file that does not match, and
                    // any other value is handed on to Import.
                    int result = TxtFileImport.Validate(_filePath, targetStructureElements);

                    if(result != -1)
                    {
                        await Task.Run(() =>
                        {
                            return TxtFileImport.Import(1, 1, _filePath, destConnectionString, result, this);
                        });
                    }
                    else
                    {
                        otherImportError = true;
                        MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                        MessageBox.Show(Application.Current.FindResource("InvalidFormat") as string, Application.Current.FindResource("MBoxTitleImportStudy") as string, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                else
                {
                    //Importar .mdb

                    //Dos comprobaciones
                    //1) No vamos a importar sobre un estudio en estado diseño
                    if(DestStudies.FirstOrDefault(x => x.StudyId == SelectedDestStudyId)?.State == StudyState.InDesign)
                    {
                        // Reached only when the selected destination exists in DestStudies and is
                        // InDesign. An unmatched id such as 0 makes the ?. yield null, which is
                        // not equal to InDesign, so the import continues.
                        MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                        MessageBox.Show(Application.Current.FindResource("DataCannotBeImportedOnInDesignStudy") as string, Application.Current.FindResource("MBoxTitleImportStudy") as string, MessageBoxButton.OK, MessageBoxImage.Hand);

                        // This return skips the cursor reset further down, so the cursor is reset
                        // here; the finally still clears IsBusy.
                        Mouse.OverrideCursor = null;
                        return;
                    }

                    //2) Si solo se importan encuestas comprobamos que el estudio exista
                    if (FullStudy || NoSurveys)
                    {
                        await Task.Run(() =>
                        {
                            // Surveys are copied as !NoSurveys: FullStudy=true with
                            // NoSurveys=false gives true, and NoSurveys=true gives false.
                            OleDbOperations.DuplicateStudy(SelectedSourceStudyId, sourceConnectionString, destConnectionString, !NoSurveys, false, this);
                        });
                    }
                    else
                    {
                        // CheckStudy runs synchronously on the UI thread. A false result only
                        // flags SurveysOnlyError for the view, without a message box.
                        if (!OleDbOperations.CheckStudy(SelectedSourceStudyId, SelectedDestStudyId, sourceConnectionString, destConnectionString))
                        {
                            SurveysOnlyError = true;

                            Mouse.OverrideCursor = null;
                            return;
                        }

                        await Task.Run(() =>
                        {
                            return OleDbOperations.ImportStudy(SelectedSourceStudyId, SelectedDestStudyId, sourceConnectionString, destConnectionString, this);
                        });
                    }
                }

                Mouse.OverrideCursor = null;

                // Success is reported only when neither the text validation nor the surveys-only
                // check failed.
                if (!otherImportError && !SurveysOnlyError)
                {
                    MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                    MessageBox.Show(Application.Current.FindResource("StudyImportedSuccesfully") as string, Application.Current.FindResource("MBoxTitleImportStudy") as string, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception)
            {
                Mouse.OverrideCursor = null;

                MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                MessageBox.Show(Application.Current.FindResource("ImportingDataError") as string, Application.Current.FindResource("MBoxTitleImportStudy") as string, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            finally
            {
                // Runs after success, after handled failures and after the returns inside the try,
                // leaving the progress bar hidden and reset for the next import.
                StartingValue = 0;
                ShowProgress = false;

                IsBusy = false;
            }
        }

        #region Navegación
        /// <summary>
        /// Writes the backing field directly, so no PropertyChanged notification is raised for
        /// ImportTypeIsMDB here.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            //Cada vez que accede a la pantalla importar estamos a true. Si seleccionamos un txt, pasará a false para nunca volver a poder seleccionar estudios
            _importTypeIsMDB = true;
        }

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
