/*
 * Builds the grid of answer cells for one block of a study's questions, either variable or fixed,
 * and moves answers between that grid and a Survey. LoadStudy lays out the rows and sorts
 * study.Questions by Order in place. LoadSurvey then fills the cell values from an existing survey
 * and depends on that same sorted order, so it must follow LoadStudy for the same study and block.
 * The static methods work on a pair of models, one per block: ValidateSurvey reports cells that
 * are out of range, and SaveSurvey writes the cells through App.Current.DB as a new or overwritten
 * survey.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Welronia.Fpsico.Data;
using Prism.Mvvm;
using WPFSetup.Util;

namespace Welronia.Fpsico.Models
{
    public class AdminManualAnswersModel : BindableBase
    {
        private ObservableCollection<AdminManualAnswersRow> _rows;

        public ObservableCollection<AdminManualAnswersRow> Rows
        {
            get { return _rows; }
            set { SetProperty(ref _rows, value); }
        }

        public AdminManualAnswersModel()
        {
            Rows = new ObservableCollection<AdminManualAnswersRow>();
        }
        
        public void LoadStudy(Study study, bool variable)
        {
            //CREAMOS LA CABECERA CON EL TITULO DEL BLOQUE DE PREGUNTAS (VARIABLES O FIJAS)
            string title;
            if (variable)
            {
                title = "PREGUNTAS VARIABLES";
            }
            else
            {
                title = "PREGUNTAS FIJAS";
            }

            // CREAMOS LA CELDA DE CABECERA UNA VEZ TENGAMOS EL TITULO QUE NECESITAMOS
            AdminManualAnswersRow currentRow = new AdminManualAnswersRow();
            // The header cell has no question: its Value stays null and its RelatedQuestionId
            // stays 0, so the save and validation loops pass over it without effect.
            AdminManualAnswersCell headerCell = new AdminManualAnswersCell() { IsHeader = true, Code = title };
            currentRow.Cells.Add(headerCell);

            // LIMPIAMOS LAS PREGUNTAS DEL ESTUDIO Y RELLENAMOS
            // LAS FILAS DEL MODELO AHORA QUE YA PODEMOS ORDENAR ESTRUCTURAMENTE.

            this.Rows.Clear();
            this.Rows.Add(currentRow);
            // Replaces the study's question list with a copy sorted by Order; LoadSurvey later
            // walks study.Questions in this order to match the cells.
            study.Questions = study.Questions.OrderBy(x => x.Order).ToList();

            foreach (Question question in study.Questions.Where(x => x.IsVariable == variable))
            {
                //EVALUAMOS SI DEBEMOS CREAR UNA NUEVA FILA: LA FILA CON CABECERA ADMITE 11 CELDAS, EL RESTO 14.
                if ((currentRow.Cells[0].IsHeader && currentRow.Cells.Count == 11)
                    || currentRow.Cells.Count == 14)
                {
                    // With 30 questions, the header row takes 10 cells after its title, the next
                    // row 14 and the last row 6.
                    currentRow = new AdminManualAnswersRow();
                    Rows.Add(currentRow);
                }
                //CREAMOS UNA CELDA FINAL PARA CADA PREGUNTA
                currentRow.Cells.Add(new AdminManualAnswersCell()
                {
                    RelatedQuestionId = question.QuestionId,
                    Code = question.Code,
                    MaxValue = question.Answers.Count
                });
            }
        }
        public void LoadSurvey(Study study, bool variable, short? surveyCode)
        {
            // Expects study.Surveys to hold a survey with this code; the first match is used.
            Survey survey = study.Surveys.FirstOrDefault(x => x.Code == surveyCode);

            List<int> loadedQuestions = new List<int>();
            List<int?> loadedValues = new List<int?>();

            foreach (Question question in study.Questions.Where(x => x.IsVariable == variable))
            {
                loadedQuestions.Add(question.QuestionId);
                List<Answer> questionAnswers = question.Answers.ToList();

                //Comprobamos si la encuesta tiene respuesta a esta pregunta
                SurveyAnswer actualAnswer = survey.SurveyAnswers.FirstOrDefault(x => x.QuestionId == question.QuestionId);

                //Si existe comprobamos su indice en la lista de respuestas y añadimos un 1 debido a que los indices comienzan en 0
                if (actualAnswer != null)
                {
                    // If the stored AnswerId is not among the question's answers, Find returns
                    // null, IndexOf gives -1 and the value becomes 0, which Validate flags;
                    // otherwise the third answer gives 3.
                    loadedValues.Add(questionAnswers.IndexOf(questionAnswers.Find(x => x.AnswerId == actualAnswer.AnswerId)) + 1);
                }
                else //En caso de que no exista añadimos un valor nulo (aun no seleccionado)
                {
                    loadedValues.Add(null);
                }
            }

            // The i-th non-header cell, read row by row, receives the i-th loaded value, so the
            // grid must hold exactly the cells LoadStudy built for this block; the question id is
            // also set again from the same list.
            int i = 0;
            foreach (AdminManualAnswersRow row in Rows)
            {
                foreach (AdminManualAnswersCell cell in row.Cells)
                {
                    if (!cell.IsHeader)
                    {
                        cell.Value = loadedValues.ElementAt(i);
                        cell.RelatedQuestionId = loadedQuestions.ElementAt(i);
                        i++;
                    }
                }
            }

        }

        public static void SaveSurvey(Study study, short? code, AdminManualAnswersModel variableAnswersModel, AdminManualAnswersModel fixedAnswersModel)
        {
            // Comprobamos si ya existe una encuesta con el mismo codigo para posteriormente usarlo con la nueva encuesta.
            bool alreadyExists = App.Current.DB.Surveys.Any(x => x.Code == code && code != null && x.StudyId == study.StudyId);

            // A null code never matches, so a survey with a null code is always saved as a new
            // one.
            if (alreadyExists)
            {
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                MessageBoxResult dialogResult = MessageBox.Show((string)Application.Current.FindResource("SurveyIdAlreadyExists"), (string)Application.Current.FindResource("MBoxTitleSave"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                // Answering No leaves the database unchanged.
                if (dialogResult == MessageBoxResult.No)
                {
                    return;
                }
            }

            Survey modelSurvey = CreateSurvey(study, code, alreadyExists);
            // The survey counts as completed only when every question cell in both grids has a
            // value.
            modelSurvey.IsCompleted = variableAnswersModel.GetIsCompleted() && fixedAnswersModel.GetIsCompleted();

            // Header cells and empty cells go through SaveSurveyAnswer but add nothing, because
            // their Value is null.
            foreach (AdminManualAnswersRow row in variableAnswersModel.Rows)
            {
                foreach (AdminManualAnswersCell cell in row.Cells)
                {
                    SaveSurveyAnswer(study, modelSurvey, cell.Value, cell.RelatedQuestionId);
                }
            }

            foreach (AdminManualAnswersRow row in fixedAnswersModel.Rows)
            {
                foreach (AdminManualAnswersCell cell in row.Cells)
                {
                    SaveSurveyAnswer(study, modelSurvey, cell.Value, cell.RelatedQuestionId);
                }
            }

            // An overwritten survey was read from App.Current.DB.Surveys, so only a new one needs
            // to be added before SaveChanges.
            if (!alreadyExists)
            {
                App.Current.DB.Surveys.Add(modelSurvey);
            }

            App.Current.DB.SaveChanges();
        }

        private static Survey CreateSurvey(Study study, short? code, bool alreadyExists)
        {
            Survey modelSurvey;

            if (alreadyExists)
            {
                // This branch runs only when the Any query in SaveSurvey found a match, so this
                // query finds a survey.
                modelSurvey = App.Current.DB.Surveys.FirstOrDefault(x => x.Code == code && x.StudyId == study.StudyId);
                // The old answers of an overwritten survey are removed, loaded or not, and only
                // the answers in the grid are added again.
                App.Current.DB.SurveyAnswers.RemoveRange(App.Current.DB.SurveyAnswers.Where(x => x.SurveyId == modelSurvey.SurveyId));
                modelSurvey.SurveyAnswers = new List<SurveyAnswer>();
            }
            else
            {
                // SurveyDate is set only for a new survey; an overwritten one keeps its earlier
                // date.
                modelSurvey = new Survey()
                {
                    Study = study,
                    StudyId = study.StudyId,
                    Code = code,
                    SurveyDate = DateTime.Now
                };
            }

            return modelSurvey;
        }

        private static void SaveSurveyAnswer(Study study, Survey survey, int? value, int relatedQuestionId)
        {
            // Value is a 1-based position in question.Answers: a value of 3 stores the AnswerId at
            // index 2, which reverses the IndexOf + 1 in LoadSurvey.
            if (value != null)
            {
                Question question = study.Questions.FirstOrDefault(x => x.QuestionId == relatedQuestionId);
                List<Answer> questionAnswers = question.Answers.ToList();
                survey.SurveyAnswers.Add(new SurveyAnswer
                {
                    QuestionId = question.QuestionId,
                    AnswerId = questionAnswers[(int)value - 1].AnswerId
                });
            }
        }

        /// <summary>
        /// Returns the Code of each cell whose value lies outside its question's answers; empty
        /// cells and header cells are not listed.
        /// </summary>
        public static List<string> ValidateSurvey(Study study, AdminManualAnswersModel variableAnswersModel, AdminManualAnswersModel fixedAnswersModel)
        {
            List<string> notFilledQuestions = new List<string>();

            foreach (AdminManualAnswersRow row in variableAnswersModel.Rows)
            {
                foreach (AdminManualAnswersCell cell in row.Cells)
                {
                    string notFilledQuestion = ValidateSurveyAnswer(study, cell);
                    if (!string.IsNullOrEmpty(notFilledQuestion))
                    {
                        notFilledQuestions.Add(notFilledQuestion);
                    }
                }

            }

            foreach (AdminManualAnswersRow row in fixedAnswersModel.Rows)
            {

                foreach (AdminManualAnswersCell cell in row.Cells)
                {
                    string notFilledQuestion = ValidateSurveyAnswer(study, cell);
                    if (!string.IsNullOrEmpty(notFilledQuestion))
                    {
                        notFilledQuestions.Add(notFilledQuestion);
                    }
                }

            }

            return notFilledQuestions;
        }

        private static string ValidateSurveyAnswer(Study study, AdminManualAnswersCell cell)
        {
            if (cell.Value == null)
            {
                return null;
            }

            // The range is checked against the question's current answer count, not against the
            // cell's MaxValue.
            Question question = study.Questions.FirstOrDefault(x => x.QuestionId == cell.RelatedQuestionId);
            List<Answer> questionAnswers = question.Answers.ToList();

            // Se comprueba que la respuesta esta en el rango de posibles respuestas.
            if (cell.Value > questionAnswers.Count || cell.Value <= 0)
            {
                return cell.Code;
            }
            return null;

        }

        /// <summary>
        /// Empties every cell in the grid, header cells included, and leaves the row layout as it
        /// is.
        /// </summary>
        public void ClearValues()
        {
            foreach (AdminManualAnswersRow row in Rows)
            {
                foreach (AdminManualAnswersCell cell in row.Cells)
                {
                    cell.Value = null;
                    // Validate has already cleared the errors for the null value; they are cleared
                    // here once more.
                    cell.propErrors.Clear();
                }
            }
        }

        /// <summary>
        /// Only non-header cells are counted, so a grid with no questions reports true.
        /// </summary>
        public bool GetIsCompleted()
        {
            foreach (var row in Rows)
            {
                if (row.Cells.FirstOrDefault(x => x.Value == null && !x.IsHeader) != null)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
