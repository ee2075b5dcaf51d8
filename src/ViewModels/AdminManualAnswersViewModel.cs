/*
 * Lets an administrator type in the answers of one survey of a study. OnNavigatedTo reads the
 * study from the shared data context by the StudyId parameter and hands it to both grids: true for
 * VariableAnswers, false for FixedAnswers. Load fills both grids from the survey with the typed
 * code, Save checks both grids and stores them under that code, and Clear empties them. Load and
 * Save read Study, so they need OnNavigatedTo to have run first.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Welronia.Fpsico.Data;
using Welronia.Fpsico.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using WPFSetup.Util;

namespace Welronia.Fpsico.ViewModels
{
    /// <summary>
    /// Manual entry of a paper survey: one grid for the variable questions and one for the fixed
    /// ones, filled by answer position and saved under the survey code.
    /// </summary>
    public class AdminManualAnswersViewModel : BindableBase, INavigationAware
    {
        private readonly RegionManager _regionManager;

        public AdminManualAnswersViewModel(RegionManager regionManager)
        {
            _regionManager = regionManager;

            LoadCommand = new DelegateCommand(ExecuteLoadCommand);
            SaveCommand = new DelegateCommand(ExecuteSaveCommand);
            ClearCommand = new DelegateCommand(ExecuteClearCommand);
            BackCommand = new DelegateCommand(ExecuteBackCommand);
        }

        public DelegateCommand LoadCommand { get; }
        public DelegateCommand SaveCommand { get; }
        public DelegateCommand ClearCommand { get; }
        public DelegateCommand BackCommand { get; }

        public Study Study { get; private set; }
        public AdminManualAnswersModel VariableAnswers { get; } = new AdminManualAnswersModel();
        public AdminManualAnswersModel FixedAnswers { get; } = new AdminManualAnswersModel();
        public short? SurveyCode { get; set; }

        private void ExecuteLoadCommand()
        {
            // Does nothing when no survey of the study has the typed code, so the grids keep what
            // they held.
            if (Study.Surveys.Any(x => x.Code == SurveyCode))
            {
                VariableAnswers.LoadSurvey(Study, true, SurveyCode);
                FixedAnswers.LoadSurvey(Study, false, SurveyCode);
            }
        }

        private void ExecuteSaveCommand()
        {
            // ValidateSurvey returns the out-of-range entries. Any of them stops the save, and
            // they are listed comma-joined in the AnswersOutOfRange message.
            var outOfRange = AdminManualAnswersModel.ValidateSurvey(Study, VariableAnswers, FixedAnswers);
            if (outOfRange.Any())
            {
                // Prepares the next message box to be centred on the main window.
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                MessageBox.Show(string.Format((string)Application.Current.FindResource("AnswersOutOfRange"), string.Join(", ", outOfRange)), (string)Application.Current.FindResource("MBoxTitleSave"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            AdminManualAnswersModel.SaveSurvey(Study, SurveyCode, VariableAnswers, FixedAnswers);
        }

        private void ExecuteClearCommand()
        {
            VariableAnswers.ClearValues();
            FixedAnswers.ClearValues();
        }

        private void ExecuteBackCommand()
        {
            // The wait cursor is reset in finally, even when navigation throws.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _regionManager.RequestNavigate("ContentRegion", "AdminList");
            }
            finally { Mouse.OverrideCursor = null; }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The cast throws if StudyId is missing or not an int, and First throws if no study
            // has that id.
            int studyId = (int)navigationContext.Parameters["StudyId"];
            Study = App.Current.DB.Studies.First(x => x.StudyId == studyId);
            VariableAnswers.LoadStudy(Study, true);
            FixedAnswers.LoadStudy(Study, false);
            // VariableAnswers and FixedAnswers keep the same instances for the life of the view
            // model, so only Study needs a change notice.
            RaisePropertyChanged(nameof(Study));
        }

        /// <summary>
        /// False makes Prism build a new view for each navigation here instead of reusing this one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => false;

        public void OnNavigatedFrom(NavigationContext navigationContext) { }
    }
}
