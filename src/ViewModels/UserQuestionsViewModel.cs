/*
 * Runs the questionnaire a user fills in for the first active study. It loads the study's variable
 * and templated questions, shows them page by page, keeps the chosen answers on a Survey held in
 * memory, and saves that survey once the user moves past the last page. When there are variable
 * questions, page 0 shows all of them; templated questions follow, three per page, from page 1, so
 * _firstPage is either 0 or 1. Next moves forward only when every question on the current page has
 * an answer, and Previous on the first page becomes a cancel prompt. OnNavigatedTo sets everything
 * up on each arrival, in an order that the later steps depend on.
 */
using Welronia.Fpsico.Data;
using Welronia.Fpsico.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using WPFSetup.Util;

namespace Welronia.Fpsico.ViewModels
{
    public class UserQuestionsViewModel : BindableBase, INavigationAware
    {
        #region [VARIABLES PRIVADAS]

        private readonly RegionManager _regionManager;
        private List<Question> _paginatedQuestions;
        private FpsicoModel _database;
        private Survey _userSurvey;
        private int _currentPage;
        private int _firstPage;
        private bool _hasError;
        private int _progressBarValue;
        /// <summary>
        /// The number of templated questions per page; the page of variable questions ignores it.
        /// </summary>
        private readonly int _questionsPerPage = 3;

        #endregion

        #region [CONSTRUCTORES Y METODOS]

        public UserQuestionsViewModel(RegionManager regionManager)
        {
            _regionManager = regionManager;
            // Uses its own FpsicoModel instance, not App.Current.DB, both to load the questions
            // and to save the finished survey.
            _database = new FpsicoModel();
        }

        #endregion

        #region [PROPIEDADES]

        public List<Question> SurveyQuestions { get; set; }
        public List<Question> SurveyVariableQuestions { get; set; }
        public List<Question> SurveyTemplatedQuestions { get; set; }
        public Language SelectedLanguage
        {
            get
            {
                return App.Current.CurrentLanguage;
            }
        }
        public int TotalPages
        {
            get
            {
                // The variable questions, if any, fill one page and the templated ones one page for
                // each _questionsPerPage, the last one maybe short: 10 templated questions give 4.
                return (SurveyVariableQuestions.Count > 0 ? 1 : 0) + (SurveyTemplatedQuestions.Count + _questionsPerPage - 1) / _questionsPerPage;
            }
        }

        public bool IsFirstPage
        {
            get
            {
                return CurrentPage == _firstPage;
            }
        }

        public bool IsLastPage
        {
            get
            {
                // SurveyQuestions lists the variable questions before the templated ones, so this
                // is true on the page holding the last templated question, or on the variable page
                // when there are no templated questions.
                return SurveyQuestions.Last().QuestionId == PaginatedQuestions.Last().QuestionId;
            }
        }

        public string NextButtonText
        {
            get
            {
                return IsLastPage ? (string)Application.Current.FindResource("Finalize") : (string)Application.Current.FindResource("Next");
            }
        }
        public string PreviousButtonText
        {
            get
            {
                return IsFirstPage ? (string)Application.Current.FindResource("Cancel") : (string) Application.Current.FindResource("Aback");
            }
        }

        /// <summary>
        /// Reads and writes the answers of _userSurvey, so it works only after InitializeSurveyData
        /// has created that survey.
        /// </summary>
        public ICollection<SurveyAnswer> UserAnswers
        {
            get { return _userSurvey.SurveyAnswers; }
            set { _userSurvey.SurveyAnswers = value; }
        }

        public int CurrentPage
        {
            get { return _currentPage; }
            set { _currentPage = value; }
        }

        public List<Question> PaginatedQuestions
        {
            get { return _paginatedQuestions; }
            set
            {
                _paginatedQuestions = value;
                RaisePropertyChanged("PaginatedQuestions");
            }
        }

        public DelegateCommand PreviousCommand { get; set; }

        public DelegateCommand NextCommand { get; set; }

        public DelegateCommand FinalizeCommand { get; set; }

        public DelegateCommand CancelCommand { get; set; }

        public DelegateCommand<object> AnswerCommand { get; private set; }

        public bool HasError
        {
            get { return _hasError; }
            set
            {
                _hasError = value;
                RaisePropertyChanged("HasError");
            }
        }

        public int ProgressBarValue
        {
            get { return _progressBarValue; }
            set
            {
                _progressBarValue = value;
                RaisePropertyChanged("ProgressBarValue");
            }
        }

        #endregion

        #region [METODOS PRIVADOS]

        /// <summary>
        /// Responde a la pregunta.
        /// </summary>
        /// <param name="param"></param>
        private void ExecuteAnswerCommand(object param)
        {
            // Each question keeps at most one answer: choosing again replaces the earlier answer.
            Answer answer = param as Answer;

            if (UserAnswers.Any(x => x.QuestionId == answer.QuestionId))
            {
                SurveyAnswer oldAnswer = UserAnswers.Single(x => x.QuestionId == answer.QuestionId);
                UserAnswers.Remove(oldAnswer);
            }
            else
            {
                // The bar counts answered questions: it rises on the first answer to a question
                // and not when that answer is changed, so answering one question twice leaves it
                // at 1.
                ProgressBarValue++;
            }

            UserAnswers.Add(new SurveyAnswer()
            {
                Answer = answer,
                AnswerId = answer.AnswerId,
                Question = answer.Question,
                QuestionId = answer.QuestionId,
                Survey = _userSurvey,
                SurveyId = _userSurvey.SurveyId
            });
        }

        private void ExecutePreviousCommand()
        {
            // Going back clears the missing-answer warning.
            HasError = false;
            if (IsFirstPage)
            {
                // On the first page, Previous goes to the cancel prompt, which asks whether to
                // leave the survey.
                CancelCommand.Execute();
            }
            else
            {
                CurrentPage--;
                UpdatePage();
            }
        }

        private void ExecuteNextCommand()
        {
            // While any question on the page is unanswered, the page stays as it is and HasError
            // is set.
            if (!HasEmptyAnswers())
            {
                if (IsLastPage)
                {
                    FinalizeCommand.Execute();
                }
                else
                {
                    CurrentPage++;
                    UpdatePage();
                }
            }
        }

        private void ExecuteFinalizeCommand()
        {
            // This is the only place the survey is stored; leaving through cancel discards the
            // answers.
            _userSurvey.SurveyDate = DateTime.Now;
            _database.Surveys.Add(_userSurvey);
            _database.SaveChanges();
            _regionManager.RequestNavigate("ContentRegion", "UserThanks");
        }

        private void ExecuteCancelCommand()
        {
            MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
            if (MessageBox.Show((string)Application.Current.FindResource("CancelSurvey"), (string)Application.Current.FindResource("MBoxTitleInformation"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                _regionManager.RequestNavigate("ContentRegion", "UserHome");
            }
        }

        private void UpdatePage()
        {
            // The first page shows every variable question at once, however many there are.
            if (IsFirstPage && SurveyVariableQuestions.Count > 0)
            {
                PaginatedQuestions = SurveyVariableQuestions;
            }
            else
            {
                // Page p covers templated indexes 3p-3 to 3p-1, so page 2 gives 3, 4 and 5;
                // indexes past the end are skipped, so the last page may be short.
                int offset = _questionsPerPage * CurrentPage - _questionsPerPage;
                // The list is built directly in the field, so its change notification is raised
                // once below, after the list is filled.
                _paginatedQuestions = new List<Question>();

                for (; offset < (_questionsPerPage * CurrentPage); offset++)
                {
                    if (offset < SurveyTemplatedQuestions.Count)
                    {
                        _paginatedQuestions.Add(SurveyTemplatedQuestions[offset]);
                    }
                }
            }

            RaisePropertyChanged("PaginatedQuestions");
            // The button texts depend on the page, so they are refreshed along with it.
            RaisePropertyChanged("NextButtonText");
            RaisePropertyChanged("PreviousButtonText");
        }

        private void InitializeSurveyData()
        {
            // The survey is created only when an active study exists; the first active study the
            // query returns is used.
            if(_database.Studies.Any(x => x.State == StudyState.Active))
            {
                Study study = _database.Studies.Where(x => x.State == StudyState.Active).FirstOrDefault();
                // The survey is marked complete from the start, since it can only be saved after
                // passing Next on each page.
                _userSurvey = new Survey
                {
                    Study = study,
                    StudyId = study.StudyId,
                    IsCompleted = true,
                    SurveyAnswers = new List<SurveyAnswer>()
                };
            }
        }

        private void LoadRelatedQuestions()
        {
            SurveyQuestions = new List<Question>();
            // Both lists are sorted by Order, and SurveyQuestions joins them with the variable
            // questions first, which is the order IsLastPage relies on.
            SurveyVariableQuestions =
                _database.Questions.Where(
                    x => x.StudyId == _userSurvey.StudyId && x.IsVariable == true).OrderBy(x => x.Order).ToList();
            SurveyTemplatedQuestions =
                _database.Questions.Where(
                    x => x.StudyId == _userSurvey.StudyId && x.IsVariable == false).OrderBy(x => x.Order).ToList();

            SurveyQuestions.AddRange(SurveyVariableQuestions);
            SurveyQuestions.AddRange(SurveyTemplatedQuestions);

            foreach (Question question in SurveyQuestions)
            {
                // The answers are sorted by AnswerId so that each question shows its options in a
                // fixed order.
                question.Answers = question.Answers.OrderBy(x => x.AnswerId).ToList();
            }
        }

        /// <summary>
        /// Comprueba si existen preguntas sin respuesta.
        /// </summary>
        /// <returns></returns>
        private bool HasEmptyAnswers()
        {
            foreach (Question questionDisplayed in this.PaginatedQuestions)
            {
                // Only the questions on the current page are checked.
                if (!UserAnswers.Any(x => x.QuestionId == questionDisplayed.QuestionId))
                {
                    HasError = true;
                    return HasError;
                }
            }

            HasError = false;
            return false;
        }

        private void InitializeDelegates()
        {
            NextCommand = new DelegateCommand(ExecuteNextCommand);
            PreviousCommand = new DelegateCommand(ExecutePreviousCommand);
            FinalizeCommand = new DelegateCommand(ExecuteFinalizeCommand);
            CancelCommand = new DelegateCommand(ExecuteCancelCommand);
            AnswerCommand = new DelegateCommand<object>(ExecuteAnswerCommand);
        }

        #endregion

        #region [INavigationAware]

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Each arrival rebuilds the commands, the survey and the question lists;
            // LoadRelatedQuestions needs the StudyId of the survey made just before it, and
            // UpdatePage needs CurrentPage.
            InitializeDelegates();
            InitializeSurveyData();
            LoadRelatedQuestions();
            // Starting at page 0 only when there are variable questions keeps page 1 as the first
            // templated page in both cases.
            if (SurveyVariableQuestions.Count > 0)
            {
                CurrentPage = _firstPage = 0;
            }
            else
            {
                CurrentPage = _firstPage = 1;
            }
            UpdatePage();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning false makes Prism create a new view and view model for each navigation to
            // this view, so no answers carry over from an earlier visit.
            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion
    }
}
