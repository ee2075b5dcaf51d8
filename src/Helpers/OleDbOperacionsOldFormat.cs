/*
 * Imports surveys from a line-based text format into a study database, in two steps that share
 * static state. checkValidFormat reads the file and fills the question, answer and survey lists.
 * createStudy then writes those lists through BDHelperOleDbImportOldFormat. createStudy must run
 * after checkValidFormat has been called on the file, because it reads the lists and the badFormat
 * flag that call leaves behind. Each line is sorted into a kind by
 * UtilsImportOldFormat.isLineOfTextValid, which also receives haveReadAsterisks and the lists read
 * so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using WPFSetup.Util;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace Welronia.Fpsico.Helpers
{
    public static class OleDbOperacionsOldFormat
    {
        /// <summary>
        /// Parsing state is static and therefore shared by every caller of the class. Each
        /// checkValidFormat call resets all of it before reading.
        /// </summary>
        static bool haveReadAsterisks = false;
        static bool badFormat = false;
        /// <summary>
        /// Holds the answers read since the last question or separator line. They move into
        /// list_VariableAnswers when the next question or separator line arrives.
        /// </summary>
        static List<string> tempAnswerList = new List<string>();
        /// <summary>
        /// Entry i holds the answers that followed question i. It is appended when the next
        /// question or separator line is read.
        /// </summary>
        static List<List<string>> list_VariableAnswers = new List<List<string>>();
        static List<string> list_VariableQuestions = new List<string>();
        static List<string> list_Survey = new List<string>();
        /// <summary>
        /// Returns false at the first line that breaks a rule, or on any exception, and true when
        /// every line passes. In both cases the lists keep whatever was parsed up to that point.
        /// </summary>
        public static bool checkValidFormat(string pathFileName)
        {
            haveReadAsterisks = false;
            badFormat = false;
            tempAnswerList = new List<string>();
            list_VariableAnswers = new List<List<string>>();
            list_VariableQuestions = new List<string>();
            list_Survey = new List<string>();


            try
            {
                using StreamReader streamReader = new StreamReader(pathFileName, Encoding.UTF8, true, 128);
                string line = "";
                while ((line = streamReader.ReadLine()) != null)
                {
                    //check valid line
                    Dictionary<string, string> dictLineValid = UtilsImportOldFormat.isLineOfTextValid(line, haveReadAsterisks, list_VariableQuestions.Count, list_VariableAnswers);
                    // The classifier returns flags as the strings from bool.ToString, which is why
                    // they are compared with true.ToString() and false.ToString(). A line that is
                    // none of the five kinds fails the format.
                    if (dictLineValid[UtilsImportOldFormat.isVariableAnswer] == false.ToString()
                        && dictLineValid[UtilsImportOldFormat.isVariableQuestion] == false.ToString()
                        && dictLineValid[UtilsImportOldFormat.isSeparatorAsterisks] == false.ToString()
                        && dictLineValid[UtilsImportOldFormat.isSurvey] == false.ToString()
                        && dictLineValid[UtilsImportOldFormat.isBlankLine] == false.ToString())
                    {
                        badFormat = true;
                    }

                    if (dictLineValid[UtilsImportOldFormat.isVariableAnswer] == true.ToString())//check if is a correct response
                    {
                        // Substring(1) drops the first character of the trimmed line and keeps the
                        // answer text. An answer line that comes before any question fails.
                        tempAnswerList.Add(line.Trim().Substring(1));

                        //checkWithoutQuestionAndAnswers
                        if (list_VariableQuestions == null || list_VariableQuestions.Count() == 0)
                        {
                            badFormat = true;
                        }
                    }
                    else
                    {
                        if (dictLineValid[UtilsImportOldFormat.isVariableQuestion] == true.ToString())//item which contains name of the variable
                        {

                            string question = "";
                            // Everything after the first '.' becomes the question text, joined
                            // without the dots. For example, "3.Age.group" splits into "3", "Age"
                            // and "group" and gives "Agegroup".
                            string[] arrayQuestion = line.Trim().Split('.');

                            for (int i = 1; i < arrayQuestion.Length; i++)
                            {
                                question += arrayQuestion[i];
                            }

                            list_VariableQuestions.Add(question.Trim());
                        }
                        else//if its not any other item
                        {
                            if (dictLineValid[UtilsImportOldFormat.isSeparatorAsterisks] == true.ToString())//is an asterisk separator symbol
                            {
                                haveReadAsterisks = true;
                            }
                            else
                            {
                                if (dictLineValid[UtilsImportOldFormat.isSurvey] == true.ToString())
                                {
                                    list_Survey.Add(line.Trim());
                                }
                            }
                        }
                    }


                    // Question lines and separator lines both close the answer group of the
                    // previous question.
                    if (dictLineValid[UtilsImportOldFormat.isVariableQuestion] == true.ToString() || dictLineValid[UtilsImportOldFormat.isSeparatorAsterisks] == true.ToString())
                    {
                        //add question to Question List and Answer List
                        if (tempAnswerList != null && tempAnswerList.Count() > 0 && list_VariableQuestions != null && list_VariableQuestions.Count() > 0)
                        {
                            // When this runs for a new question line, the question list already
                            // includes the new question, but tempAnswerList still holds the
                            // previous question's answers. The group therefore lands at the
                            // previous question's index.
                            list_VariableAnswers.Add(tempAnswerList);
                            tempAnswerList = new List<string>();
                        }
                        else
                        {
                            //failed add new question without answers. Need a separator ****.
                            if (tempAnswerList != null && tempAnswerList.Count() == 0 && list_VariableQuestions != null && list_VariableQuestions.Count() > 1)
                            {
                                // Reached when a question or separator follows a question that
                                // gathered no answers. Count() > 1 spares the very first question,
                                // which has no earlier group.
                                badFormat = true;
                            }
                        }
                    }


                    // Checked after every line, so reading stops at the first fault.
                    if (badFormat)
                        return false;
                }
                return true;
            }
            catch (Exception)
            {
                // Any exception, including a flag key missing from the classifier result, reports
                // the file as invalid instead of propagating.
                return false;
            }
        }

        /// <summary>
        /// Builds the study from the lists filled by checkValidFormat. Does nothing if the last
        /// check failed or the connection cannot open; any exception reaches the caller, and the
        /// connection is closed either way.
        /// </summary>
        public static void createStudy(string destConnectionString)
        {
            try
            {
                bool openedDestConnection = BDHelperOleDbImportOldFormat.openConnection(destConnectionString);
                if (!badFormat && openedDestConnection)
                {
                    var idStudy = BDHelperOleDbImportOldFormat.InsertStudyFromOldFormat(list_Survey.Count(), 1);

                    BDHelperOleDbImportOldFormat.InsertStudyLanguage(idStudy, 1);
                    // From how it is used below: idQuestionList holds the fixed question ids, and
                    // idAnswerList holds, for each of those questions, its answer ids joined by
                    // '_'. Both lists are in the order that the survey's fixed digits follow.
                    Dictionary<string, List<string>> fixedIds = BDHelperOleDbImportOldFormat.AddFixedQuestionsAndAnswersToStudy(idStudy, 1);
                    BDHelperOleDbImportOldFormat.getQuestionsTemplatesByStudyTemplateFromBDDestination(1);

                    // The variable questions and their answers are created once for the study,
                    // and each survey's answers point at them.
                    List<int> idVariableQuestions = new List<int>();
                    List<List<int>> idVariableAnswers = new List<List<int>>();
                    for (int i = 0; i < list_VariableQuestions.Count(); i++)
                    {
                        // Variable questions are numbered from 1 in file order.
                        int idTempQuestion = BDHelperOleDbImportOldFormat.InsertQuestion(idStudy, i + 1, 1, true);
                        BDHelperOleDbImportOldFormat.InsertLiteral(list_VariableQuestions.ElementAt(i).Trim(), idStudy, QuestionId: idTempQuestion);
                        idVariableQuestions.Add(idTempQuestion);
                        idVariableAnswers.Add(new List<int>());
                        for (int y = 0; y < list_VariableAnswers.ElementAt(i).Count(); y++)
                        {
                            int idAnswer = BDHelperOleDbImportOldFormat.InsertAnswer(idTempQuestion, 0);
                            BDHelperOleDbImportOldFormat.InsertLiteral(list_VariableAnswers.ElementAt(i).ElementAt(y), idStudy, AnswerId: idAnswer);
                            idVariableAnswers[i].Add(idAnswer);
                        }
                    }

                    for (int x = 0; x < list_Survey.Count; x++)
                    {

                        // Each survey line is split on ','. Field 2, without quotes, holds one
                        // digit per fixed question, and field 1 holds one digit per variable
                        // question. For example, x,"21","312" gives variable digits "21" and fixed
                        // digits "312". A line with fewer than three fields throws, and the
                        // exception reaches the caller.
                        string strFixedAnswers = list_Survey.ElementAt(x).Split(new[] { ',' })[2].Replace("\"", "").Trim();
                        string strVariableAnswers = list_Survey.ElementAt(x).Split(new[] { ',' })[1].Replace("\"", "").Trim();



                        // Surveys are numbered from 1 in file order.
                        int idTempSurvey = BDHelperOleDbImportOldFormat.InsertSurvey(idStudy, x + 1);

                        //Survey fixed values
                        for (int i = 0; i < strFixedAnswers.Count(); i++)
                        {
                            // Character i of the fixed digits belongs to the i-th fixed question
                            // id, so every answer is a single digit and each survey can select at
                            // most nine answers per question.
                            int idQuestion = int.Parse(fixedIds[BDHelperOleDbImportOldFormat.idQuestionList].ElementAt(i));
                            List<string> list_Answers = fixedIds[BDHelperOleDbImportOldFormat.idAnswerList].ElementAt(i).Split('_').ToList();
                            //PREGUNTAS FIJAS
                            for (int y = 0; y < list_Answers.Count(); y++)
                            {
                                // Digits are 1-based answer positions: a digit 3 selects the
                                // answer at index 2.
                                if (int.Parse(strFixedAnswers[i].ToString()) - 1 == y)
                                {
                                   
                                    int idAnswer = int.Parse(list_Answers.ElementAt(y));
                                    BDHelperOleDbImportOldFormat.InsertSurveyAnswer(idStudy, idTempSurvey, idQuestion, idAnswer);
                                }
                            }

                        }

                        //Survey variable values

                        for (int i = 0; i < list_VariableQuestions.Count(); i++)
                        {
                            for (int y = 0; y < idVariableAnswers[i].Count(); y++)
                            {
                                // The 1-based digit rule also applies here. With digits "21", the
                                // first variable question gets its second answer and the second
                                // question gets its first. A digit of 0, or one above the answer
                                // count, matches no y and stores nothing. A non-digit character
                                // makes int.Parse throw.
                                if (int.Parse(strVariableAnswers[i].ToString()) - 1 == y)
                                {
                                    BDHelperOleDbImportOldFormat.InsertSurveyAnswer(idStudy, idTempSurvey, idVariableQuestions[i], idVariableAnswers[i][y]);
                                       

                                }
                            }
                        }
                    }

                    // Centres the next message box on the main window, then shows the success
                    // message using texts from the application resources.
                    MessageBoxHelper.PrepToCenterMessageBoxOnForm(Application.Current.MainWindow);
                    MessageBox.Show((string)Application.Current.FindResource("ImportedData"), (string)Application.Current.FindResource("MBoxTitleFinishedProcess"), MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);


                }
            }
            finally
            {
                BDHelperOleDbImportOldFormat.closeConnection();
            }
        }
    }
}
