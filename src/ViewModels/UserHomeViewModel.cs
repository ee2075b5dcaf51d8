/*
 * Drives the user home screen. It looks for the study in Active state and fills the language list
 * from that study's languages, or with only es-ES when no study is active. It shows the
 * instructions literal for the selected language. The same load runs at construction and again on
 * every navigation to the view. Start moves on to the questions view only when an active study was
 * found.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Welronia.Fpsico.Data;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace Welronia.Fpsico.ViewModels
{
    public class UserHomeViewModel : BindableBase, INavigationAware
    {
        private readonly RegionManager _regionManager;
        private Study _currentStudy;
        /// <summary>
        /// LoadStudy sets this to true when an active study exists; no code in this class sets it
        /// back to false.
        /// </summary>
        private bool _hasActiveStudy;

        public UserHomeViewModel(RegionManager regionManager)
        {
            _regionManager = regionManager;

            LoadDelegates();
            // PopulateCombo reads _hasActiveStudy and _currentStudy, so LoadStudy must run first.
            LoadStudy();
            PopulateCombo();
        }

        public DelegateCommand StartCommand { get; set; }
        public DelegateCommand DisclaimerCommand { get; set; }
        public DelegateCommand AdminCommand { get; set; }

        private void ExecuteAdminCommand()
        {
            _regionManager.RequestNavigate("ContentRegion", "UserLogin");
        }

        private void ExecuteDisclaimerCommand()
        {
            _regionManager.RequestNavigate("ContentRegion", "UserDisclaimer");
        }

        private void ExecuteStartCommand()
        {
            if (!_hasActiveStudy)
            {
                WPFSetup.Util.MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                System.Windows.MessageBox.Show((string)System.Windows.Application.Current.FindResource("AnyActiveStudy"), (string)System.Windows.Application.Current.FindResource("MBoxTitleInformation"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return;
            }
            _regionManager.RequestNavigate("ContentRegion", "UserQuestions");
        }

        public ObservableCollection<Language> ComboLanguages { get; set; }

        /// <summary>
        /// Backed by the application-wide App.Current.CurrentLanguage rather than a field. The
        /// setter notifies the two dependent properties but not SelectedLanguage itself, so
        /// PopulateCombo raises that name explicitly.
        /// </summary>
        public Language SelectedLanguage
        {
            get
            {
                return App.Current.CurrentLanguage;
            }
            set
            {
                App.Current.CurrentLanguage = value;
                RaisePropertyChanged("Instructions");
                RaisePropertyChanged("InstructionsVisibility");
            }

        }

        public string Instructions
        {
            get
            {
                // Null when no study is active or the study has no literal whose LanguageId
                // matches the selected language.
                return _hasActiveStudy ? _currentStudy.Literals.FirstOrDefault(x => x.LanguageId == SelectedLanguage.LanguageId)?.LiteralText : null;
            }

        }

        public bool InstructionsVisibility
        {
            get
            {
                return Instructions != null;
            }
        }

        private void LoadStudy()
        {
            if (App.Current.DB.Studies.Any(x => x.State == StudyState.Active))
            {
                // Any followed by Single means the lookup expects at most one Active study; Single
                // throws if there are two or more.
                _currentStudy = App.Current.DB.Studies.Where(x => x.State == StudyState.Active).Single();
                _hasActiveStudy = true;
            }
        }

        private void PopulateCombo()
        {
            ComboLanguages = new ObservableCollection<Language>();
            var defaultLang = App.Current.DB.Languages.Where(x => x.Code == "es-ES").FirstOrDefault();
            //LISTA DE LENGUAJES
            if (_hasActiveStudy)
            {
                foreach (var lang in _currentStudy.Languages)
                {
                    ComboLanguages.Add(lang);
                }
            }
            else
            {
                ComboLanguages.Add(defaultLang);
            }

            // The selection is always reset to es-ES, even when that language is not among the
            // active study's languages. defaultLang is null if the database has no es-ES row.
            SelectedLanguage = defaultLang;
            RaisePropertyChanged("SelectedLanguage");
        }

        private void LoadDelegates()
        {
            StartCommand = new DelegateCommand(ExecuteStartCommand);
            DisclaimerCommand = new DelegateCommand(ExecuteDisclaimerCommand);
            AdminCommand = new DelegateCommand(ExecuteAdminCommand);
        }

        #region Navegación
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            LoadStudy();
            PopulateCombo();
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
