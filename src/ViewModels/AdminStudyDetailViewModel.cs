/*
 * Creates or edits a study. Load runs on navigation with the StudyId parameter. Null means a new
 * study built in memory on template 1, InDesign, with population 0. Load rebuilds Instructions,
 * one literal for each study language, and VariableQuestions, the variable questions by Order with
 * Spanish texts. Save checks the required fields and, on first save, adds the template content and
 * the study. It then closes other active studies, deletes empty instructions and writes "-" into
 * empty question and answer texts. Last, it saves the shared context and loads the study again by
 * its id.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Welronia.Fpsico.Data;
using Welronia.Fpsico.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace Welronia.Fpsico.ViewModels
{
    /// <summary>
    /// New and edit study. A new study takes the questions, answers and texts of study template 1
    /// when it is first saved; an existing one gets its state, its instructions per language and
    /// its variable questions.
    /// </summary>
    public class AdminStudyDetailViewModel : BindableBase, INavigationAware, IDataErrorInfo
    {
        private readonly RegionManager _regionManager;
        /// <summary>
        /// The es-ES language, read again on each Load. Question and answer texts are edited in it.
        /// </summary>
        private Language _language;

        public AdminStudyDetailViewModel(RegionManager regionManager)
        {
            _regionManager = regionManager;

            SaveCommand = new DelegateCommand(ExecuteSaveCommand);
            BackCommand = new DelegateCommand(ExecuteBackCommand);
            AddQuestionCommand = new DelegateCommand(ExecuteAddQuestionCommand);
            AddAnswerCommand = new DelegateCommand<AdminStudyDetailQuestion>(x => x.AddAnswer());
        }

        public DelegateCommand SaveCommand { get; }
        public DelegateCommand BackCommand { get; }
        public DelegateCommand AddQuestionCommand { get; }
        public DelegateCommand<AdminStudyDetailQuestion> AddAnswerCommand { get; }

        public Study Study { get; private set; }
        /// <summary>
        /// An unsaved study has id 0. After SaveChanges it holds the key the database gave it, so
        /// IsNew turns false.
        /// </summary>
        public bool IsNew => Study.StudyId == 0;
        /// <summary>
        /// Importing and Deleting are left out, so this screen cannot set them.
        /// </summary>
        public StudyState[] States { get; } = { StudyState.InDesign, StudyState.Active, StudyState.Closed };
        public List<Language> TemplateLanguages { get; private set; }
        public Language SelectedLanguage { get; set; }
        public ObservableCollection<Literal> Instructions { get; private set; }
        public ObservableCollection<AdminStudyDetailQuestion> VariableQuestions { get; private set; }

        public string Name
        {
            get { return Study.Name; }
            set { Study.Name = value; }
        }

        public int? Population
        {
            get { return Study.Population; }
            set { Study.Population = value; }
        }

        public string Error => null;

        /// <summary>
        /// Name must have non-blank text and Population a value. ExecuteSaveCommand calls this
        /// indexer too.
        /// </summary>
        public string this[string columnName] =>
            (columnName == nameof(Name) && string.IsNullOrWhiteSpace(Name)) || (columnName == nameof(Population) && Population == null)
                ? (string)Application.Current.FindResource("RequiredField") : null;

        private void Load(int? studyId)
        {
            _language = App.Current.DB.Languages.First(x => x.Code == "es-ES");

            // TemplateLanguages and SelectedLanguage are set only for a new study. A reload after
            // saving keeps the values they already had.
            if (studyId == null)
            {
                var template = App.Current.DB.StudyTemplates.First(x => x.StudyTemplateId == 1);
                Study = new Study { StudyTemplate = template, StudyTemplateId = template.StudyTemplateId, State = StudyState.InDesign, Population = 0 };
                TemplateLanguages = template.Languages.ToList();
                SelectedLanguage = _language;
            }
            else
            {
                Study = App.Current.DB.Studies.First(x => x.StudyId == studyId);
            }

            // GetLiteral adds an empty literal to Study.Literals for any study language that has
            // none, so each language gets an instructions entry.
            Instructions = new ObservableCollection<Literal>(Study.Languages.Select(x => AdminStudyDetailQuestion.GetLiteral(Study.Literals, x)));
            VariableQuestions = new ObservableCollection<AdminStudyDetailQuestion>(Study.Questions.Where(x => x.IsVariable).OrderBy(x => x.Order).Select(x => new AdminStudyDetailQuestion(x, _language)));
            RaisePropertyChanged(string.Empty);
        }

        private void ExecuteAddQuestionCommand()
        {
            // Order follows the count: with 3 variable questions shown, the new one gets 4. It has
            // no code yet, so Save stops until one is typed.
            var question = new Question { IsVariable = true, Order = (short)(VariableQuestions.Count + 1) };
            Study.Questions.Add(question);
            VariableQuestions.Add(new AdminStudyDetailQuestion(question, _language));
        }

        private void ExecuteSaveCommand()
        {
            // Any empty required field, a variable question code included, stops the save without
            // a message.
            if (this[nameof(Name)] != null || this[nameof(Population)] != null || VariableQuestions.Any(x => x[nameof(x.Code)] != null))
            {
                return;
            }

            if (IsNew)
            {
                // Only on first save. The template content and the chosen language are added
                // before the study enters the context, so one SaveChanges inserts them all.
                Study.PopulateQuestionsTemplate();
                Study.AddLanguageTemplate(SelectedLanguage);
                App.Current.DB.Studies.Add(Study);
            }

            // The home screen and the survey take the single active study.
            if (Study.State == StudyState.Active)
            {
                // Only studies with another id are closed. A new study still has id 0, so every
                // other active study is closed.
                foreach (var study in App.Current.DB.Studies.Where(x => x.State == StudyState.Active && x.StudyId != Study.StudyId))
                {
                    study.State = StudyState.Closed;
                }
            }

            // Empty instructions are deleted rather than saved. The next Load adds them back empty
            // through GetLiteral.
            App.Current.DB.Literals.RemoveRange(Instructions.Where(x => string.IsNullOrWhiteSpace(x.LiteralText)).ToList());
            // Question and answer texts are kept instead, and each blank one is stored as "-".
            foreach (var literal in VariableQuestions.SelectMany(x => x.Answers.Concat(new[] { x.Text })).Where(x => string.IsNullOrWhiteSpace(x.LiteralText)))
            {
                literal.LiteralText = "-";
            }

            App.Current.DB.SaveChanges();
            // Reloading rebuilds the collections from the saved study, so the screen shows what
            // was stored, with its new ids.
            Load(Study.StudyId);
        }

        private void ExecuteBackCommand()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _regionManager.RequestNavigate("ContentRegion", "AdminList");
            }
            finally { Mouse.OverrideCursor = null; }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A null StudyId value opens a new study.
            Load((int?)navigationContext.Parameters["StudyId"]);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => false;

        public void OnNavigatedFrom(NavigationContext navigationContext) { }
    }
}
