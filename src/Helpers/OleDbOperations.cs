/*
 * Copies, inspects, imports, deletes and builds survey studies stored in OLE DB databases, working
 * across the Study, StudyLanguage, Literal, Question, Answer, Survey and SurveyAnswer tables and
 * their template tables. DuplicateStudy copies a whole study tree into another database, remapping
 * every identity key as it inserts. ImportStudy adds a source study's surveys to an existing
 * destination study, mapping answers either through template ids or through question codes and
 * answer positions; CheckStudy compares the shape of the two studies. DeleteStudy removes a
 * study's rows children-first. The template helpers build a new study:
 * InsertQuestionsFromQuestionTemplates must run before InsertAnswers and InsertQuestionLiterals,
 * because both join on Question, and InsertAnswers must run before InsertAnswersLiterals, because
 * that method joins on Answer. Progress is pushed to IProgressProperties with synchronous
 * Dispatcher.Invoke calls at Send priority.
 */
using Welronia.Fpsico.Data;
using Welronia.Fpsico.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Welronia.Fpsico.Helpers
{
    /// <summary>
    /// Stateless helpers. Every method opens and disposes its own connections, except
    /// UpdateStudyPopulationAndState, which runs on an already open connection supplied by the
    /// caller.
    /// </summary>
    public static class OleDbOperations
    {
        public static void DuplicateStudy(int sourceStudyId, string sourceConnectionString, string destConnectionString, bool includeSurveys, bool allowModifyDest, IProgressProperties progressProperties)
        {
            // Shared by all five steps and reset to 0 at the start of each one. The lambdas
            // capture the variable itself, so each ++progressCounter on the UI thread advances the
            // same counter that the step reset.
            int progressCounter;

            // Invoke blocks until the UI thread has applied the values, so the progress object is
            // updated in step with the copy. The first step copies a single row, so the bar is
            // indeterminate until step 2 switches it off.
            Application.Current.Dispatcher.Invoke(() =>
            {
                progressProperties.IsIndeterminated = true;
                progressProperties.ShowProgress = true;
                progressProperties.ProgressMessage = "Paso 1 de 5: Copiando la estructura del estudio ...";
            }, DispatcherPriority.Send);

            // The source and destination use separate connections, so source readers can stay open
            // while inserts run on the destination.
            using (OleDbConnection sourceConnection = new OleDbConnection(sourceConnectionString))
            {
                sourceConnection.Open();

                using (OleDbConnection destConnection = new OleDbConnection(destConnectionString))
                {
                    destConnection.Open();

                    // Get the last ID inserted
                    OleDbCommand cmdGetLastId = new OleDbCommand("SELECT @@Identity", destConnection);

                    //Insert study data
                    StudyState oldState;
                    // destStudyId receives the new identity of the copied Study row and is used as
                    // the StudyId of every child row below. oldPopulation and oldState are kept
                    // for the final update after all rows are copied.
                    int destStudyId, oldPopulation;
                    using (OleDbCommand study = new OleDbCommand(String.Format("SELECT Name, StudyTemplateId, Population, State, Description FROM Study WHERE StudyId = {0}", sourceStudyId), sourceConnection))
                    {
                        using (OleDbCommand query = new OleDbCommand("INSERT INTO Study (Name, StudyTemplateId, Population, State, Description) VALUES (?, ?, ?, ?, ?)", destConnection))
                        {
                            // Read's result is not checked. If no Study row has sourceStudyId, the
                            // column access below throws before anything is inserted.
                            OleDbDataReader studyReader = study.ExecuteReader();
                            studyReader.Read();
                            oldState = (StudyState)studyReader["State"];

                            var name = (string)studyReader["Name"];
                            // The copy is inserted as Importing whatever the source state is; the
                            // state computed from oldState is written only after every child row
                            // exists.
                            StudyState newState = StudyState.Importing;

                            if (allowModifyDest)
                            {
                                // The " (Copia)" suffix is appended only when the caller allows
                                // the destination to be modified. For example, "Study A" is
                                // inserted as "Study A (Copia)".
                                name = name + " (Copia)";
                            }

                            // OleDb binds '?' markers by position and ignores the names, so these
                            // five AddWithValue calls must stay in the column order of the INSERT
                            // text.
                            query.Parameters.AddWithValue("@Name", name);
                            query.Parameters.AddWithValue("@StudyTemplateId", studyReader["StudyTemplateId"]);
                            // The value goes through ToString before Int32.Parse. A DBNull
                            // Population becomes an empty string, and Parse then throws a
                            // FormatException.
                            oldPopulation = Int32.Parse(studyReader["Population"].ToString());
                            query.Parameters.AddWithValue("@Population", studyReader["Population"]);
                            query.Parameters.AddWithValue("@State", newState);
                            query.Parameters.AddWithValue("@Description", studyReader["Description"]);
                            // The @@Identity read right after this statement returns the last
                            // identity generated on destConnection. No other insert may run on
                            // this connection between the two calls.
                            query.ExecuteNonQuery();

                            // Retrieve the inserted ID
                            destStudyId = (int)cmdGetLastId.ExecuteScalar();

                            studyReader.Close();
                        }
                    }

                    // Step 2 copies the study's language links, rewriting only StudyId; LanguageId
                    // values are kept as they are.
                    using (OleDbCommand source = new OleDbCommand(String.Format("SELECT LanguageId FROM StudyLanguage WHERE StudyId = {0}", sourceStudyId), sourceConnection))
                    {
                        // The count only sizes the progress bar. ExecuteScalar runs inside the
                        // Invoke lambda, so the query executes on the UI thread while this thread
                        // waits; the using block keeps the command alive until Invoke returns.
                        using (OleDbCommand sourceCount = new OleDbCommand(String.Format("SELECT Count(*) FROM StudyLanguage WHERE StudyId = {0}", sourceStudyId), sourceConnection))
                        {
                            progressCounter = 0;
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // From here on the bar is determinate, running from 0 to the row
                                // count of each step.
                                progressProperties.IsIndeterminated = false;
                                progressProperties.StartingValue = progressCounter;
                                progressProperties.EndValue = (int)sourceCount.ExecuteScalar();
                                progressProperties.ProgressMessage = "Paso 2 de 5: Copiando los idiomas del estudio ...";
                            }, DispatcherPriority.Send);
                        }
                        // The parameter objects are created once per step and only their Value
                        // changes per row. This one prepared shape serves every insert of the
                        // loop.
                        using (OleDbCommand query = new OleDbCommand("INSERT INTO StudyLanguage (StudyId, LanguageId) VALUES (?, ?)", destConnection))
                        {
                            var studyId = new OleDbParameter("@StudyId", OleDbType.Integer);
                            query.Parameters.Add(studyId);
                            var languageId = new OleDbParameter("@LanguageId", OleDbType.SmallInt);
                            query.Parameters.Add(languageId);

                            OleDbDataReader sourceReader = source.ExecuteReader();
                            while (sourceReader.Read())
                            {
                                // This is the point where the foreign key is remapped: every
                                // copied language row points at the new study.
                                studyId.Value = destStudyId;
                                languageId.Value = sourceReader["LanguageId"];
                                query.ExecuteNonQuery();
                                // The increment happens inside the lambda, on the UI thread.
                                // Because Invoke is synchronous, no two increments overlap.
                                Application.Current.Dispatcher.Invoke(() =>
                                    progressProperties.StartingValue = ++progressCounter,
                                    DispatcherPriority.Send);
                            }

                            sourceReader.Close();
                        }
                    }

                    // Insert strings
                    using (OleDbCommand source = new OleDbCommand(String.Format("SELECT LanguageId, LiteralText FROM Literal WHERE StudyId = {0}", sourceStudyId), sourceConnection))
                    {
                        // Step 3 copies the Literal rows attached to the study itself through
                        // StudyId. Question and answer literals use other key columns and are
                        // copied in step 5.
                        using (OleDbCommand sourceCount = new OleDbCommand(String.Format("SELECT Count(*) FROM Literal WHERE StudyId = {0}", sourceStudyId), sourceConnection))
                        {
                            progressCounter = 0;
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                progressProperties.StartingValue = progressCounter;
                                progressProperties.EndValue = (int)sourceCount.ExecuteScalar();
                                progressProperties.ProgressMessage = "Paso 3 de 5: Copiando textos del estudio ...";
                            }, DispatcherPriority.Send);
                        }

                        // Parameter order LanguageId, LiteralText, StudyId matches the column
                        // list; this INSERT leaves the QuestionId and AnswerId columns out.
                        using (OleDbCommand query = new OleDbCommand("INSERT INTO Literal (LanguageId, LiteralText, StudyId) VALUES (?, ?, ?)", destConnection))
                        {
                            var languageId = new OleDbParameter("@LanguageId", OleDbType.SmallInt);
                            query.Parameters.Add(languageId);
                            var literalText = new OleDbParameter("@LiteralText", OleDbType.VarChar);
                            query.Parameters.Add(literalText);
                            var studyId = new OleDbParameter("@StudyId", OleDbType.Integer);
                            query.Parameters.Add(studyId);
                            OleDbDataReader sourceReader = source.ExecuteReader();
                            while (sourceReader.Read())
                            {
                                languageId.Value = sourceReader["LanguageId"];
                                literalText.Value = sourceReader["LiteralText"];
                                studyId.Value = destStudyId;
                                query.ExecuteNonQuery();
                                Application.Current.Dispatcher.Invoke(() =>
                                    progressProperties.StartingValue = ++progressCounter,
                                    DispatcherPriority.Send);
                            }

                            sourceReader.Close();
                        }
                    }

                    // Mapping of the SurveyId for the new study and insert surveys (if any)
                    var surveyDictionary = new Dictionary<int, int>();
                    // surveyDictionary maps each source SurveyId to its new destination SurveyId.
                    // It stays empty when surveys are skipped, and step 5 reads it only under the
                    // same includeSurveys flag.
                    if (includeSurveys)
                    {
                        using (OleDbCommand source = new OleDbCommand(String.Format("SELECT SurveyId, Code, SurveyDate, IsCompleted FROM Survey WHERE StudyId = {0}", sourceStudyId), sourceConnection))
                        {
                            // Step 4 copies each survey of the study and records its new identity
                            // for use by the SurveyAnswer rows in step 5.
                            using (OleDbCommand sourceCount = new OleDbCommand(String.Format("SELECT Count(*) FROM Survey WHERE StudyId = {0}", sourceStudyId), sourceConnection))
                            {
                                progressCounter = 0;
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    progressProperties.StartingValue = progressCounter;
                                    progressProperties.EndValue = (int)sourceCount.ExecuteScalar();
                                    progressProperties.ProgressMessage = "Paso 4 de 5: Copiando encuestas  ...";
                                }, DispatcherPriority.Send);
                            }

                            using (OleDbCommand query = new OleDbCommand("INSERT INTO Survey (Code, SurveyDate, StudyId, IsCompleted) VALUES (?, ?, ?, ?)", destConnection))
                            {
                                // Survey Code is bound as SmallInt here, while Question Code is
                                // bound as VarChar in step 5.
                                var code = new OleDbParameter("@Code", OleDbType.SmallInt);
                                query.Parameters.Add(code);
                                var surveyDate = new OleDbParameter("@SurveyDate", OleDbType.Date);
                                query.Parameters.Add(surveyDate);
                                var studyId = new OleDbParameter("@StudyId", OleDbType.Integer);
                                query.Parameters.Add(studyId);
                                var isCompleted = new OleDbParameter("@IsCompleted", OleDbType.Boolean);
                                query.Parameters.Add(isCompleted);
                                OleDbDataReader sourceReader = source.ExecuteReader();
                                while (sourceReader.Read())
                                {
                                    code.Value = sourceReader["Code"];
                                    surveyDate.Value = sourceReader["SurveyDate"];
                                    studyId.Value = destStudyId;
                                    isCompleted.Value = sourceReader["IsCompleted"];
                                    query.ExecuteNonQuery();

                                    // The identity must be read right after the survey insert,
                                    // before the next row is inserted on destConnection.
                                    var newSurveyId = (int)cmdGetLastId.ExecuteScalar();
                                    // For example, if source survey 17 is inserted as 203, the
                                    // entry 17 -> 203 lets step 5 point copied SurveyAnswer rows
                                    // at survey 203. A repeated source SurveyId would make Add
                                    // throw.
                                    surveyDictionary.Add((int)sourceReader["SurveyId"], newSurveyId);
                                    Application.Current.Dispatcher.Invoke(() =>
                                        progressProperties.StartingValue = ++progressCounter,
                                        DispatcherPriority.Send);
                                }

                                sourceReader.Close();
                            }
                        }
                    }

                    //Insert questions, answers with its literals and answer for the surveys (if any)
                    using (OleDbCommand source = new OleDbCommand(String.Format("SELECT QuestionId, Code, [Order], FactorId, IsVariable, QuestionTemplateId FROM Question WHERE StudyId = {0}", sourceStudyId), sourceConnection))
                    {
                        // Step 5 walks the questions one by one and nests the copying of their
                        // children. Each new QuestionId and AnswerId is therefore known before the
                        // rows that reference it are inserted.
                        using (OleDbCommand sourceCount = new OleDbCommand(String.Format("SELECT Count(*) FROM Question WHERE StudyId = {0}", sourceStudyId), sourceConnection))
                        {
                            progressCounter = 0;
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                progressProperties.StartingValue = progressCounter;
                                progressProperties.EndValue = (int)sourceCount.ExecuteScalar();
                                progressProperties.ProgressMessage = "Paso 5 de 5: Actualizando respuestas (por pregunta) ...";
                            }, DispatcherPriority.Send);
                        }
                        // [Order] is bracketed because ORDER is an SQL keyword; the same applies
                        // in the SELECT above.
                        using (OleDbCommand questionQuery = new OleDbCommand("INSERT INTO Question (Code, [Order], StudyId, FactorId, IsVariable, QuestionTemplateId) VALUES (?, ?, ?, ?, ?, ?)", destConnection))
                        {
                            var code = new OleDbParameter("@Code", OleDbType.VarChar);
                            questionQuery.Parameters.Add(code);
                            var order = new OleDbParameter("@Order", OleDbType.SmallInt);
                            questionQuery.Parameters.Add(order);
                            var studyId = new OleDbParameter("@StudyId", OleDbType.Integer);
                            questionQuery.Parameters.Add(studyId);
                            var factorId = new OleDbParameter("@FactorId", OleDbType.SmallInt);
                            questionQuery.Parameters.Add(factorId);
                            var isVariable = new OleDbParameter("@IsVariable", OleDbType.Boolean);
                            questionQuery.Parameters.Add(isVariable);
                            var questionTemplateId = new OleDbParameter("@QuestionTemplateId", OleDbType.Integer);
                            questionQuery.Parameters.Add(questionTemplateId);

                            // The outer reader stays open on sourceConnection while the nested
                            // literal, answer and survey-answer commands also read from
                            // sourceConnection.
                            OleDbDataReader sourceReader = source.ExecuteReader();
                            while (sourceReader.Read())
                            {
                                code.Value = sourceReader["Code"];
                                order.Value = sourceReader["Order"];
                                studyId.Value = destStudyId;
                                factorId.Value = sourceReader["FactorId"];
                                isVariable.Value = sourceReader["IsVariable"];
                                questionTemplateId.Value = sourceReader["QuestionTemplateId"];
                                questionQuery.ExecuteNonQuery();

                                // oldQuestionId selects the question's children in the source
                                // database; newQuestionId is written into those children in the
                                // destination.
                                var oldQuestionId = (int)sourceReader["QuestionId"];
                                var newQuestionId = (int)cmdGetLastId.ExecuteScalar();

                                // Insert question literals 
                                using (OleDbCommand questionLiteralsSource = new OleDbCommand(String.Format("SELECT LanguageId, LiteralText FROM Literal WHERE QuestionId = {0}", oldQuestionId), sourceConnection))
                                {
                                    using (OleDbCommand destQuery = new OleDbCommand("INSERT INTO Literal (LanguageId, LiteralText, QuestionId) VALUES (?, ?, ?)", destConnection))
                                    {
                                        var languageId = new OleDbParameter("@LanguageId", OleDbType.SmallInt);
                                        destQuery.Parameters.Add(languageId);
                                        var literalText = new OleDbParameter("@LiteralText", OleDbType.VarChar);
                                        destQuery.Parameters.Add(literalText);
                                        var questionId = new OleDbParameter("@QuestionId", OleDbType.Integer);
                                        destQuery.Parameters.Add(questionId);

                                        // Question literals are found by the old QuestionId and
                                        // inserted with the new one. The text and language are
                                        // copied unchanged.
                                        OleDbDataReader questionLiteralsReader = questionLiteralsSource.ExecuteReader();
                                        while (questionLiteralsReader.Read())
                                        {
                                            languageId.Value = questionLiteralsReader["LanguageId"];
                                            literalText.Value = questionLiteralsReader["LiteralText"];
                                            questionId.Value = newQuestionId;
                                            destQuery.ExecuteNonQuery();
                                        }

                                        questionLiteralsReader.Close();
                                    }
                                }

                                // Insert answers 
                                using (OleDbCommand answersSource = new OleDbCommand(String.Format("SELECT AnswerId, Weight, AnswerTemplateId FROM Answer WHERE QuestionId = {0}", oldQuestionId), sourceConnection))
                                {
                                    // Each answer is inserted under the new question, keeping its
                                    // Weight and AnswerTemplateId. Its new identity is then read
                                    // for the answer's own literals and survey answers.
                                    using (OleDbCommand destQuery = new OleDbCommand("INSERT INTO Answer (Weight, QuestionId, AnswerTemplateId) VALUES (?, ?, ?)", destConnection))
                                    {
                                        var weight = new OleDbParameter("@Weight", OleDbType.SmallInt);
                                        destQuery.Parameters.Add(weight);
                                        var questionId = new OleDbParameter("@QuestionId", OleDbType.Integer);
                                        destQuery.Parameters.Add(questionId);
                                        var answerTemplateId = new OleDbParameter("@AnswerTemplateId", OleDbType.Integer);
                                        destQuery.Parameters.Add(answerTemplateId);

                                        OleDbDataReader answersReader = answersSource.ExecuteReader();
                                        while (answersReader.Read())
                                        {
                                            weight.Value = answersReader["Weight"];
                                            questionId.Value = newQuestionId;
                                            answerTemplateId.Value = answersReader["AnswerTemplateId"];
                                            destQuery.ExecuteNonQuery();

                                            // The answer identity is read immediately after the
                                            // Answer insert, before the literal inserts below,
                                            // which would replace @@Identity on this connection.
                                            var oldAnswerId = (int)answersReader["AnswerId"];
                                            var newAnswerId = (int)cmdGetLastId.ExecuteScalar();

                                            // Insert answers literals 
                                            using (OleDbCommand answerLiteralsSource = new OleDbCommand(String.Format("SELECT LanguageId, LiteralText FROM Literal WHERE AnswerId = {0}", oldAnswerId), sourceConnection))
                                            {
                                                using (OleDbCommand answerLiteralsQuery = new OleDbCommand("INSERT INTO Literal (LanguageId, LiteralText, AnswerId) VALUES (?, ?, ?)", destConnection))
                                                {
                                                    var languageId = new OleDbParameter("@LanguageId", OleDbType.SmallInt);
                                                    answerLiteralsQuery.Parameters.Add(languageId);
                                                    var literalText = new OleDbParameter("@LiteralText", OleDbType.VarChar);
                                                    answerLiteralsQuery.Parameters.Add(literalText);
                                                    var answerId = new OleDbParameter("@AnswerId", OleDbType.Integer);
                                                    answerLiteralsQuery.Parameters.Add(answerId);

                                                    // Answer literals are keyed by the old AnswerId and
                                                    // inserted with newAnswerId.
                                                    OleDbDataReader answerLiteralsReader = answerLiteralsSource.ExecuteReader();
                                                    while (answerLiteralsReader.Read())
                                                    {
                                                        languageId.Value = answerLiteralsReader["LanguageId"];
                                                        literalText.Value = answerLiteralsReader["LiteralText"];
                                                        answerId.Value = newAnswerId;
                                                        answerLiteralsQuery.ExecuteNonQuery();
                                                    }

                                                    answerLiteralsReader.Close();
                                                }
                                            }

                                            // Insert survey answer 
                                            if (includeSurveys)
                                            {
                                                // Survey answers are copied per answer. Each row
                                                // gets the new question and answer ids, and its
                                                // survey id is translated through surveyDictionary.
                                                using (OleDbCommand surveyAnswersSource = new OleDbCommand(String.Format("SELECT SurveyId FROM SurveyAnswer WHERE AnswerId = {0}", oldAnswerId), sourceConnection))
                                                {
                                                    using (OleDbCommand surveyAnswersQuery = new OleDbCommand("INSERT INTO SurveyAnswer (SurveyId, QuestionId, AnswerId) VALUES (?, ?, ?)", destConnection))
                                                    {
                                                        var surveyId = new OleDbParameter("@SurveyId", OleDbType.Integer);
                                                        surveyAnswersQuery.Parameters.Add(surveyId);
                                                        var surveyAnswerQuestionId = new OleDbParameter("@QuestionId", OleDbType.Integer);
                                                        surveyAnswersQuery.Parameters.Add(surveyAnswerQuestionId);
                                                        var answerId = new OleDbParameter("@AnswerId", OleDbType.Integer);
                                                        surveyAnswersQuery.Parameters.Add(answerId);

                                                        OleDbDataReader surveyAnswersReader = surveyAnswersSource.ExecuteReader();
                                                        while (surveyAnswersReader.Read())
                                                        {
                                                            // A SurveyAnswer that references a survey not copied
                                                            // in step 4 has no dictionary entry, and the lookup
                                                            // throws KeyNotFoundException.
                                                            surveyId.Value = surveyDictionary[(int)surveyAnswersReader["SurveyId"]];
                                                            surveyAnswerQuestionId.Value = newQuestionId;
                                                            answerId.Value = newAnswerId;
                                                            surveyAnswersQuery.ExecuteNonQuery();
                                                        }
                                                        surveyAnswersReader.Close();
                                                    }
                                                }
                                            }
                                        }
                                        answersReader.Close();
                                    }
                                }

                                // Progress advances once per question, after all of that
                                // question's nested rows are written.
                                Application.Current.Dispatcher.Invoke(() =>
                                progressProperties.StartingValue = ++progressCounter,
                                DispatcherPriority.Send);
                            }
                            sourceReader.Close();

                            // "Finalizado" is shown before the final state and population update
                            // runs.
                            Application.Current.Dispatcher.Invoke(() =>
                                progressProperties.ProgressMessage = "Finalizado",
                                DispatcherPriority.Send);
                        }
                    }

                    // Update the destination's study population and state
                    if (allowModifyDest)
                    {
                        // With allowModifyDest the copy always ends as InDesign, whatever the
                        // source state was.
                        oldState = StudyState.InDesign; // We need to be able to modify the study and its surveys
                    }
                    else if  (oldState == StudyState.Active) // If the state i active set it to Already Closed
                    {
                        // Otherwise an Active source becomes Closed in the copy and every other
                        // state is kept. For example, Active becomes Closed, while InDesign stays
                        // InDesign.
                        oldState = StudyState.Closed;
                    }

                    // The source population is carried over only when the surveys were copied;
                    // without surveys the copy's population is 0.
                    if (includeSurveys)
                    {
                        UpdateStudyPopulationAndState(destConnection ,destStudyId, oldPopulation, oldState);
                    }
                    else
                    {
                        UpdateStudyPopulationAndState(destConnection, destStudyId, 0, oldState);
                    }

                    destConnection.Close();
                }
                sourceConnection.Close();
            }
        }

        /// <summary>
        /// Reads the StudyId, Name and State of every row in Study, with no filter, in the order
        /// the provider returns them. A DBNull Name or State makes the cast throw.
        /// </summary>
        public static ObservableCollection<BasicStudy> GetBasicStudies(string sourceConnectionString)
        {
            var result = new ObservableCollection<BasicStudy>();

            using (OleDbConnection sourceConnection = new OleDbConnection(sourceConnectionString))
            {
                sourceConnection.Open();
                using (OleDbCommand source = new OleDbCommand("SELECT StudyId, Name, State FROM Study", sourceConnection))
                {
                    var sourceReader = source.ExecuteReader();

                    while (sourceReader.Read())
                    {
                        result.Add(
                            new BasicStudy()
                            {
                                StudyId = (int)sourceReader["StudyId"],
                                Name = (string)sourceReader["Name"],
                                State = (StudyState)sourceReader["State"]
                            });
                    }

                    sourceReader.Close();
                }

                sourceConnection.Close();
            }

            return result;
        }

        /// <summary>
        /// Check the consistence of the both studies to be used in the import operation. Returns true if the
        /// studies have the same number of questions and their type of the questions match itself
        /// </summary>
        /// <param name="sourceStudyId">Source study ID</param>
        /// <param name="destStudyId">Destination study ID</param>
        /// <param name="sourceConnectionString">OleDb source connection string</param>
        /// <param name="destConnectionString">OleDb destination connection string</param>
        public static bool CheckStudy(int sourceStudyId, int destStudyId, string sourceConnectionString, string destConnectionString)
        {
            // Besides equal question totals, the code also requires equal StudyTemplateId values.
            // For variable questions only, taken in [Order], it compares each source/destination
            // pair by Code and by answer count. It returns false at the first mismatch and true
            // only if every check passes.
            using (var sourceConnection = new OleDbConnection(sourceConnectionString))
            {
                sourceConnection.Open();

                using (var destConnection = new OleDbConnection(destConnectionString))
                {
                    destConnection.Open();

                    // Check the StudyTemplateId (both must match)
                    using (var sourceStudyCmd = new OleDbCommand($"SELECT StudyTemplateId FROM Study WHERE StudyId = {sourceStudyId}", sourceConnection))
                    {
                        using (var destStudyCmd = new OleDbCommand($"SELECT StudyTemplateId FROM Study WHERE StudyId = {destStudyId}", destConnection))
                        {
                            // The 'as int?' conversion yields null for a missing row or a DBNull
                            // value. Two nulls compare equal, so two studies without a template
                            // pass this check.
                            var sourceStudyTempIdResult = sourceStudyCmd.ExecuteScalar() as int?;
                            var destStudyTempIdResult = destStudyCmd.ExecuteScalar() as int?;

                            if (sourceStudyTempIdResult != destStudyTempIdResult)
                            {
                                return false;
                            }
                        }
                    }

                    // Check total questions (variable and not variable)
                    using (var sourceCount = new OleDbCommand($"SELECT COUNT(*) FROM Question WHERE StudyId = {sourceStudyId}", sourceConnection))
                    {
                        using (var destCount = new OleDbCommand($"SELECT COUNT(*) FROM Question WHERE StudyId = {destStudyId}", destConnection))
                        {
                            // COUNT(*) includes both variable and non-variable questions. For
                            // example, 20 against 21 returns false here.
                            var sourceQuestions = (int)sourceCount.ExecuteScalar();
                            var destQuestions = (int)destCount.ExecuteScalar();

                            if (sourceQuestions != destQuestions)
                            {
                                return false;
                            }
                        }
                    }

                    // Check the type of question (Only variable questions)
                    using (var sourceQuestions = new OleDbCommand($"SELECT QuestionId, Code FROM Question WHERE StudyId = {sourceStudyId} AND IsVariable = True ORDER BY [Order]", sourceConnection))
                    {
                        // Both readers are ordered by [Order] so that the i-th variable question
                        // of one study is paired with the i-th of the other.
                        using (var destQuestions = new OleDbCommand($"SELECT QuestionId, Code FROM Question WHERE StudyId = {destStudyId} AND IsVariable = True ORDER BY [Order]", destConnection))
                        {
                            var sourceQuestionsReader = sourceQuestions.ExecuteReader();
                            var destQuestionsReader = destQuestions.ExecuteReader();

                            // The loop is driven by the source reader. It fails when the
                            // destination runs out first and stops when the source runs out,
                            // without reading any further destination rows.
                            while (sourceQuestionsReader.Read())
                            {
                                if (!destQuestionsReader.Read())
                                {
                                    return false;
                                }

                                // Codes must match exactly, compared as .NET strings. A DBNull
                                // Code makes the cast throw.
                                if ((string)sourceQuestionsReader["Code"] != (string)destQuestionsReader["Code"])
                                {
                                    return false;
                                }

                                int sourceQuestionId = (int)sourceQuestionsReader["QuestionId"];
                                int destQuestionId = (int)destQuestionsReader["QuestionId"];

                                // Check number of answers of each question
                                using (var sourceCount = new OleDbCommand($"SELECT COUNT(*) FROM Answer WHERE QuestionId = {sourceQuestionId}", sourceConnection))
                                {
                                    // Each paired question must have the same number of answers.
                                    // ImportStudy later pairs these answers by position.
                                    using (var destCount = new OleDbCommand($"SELECT COUNT(*) FROM Answer WHERE QuestionId = {destQuestionId}", destConnection))
                                    {
                                        var sourceAnswers = (int)sourceCount.ExecuteScalar();
                                        var destAnswers = (int)destCount.ExecuteScalar();

                                        if (sourceAnswers != destAnswers)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }

                            sourceQuestionsReader.Close();
                            destQuestionsReader.Close();
                        }
                    }

                    destConnection.Close();
                }

                sourceConnection.Close();
            }

            return true;
        }

        /// <summary>
        /// Adds the source study's surveys to the existing destination study destStudyId. It works
        /// in passes, each reading the source surveys after the last one fully imported. When a
        /// pass throws, the survey in progress is removed from the destination and a new pass
        /// starts, unless that pass finished no survey, in which case the exception is rethrown.
        /// Answers to non-variable questions are mapped through their template ids; answers to
        /// variable questions are mapped by question Code and answer position.
        /// </summary>
        public static async Task ImportStudy(int sourceStudyId, int destStudyId, string sourceConnectionString, string destConnectionString, IProgressProperties progressProperties)
        {
            OleDbConnection sourceConnection = new OleDbConnection(destConnectionString);
            OleDbConnection destConnection = new OleDbConnection(destConnectionString);

            // The destination is opened here only to read the highest SurveyId before the import;
            // the connection is closed again right after.
            destConnection.Open();

            // The highest SurveyId in the destination before the import
            OleDbCommand cmdGetLastId = new OleDbCommand("SELECT max(SurveyId) from Survey", destConnection);
            // The bound used when a retry cleans up partial work. Rows already present in the
            // destination are never deleted. An empty Survey gives a null max(), which counts as 0.
            object lastId = cmdGetLastId.ExecuteScalar();
            // For example, if the destination's largest SurveyId is 150, destLastId is 150, and a
            // cleanup never deletes surveys 1 to 150.
            long destLastId = lastId == DBNull.Value ? 0 : long.Parse(lastId.ToString());

            destConnection.Close();

            // lastDestIdWorking and lastSourceIdWorking advance only after a survey and all its
            // answers are written. Starting at -1 makes the first pass select every source survey
            // of the study.
            long lastDestIdWorking = destLastId;
            long lastSourceIdWorking = -1;
            bool finished = false;
            // Loops until one pass completes without an exception. Any failure triggers cleanup
            // and a new attempt from the last finished survey; a pass that fails before finishing
            // a survey ends the import with its exception, so a failure that keeps recurring
            // reaches the caller.
            while (!finished)
            {
                // This snapshot lets the catch block tell whether the failing pass finished at
                // least one survey.
                long passStartSourceId = lastSourceIdWorking;
                try
                {
                    // Each pass opens fresh connections, and the finally block closes them again.
                    sourceConnection = new OleDbConnection(sourceConnectionString);
                    sourceConnection.Open();
                    destConnection = new OleDbConnection(destConnectionString);
                    destConnection.Open();

                    // Sacar lista de preguntas/respuestas
                    var templateQA = new Dictionary<long, int[]>();
                    // Builds templateQA from the destination study. The key combines
                    // QuestionTemplateId * 1000000 + AnswerTemplateId, and the value is
                    // [QuestionId, AnswerId]. For example, question template 12 with answer
                    // template 345 gives key 12000345. The indexer assigns, so a repeated key
                    // keeps the last row read.
                    using (OleDbCommand templateQACommand = new OleDbCommand($"SELECT QuestionTemplate.QuestionTemplateId, AnswerTemplate.AnswerTemplateId, Question.QuestionId, Answer.AnswerId FROM((QuestionTemplate    INNER JOIN AnswerTemplate ON QuestionTemplate.QuestionTemplateId = AnswerTemplate.QuestionTemplateId)    INNER JOIN Question ON QuestionTemplate.QuestionTemplateId = Question.QuestionTemplateId)    INNER JOIN Answer ON(Question.QuestionId = Answer.QuestionId) AND (AnswerTemplate.AnswerTemplateId = Answer.AnswerTemplateId) WHERE (((Question.StudyId)={destStudyId})) ORDER BY  Question.QuestionId, Answer.AnswerId", destConnection))
                    {
                        OleDbDataReader templateQAReader = templateQACommand.ExecuteReader();
                        while (templateQAReader.Read())
                        {
                            // This formula must stay identical to the one used for source answers
                            // further down, or the lookups will miss.
                            long templateKey = (int)templateQAReader["QuestionTemplateId"] * 1000000 + (int)templateQAReader["AnswerTemplateId"];
                            templateQA[templateKey] = new int[] { (int)templateQAReader["QuestionId"], (int)templateQAReader["AnswerId"] };
                        }
                    }

                    // Get the last ID inserted
                    OleDbCommand cmdGetLastSurveyId = new OleDbCommand("SELECT @@Identity", destConnection);
                    // Ordering by SurveyId keeps lastSourceIdWorking a valid resume point. For
                    // example, if survey 42 fails after 41 completed, the next pass selects
                    // SurveyId > 41.
                    using (OleDbCommand source = new OleDbCommand(String.Format("SELECT SurveyId, Code, SurveyDate, IsCompleted FROM Survey WHERE StudyId = {0} and SurveyId > {1} ORDER BY SurveyId", sourceStudyId, lastSourceIdWorking), sourceConnection))
                    {
                        using (OleDbCommand query = new OleDbCommand("INSERT INTO Survey (Code, SurveyDate, StudyId, IsCompleted) VALUES (?, ?, ?, ?)", destConnection))
                        {
                            var code = new OleDbParameter("@Code", OleDbType.SmallInt);
                            query.Parameters.Add(code);
                            var surveyDate = new OleDbParameter("@SurveyDate", OleDbType.Date);
                            query.Parameters.Add(surveyDate);
                            var studyId = new OleDbParameter("@StudyId", OleDbType.Integer);
                            query.Parameters.Add(studyId);
                            var isCompleted = new OleDbParameter("@IsCompleted", OleDbType.SmallInt);
                            query.Parameters.Add(isCompleted);
                            OleDbDataReader sourceReader = source.ExecuteReader();

                            int count;
                            // count is the study's total number of surveys, not only those left in
                            // this pass. It sizes the bar, while StartingValue keeps climbing
                            // across passes.
                            using (OleDbCommand cmd = new OleDbCommand($"SELECT count(SurveyId) FROM Survey WHERE StudyId = {sourceStudyId};", sourceConnection))
                            {
                                 count = (int)cmd.ExecuteScalar();
                            }

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                progressProperties.ProgressMessage = "Importando registros:";
                                progressProperties.EndValue = count;
                                progressProperties.ShowProgress = true;
                            }, DispatcherPriority.Send);

                            while (sourceReader.Read())
                            {
                                code.Value = sourceReader["Code"];
                                surveyDate.Value = sourceReader["SurveyDate"];
                                studyId.Value = destStudyId;
                                isCompleted.Value = sourceReader["IsCompleted"];
                                query.ExecuteNonQuery();

                                // Retrieve the inserted ID
                                var newDestSurveyId = (int)cmdGetLastSurveyId.ExecuteScalar();

                                // The source SurveyId selects this survey's answers in the two
                                // queries below.
                                var oldSourceSurveyId = (int)sourceReader["SurveyId"];

                                // Non-variable answers are looked up by their question and answer
                                // template ids and translated through templateQA into the
                                // destination's question and answer ids.
                                using (OleDbCommand sourceSurveyAnswersForTemplate = new OleDbCommand($"SELECT QuestionTemplateId, AnswerTemplateId FROM (SurveyAnswer INNER JOIN Question ON SurveyAnswer.QuestionId = Question.QuestionId) INNER JOIN Answer ON SurveyAnswer.QuestionId = Answer.QuestionId AND SurveyAnswer.AnswerId = Answer.AnswerId WHERE SurveyId = {oldSourceSurveyId} AND IsVariable = False", sourceConnection))
                                {
                                    using (OleDbCommand surveyAnswersQueryForTemplate = new OleDbCommand("INSERT INTO SurveyAnswer (SurveyId, QuestionId, AnswerId) VALUES (?, ?, ?)", destConnection))
                                    {
                                        var newSurveyIdValue = new OleDbParameter("@SurveyId", OleDbType.Integer);
                                        surveyAnswersQueryForTemplate.Parameters.Add(newSurveyIdValue);
                                        var newQuestionIdValue = new OleDbParameter("@QuestionId", OleDbType.Integer);
                                        surveyAnswersQueryForTemplate.Parameters.Add(newQuestionIdValue);
                                        var newAnswerIdValue = new OleDbParameter("@AnswerId", OleDbType.Integer);
                                        surveyAnswersQueryForTemplate.Parameters.Add(newAnswerIdValue);

                                        OleDbDataReader sourceSurveyAnswersForTemplateReader = sourceSurveyAnswersForTemplate.ExecuteReader();
                                        while (sourceSurveyAnswersForTemplateReader.Read())
                                        {
                                            long templateKey = (int)sourceSurveyAnswersForTemplateReader["QuestionTemplateId"] * 1000000 + (int)sourceSurveyAnswersForTemplateReader["AnswerTemplateId"];
                                            newSurveyIdValue.Value = newDestSurveyId;
                                            // Index 0 holds the destination QuestionId and index 1
                                            // the AnswerId. A key missing from templateQA throws
                                            // KeyNotFoundException, which sends the pass to the
                                            // catch block.
                                            newQuestionIdValue.Value = templateQA[templateKey][0];
                                            newAnswerIdValue.Value = templateQA[templateKey][1];
                                            surveyAnswersQueryForTemplate.ExecuteNonQuery();
                                        }
                                        sourceSurveyAnswersForTemplateReader.Close();
                                    }
                                }


                                // Get answers of the not template base question of that survey
                                using (OleDbCommand sourceSurveyAnswersForNotTemplate = new OleDbCommand($"SELECT SurveyAnswer.QuestionId, Code, AnswerId FROM SurveyAnswer INNER JOIN Question ON SurveyAnswer.QuestionId = Question.QuestionId WHERE SurveyId = {oldSourceSurveyId} AND IsVariable = True", sourceConnection))
                                {
                                    // Variable answers have no template mapping. The destination
                                    // question is found by Code within destStudyId, and the answer
                                    // by its position among that question's answers.
                                    using (OleDbCommand surveyAnswersQueryForNotTemplate = new OleDbCommand("INSERT INTO SurveyAnswer (SurveyId, QuestionId, AnswerId) VALUES (?, ?, ?)", destConnection))
                                    {
                                        var newSurveyIdValue = new OleDbParameter("@SurveyId", OleDbType.Integer);
                                        surveyAnswersQueryForNotTemplate.Parameters.Add(newSurveyIdValue);
                                        var newQuestionIdValue = new OleDbParameter("@QuestionId", OleDbType.Integer);
                                        surveyAnswersQueryForNotTemplate.Parameters.Add(newQuestionIdValue);
                                        var newAnswerIdValue = new OleDbParameter("@AnswerId", OleDbType.Integer);
                                        surveyAnswersQueryForNotTemplate.Parameters.Add(newAnswerIdValue);
                                        OleDbDataReader sourceSurveyAnswersForNotTemplateReader = sourceSurveyAnswersForNotTemplate.ExecuteReader();

                                        while (sourceSurveyAnswersForNotTemplateReader.Read())
                                        {
                                            // Get Questionid
                                            int destQuestionId;
                                            // If no destination question has this Code,
                                            // ExecuteScalar returns null and the int cast throws,
                                            // which ends the pass in the catch block.
                                            using (OleDbCommand getQuestionId = new OleDbCommand("SELECT QuestionId FROM Question WHERE StudyId = ? AND Code = ?", destConnection))
                                            {
                                                getQuestionId.Parameters.AddWithValue("@StudyId", destStudyId);
                                                getQuestionId.Parameters.AddWithValue("@Code", sourceSurveyAnswersForNotTemplateReader["Code"]);
                                                destQuestionId = (int)getQuestionId.ExecuteScalar();
                                            }

                                            // Get AnswerId (position is key)
                                            int destAnswerId = 0;
                                            // Both answer lists are read in AnswerId order and
                                            // advanced in lockstep. The destination answer at the
                                            // same position as the chosen source answer is taken.
                                            // For example, source 501, 502, 503 with 502 chosen
                                            // and destination 900, 901, 902 gives 901. If the
                                            // chosen id is never met, destAnswerId stays 0 and 0
                                            // is inserted.
                                            using (OleDbCommand overrideAnswersOfQuestionSource = new OleDbCommand($"SELECT AnswerId FROM Answer WHERE QuestionId = {sourceSurveyAnswersForNotTemplateReader["QuestionId"]} ORDER BY AnswerId", sourceConnection))
                                            {

                                                using (OleDbCommand overrideAnswersOfQuestionDest = new OleDbCommand($"SELECT AnswerId FROM Answer WHERE QuestionId = {destQuestionId} ORDER BY AnswerId", destConnection))
                                                {
                                                    OleDbDataReader overrideAnswersOfQuestionSourceReader = overrideAnswersOfQuestionSource.ExecuteReader();
                                                    OleDbDataReader overrideAnswersOfQuestionDestReader = overrideAnswersOfQuestionDest.ExecuteReader();
                                                    while (overrideAnswersOfQuestionSourceReader.Read())
                                                    {
                                                        // The result of Read is not checked. If the
                                                        // destination has fewer answers, the column access
                                                        // on the exhausted reader throws.
                                                        overrideAnswersOfQuestionDestReader.Read();
                                                        if ((int)overrideAnswersOfQuestionSourceReader["AnswerId"] == (int)sourceSurveyAnswersForNotTemplateReader["AnswerId"])
                                                        {
                                                            destAnswerId = (int)overrideAnswersOfQuestionDestReader["AnswerId"];
                                                        }
                                                    }

                                                }
                                            }

                                            newSurveyIdValue.Value = newDestSurveyId;
                                            newQuestionIdValue.Value = destQuestionId;
                                            newAnswerIdValue.Value = destAnswerId;
                                            surveyAnswersQueryForNotTemplate.ExecuteNonQuery();
                                        }
                                        sourceSurveyAnswersForNotTemplateReader.Close();
                                    }
                                }

                                // Both bounds move only after the survey and every answer row are
                                // written, so a later failure removes only surveys beyond this
                                // one.
                                lastSourceIdWorking = oldSourceSurveyId;
                                lastDestIdWorking = newDestSurveyId;
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    progressProperties.EndValue = count;
                                    // StartingValue is incremented on the UI thread and never
                                    // reset here, so after a retry it continues from where the
                                    // failed pass left it.
                                    progressProperties.StartingValue++;
                                }, DispatcherPriority.Send);
                            }


                            sourceReader.Close();
                        }
                    }
                    // Reached only when every remaining source survey was imported; this ends the
                    // while loop.
                    finished = true;
                }
                catch (Exception)
                {
                    // The old destination connection may be in any state after the failure, so it
                    // is closed and a new one is opened for the cleanup.
                    if (destConnection.State == ConnectionState.Open)
                    {
                        destConnection.Close();                      
                    }
                    destConnection = new OleDbConnection(destConnectionString);
                    destConnection.Open();
                    // Deletes Survey rows above the last completed one. For example, with
                    // lastDestIdWorking 230, a half-written survey 231 is removed. If this
                    // statement throws, that exception leaves the method after the finally block
                    // runs.
                    new OleDbCommand($"delete * from Survey where Surveyid > {lastDestIdWorking}", destConnection).ExecuteNonQuery();
                    // No survey finished during this pass, so retrying would repeat the same work.
                    // 'throw;' rethrows the original exception with its stack intact.
                    if (lastSourceIdWorking == passStartSourceId)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs after every pass, whether it succeeded, was retried or rethrew, so no
                    // connection stays open between passes.
                    if (sourceConnection.State == ConnectionState.Open)
                    {
                        sourceConnection.Close();
                    }

                    if (destConnection.State == ConnectionState.Open)
                    {
                        destConnection.Close();
                    }
                }
            }

        }
        /// <summary>
        /// Removes a study and all its rows on a single connection. progressProperties is optional;
        /// when it is null no UI update is made. The study is first set to Deleting with population
        /// 0, then rows are deleted children before parents. No transaction is used, so a failure
        /// midway leaves the Study row marked Deleting with some children already gone.
        /// </summary>
        public static void DeleteStudy(int sourceStudyId, string sourceConnectionString, IProgressProperties progressProperties = null)
        {
            if (progressProperties != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    progressProperties.IsIndeterminated = true;
                    progressProperties.ShowProgress = true;
                    progressProperties.ProgressMessage = "Borrando estudio ...";
                }, DispatcherPriority.Send);
            }
            using (OleDbConnection sourceConnection = new OleDbConnection(sourceConnectionString))
            {
                sourceConnection.Open();

                // The state change runs before any delete, so a study whose deletion stops partway
                // is left with state Deleting.
                UpdateStudyPopulationAndState(sourceConnection, sourceStudyId , 0, StudyState.Deleting);

                // 'DELETE Table.* FROM' is the Access/Jet form of DELETE. The study's language
                // links and its study-level literals go first.
                using (OleDbCommand source = new OleDbCommand($"DELETE StudyLanguage.* FROM StudyLanguage WHERE StudyId = {sourceStudyId}", sourceConnection))
                {
                    source.ExecuteNonQuery();
                }

                using (OleDbCommand source = new OleDbCommand($"DELETE Literal.* FROM Literal WHERE StudyId = {sourceStudyId}", sourceConnection))
                {
                    source.ExecuteNonQuery();
                }

                // Question and answer literals are found through Question and Answer rows. These
                // two statements must run before Answer and Question are deleted, or their EXISTS
                // subqueries match nothing.
                using (OleDbCommand source = new OleDbCommand($"DELETE Literal.* FROM Literal WHERE EXISTS(SELECT 1 FROM Question WHERE Question.QuestionId = Literal.QuestionId AND Question.StudyId = {sourceStudyId})", sourceConnection))
                {
                    source.ExecuteNonQuery();
                }

                using (OleDbCommand source = new OleDbCommand($"DELETE Literal.* FROM Literal WHERE EXISTS(SELECT 1 FROM Question INNER JOIN Answer ON Question.QuestionId = Answer.QuestionId WHERE Answer.AnswerId = Literal.AnswerId AND Question.StudyId = {sourceStudyId})", sourceConnection))
                {
                    source.ExecuteNonQuery();
                }

                // Survey answers are matched through their AnswerId belonging to one of the
                // study's questions. This statement must also precede the Answer and Question
                // deletes.
                using (OleDbCommand source = new OleDbCommand($"DELETE SurveyAnswer.* FROM SurveyAnswer WHERE EXISTS(SELECT 1 FROM Question INNER JOIN Answer ON Answer.QuestionId = Question.QuestionId WHERE Answer.AnswerId = SurveyAnswer.AnswerId AND Question.StudyId = {sourceStudyId})", sourceConnection))
                {
                    source.ExecuteNonQuery();
                }

                using (OleDbCommand source = new OleDbCommand($"DELETE Answer.* FROM Answer WHERE EXISTS(SELECT 1 FROM Question WHERE Question.QuestionId = Answer.QuestionId AND Question.StudyId = {sourceStudyId})", sourceConnection))
                {
                    source.ExecuteNonQuery();
                }

                using (OleDbCommand source = new OleDbCommand($"DELETE Question.* FROM Question WHERE Question.StudyId = {sourceStudyId}", sourceConnection))
                {
                    source.ExecuteNonQuery();
                }

                // Surveys are deleted after their SurveyAnswer rows, and the Study row comes last,
                // once nothing else refers to it.
                using (OleDbCommand source = new OleDbCommand($"DELETE Survey.* FROM Survey WHERE Survey.StudyId = {sourceStudyId}", sourceConnection))
                {
                    source.ExecuteNonQuery();
                }

                using (OleDbCommand source = new OleDbCommand($"DELETE Study.* FROM Study WHERE Study.StudyId = {sourceStudyId}", sourceConnection))
                {
                    source.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reads the question templates of one study template. Columns are read by ordinal from
        /// SELECT *: 0 as the id, 1 as Code, 2 as Order and 4 as FactorId. This depends on the
        /// table's column order, and column 3 is not read.
        /// </summary>
        public static List<QuestionTemplate> GetQuestionTemplates(int? studyTemplateId, string destConnectionString)
        {
            List<QuestionTemplate> result = new List<QuestionTemplate>();

            using (OleDbConnection destConnection = new OleDbConnection(destConnectionString))
            {
                destConnection.Open();
                using (OleDbCommand dest = new OleDbCommand($"SELECT * FROM QuestionTemplate WHERE QuestionTemplate.StudyTemplateId = {studyTemplateId}", destConnection))
                {
                    var destReader = dest.ExecuteReader();

                    while (destReader.Read())
                    {
                        var qt = new QuestionTemplate();
                        int questionTemplateId = destReader.GetInt32(0);
                        string code = destReader.GetString(1);
                        short order = destReader.GetInt16(2);
                        // A null FactorId column becomes a null short?, which
                        // InsertQuestionsFromQuestionTemplates turns back into DBNull.
                        short? factorId = destReader.IsDBNull(4) ? (short?)null : destReader.GetInt16(4);

                        qt.QuestionTemplateId = questionTemplateId;
                        qt.Code = code;
                        qt.Order = order;
                        // StudyTemplateId is copied from the argument rather than read from the
                        // row.
                        qt.StudyTemplateId = studyTemplateId;
                        qt.FactorId = factorId;
                        result.Add(qt);
                    }
                    destReader.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts one Question per template into studyId, all with IsVariable false. That is the
        /// kind of question ImportStudy maps through templateQA. Calling it twice inserts every
        /// question twice.
        /// </summary>
        public static void InsertQuestionsFromQuestionTemplates(List<QuestionTemplate> questionTemplates, int studyId, string destConnectionString)
        {
            using (OleDbConnection destConnection = new OleDbConnection(destConnectionString))
            {
                destConnection.Open();
                foreach (var qt in questionTemplates)
                {
                    using (OleDbCommand dest = new OleDbCommand("INSERT INTO Question (Code, [Order], StudyId, FactorId, IsVariable, QuestionTemplateId) VALUES (?, ?, ?, ?, ?, ?)", destConnection))
                    {
                        var code = new OleDbParameter("@Code", OleDbType.VarChar);
                        dest.Parameters.Add(code);
                        var order = new OleDbParameter("@Order", OleDbType.SmallInt);
                        dest.Parameters.Add(order);
                        var sId = new OleDbParameter("@StudyId", OleDbType.Integer);
                        dest.Parameters.Add(sId);
                        var factorId = new OleDbParameter("@FactorId", OleDbType.SmallInt);
                        dest.Parameters.Add(factorId);
                        var isVariable = new OleDbParameter("@IsVariable", OleDbType.Boolean);
                        dest.Parameters.Add(isVariable);
                        var qTemplateId = new OleDbParameter("@QuestionTemplateId", OleDbType.Integer);
                        dest.Parameters.Add(qTemplateId);

                        code.Value = qt.Code;
                        order.Value = qt.Order;
                        sId.Value = studyId;
                        // A null Value is not sent as a database NULL, so a missing FactorId is
                        // written as DBNull.Value.
                        if(qt.FactorId != null)
                        {
                            factorId.Value = qt.FactorId;
                        }else
                        {
                            factorId.Value = DBNull.Value;
                        }
                        isVariable.Value = false; 
                        qTemplateId.Value = qt.QuestionTemplateId;
                        dest.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// For every question of studyId that has a QuestionTemplateId, inserts one Answer per
        /// AnswerTemplate of that template, keeping the template's Weight. For example, 3 template
        /// questions with 4 answer templates each give 12 answers. The questions must already
        /// exist; running it twice duplicates the answers.
        /// </summary>
        public static void InsertAnswers(int studyId, string destConnectionString)
        {
            using (OleDbConnection destConnection = new OleDbConnection(destConnectionString))
            {
                destConnection.Open();
                
                using (OleDbCommand insertAnswersQuery = new OleDbCommand("INSERT INTO Answer (Weight, QuestionId, AnswerTemplateId) VALUES (?, ?, ?)", destConnection))
                {
                    var weight = new OleDbParameter("@Weight", OleDbType.SmallInt);
                    insertAnswersQuery.Parameters.Add(weight);
                    var questionId = new OleDbParameter("@QuestionId", OleDbType.Integer);
                    insertAnswersQuery.Parameters.Add(questionId);
                    var aTemplateId = new OleDbParameter("@AnswerTemplateId", OleDbType.Integer);
                    insertAnswersQuery.Parameters.Add(aTemplateId);

                    using (OleDbCommand getAnswers = new OleDbCommand($"SELECT AnswerTemplate.AnswerTemplateId, AnswerTemplate.Weight, Question.QuestionId FROM AnswerTemplate INNER JOIN Question ON AnswerTemplate.QuestionTemplateId = Question.QuestionTemplateId WHERE Question.StudyId = {studyId}", destConnection))
                    {
                        var destAnswersReader = getAnswers.ExecuteReader();
                        while (destAnswersReader.Read())
                        {
                            aTemplateId.Value = destAnswersReader.GetInt32(0);
                            // A null Weight is passed as DBNull.Value; otherwise the Int16 value
                            // is boxed as object so that both branches of the conditional share
                            // one type.
                            weight.Value = (!destAnswersReader.IsDBNull(1) ? (object)destAnswersReader.GetInt16(1) : DBNull.Value);
                            questionId.Value = destAnswersReader.GetInt32(2);
                            insertAnswersQuery.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the template literal text of one language onto each question of the study,
        /// joining Question to Literal through QuestionTemplateId. DISTINCT drops repeats of the
        /// same question and text, but two different texts for one template and language give two
        /// inserted rows.
        /// </summary>
        public static void InsertQuestionLiterals(int studyId, int languageId, string destConnectionString)
        {
            using (OleDbConnection destConnection = new OleDbConnection(destConnectionString))
            {
                destConnection.Open();
                using (OleDbCommand queryLiterals = new OleDbCommand("INSERT INTO Literal (LanguageId, LiteralText, QuestionId) VALUES (?, ?, ?)", destConnection))
                {
                    var newLanguageId = new OleDbParameter("@LanguageId", OleDbType.SmallInt);
                    queryLiterals.Parameters.Add(newLanguageId);
                    var literalText = new OleDbParameter("@LiteralText", OleDbType.VarChar);
                    queryLiterals.Parameters.Add(literalText);
                    var questionId = new OleDbParameter("@QuestionId", OleDbType.Integer);
                    queryLiterals.Parameters.Add(questionId);

                    // Insert question literals 
                    // Join question and literal 
                    using (OleDbCommand qQuestionsLiterals = new OleDbCommand($" SELECT DISTINCT q.QuestionId, l.LiteralText FROM Question q INNER JOIN Literal l ON q.QuestionTemplateId = l.QuestionTemplateId WHERE q.StudyId  = {studyId} AND l.LanguageId = {languageId}", destConnection))
                    {
                        OleDbDataReader qQuestionsLiteralsReader = qQuestionsLiterals.ExecuteReader();
                        while (qQuestionsLiteralsReader.Read())
                        {
                            // The language is the same for every row; it is assigned inside the
                            // loop together with the per-row values.
                            newLanguageId.Value = languageId; 
                            literalText.Value = qQuestionsLiteralsReader["LiteralText"];
                            questionId.Value = qQuestionsLiteralsReader["QuestionId"];
                            queryLiterals.ExecuteNonQuery();
                        }
                        qQuestionsLiteralsReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Same as the question version, for answers: each Answer of the study gets the LiteralText
        /// linked to its AnswerTemplateId in the given language. It needs the rows from
        /// InsertAnswers, and without DISTINCT every matching Literal row produces one insert.
        /// </summary>
        public static void InsertAnswersLiterals(int studyId, int languageId, string destConnectionString)
        {
            using (OleDbConnection destConnection = new OleDbConnection(destConnectionString))
            {
                destConnection.Open();
                using (OleDbCommand queryLiterals = new OleDbCommand("INSERT INTO Literal (LanguageId, LiteralText, AnswerId) VALUES (?, ?, ?)", destConnection))
                {
                    var newLanguageId = new OleDbParameter("@LanguageId", OleDbType.SmallInt);
                    queryLiterals.Parameters.Add(newLanguageId);
                    var literalText = new OleDbParameter("@LiteralText", OleDbType.VarChar);
                    queryLiterals.Parameters.Add(literalText);
                    var answerId = new OleDbParameter("@AnswerId", OleDbType.Integer);
                    queryLiterals.Parameters.Add(answerId);

                    using (OleDbCommand getLiterals = new OleDbCommand($" SELECT a.AnswerId, a.QuestionId, a.AnswerTemplateId , l.LiteralText FROM Answer a, Question q, Literal l WHERE q.QuestionId = a.QuestionId AND a.AnswerTemplateId = l.AnswerTemplateId AND q.StudyId  = {studyId} AND l.LanguageId = {languageId}", destConnection))
                    {
                        OleDbDataReader destLiteralsReader = getLiterals.ExecuteReader();
                        while (destLiteralsReader.Read())
                        {
                            newLanguageId.Value = languageId;
                            literalText.Value = destLiteralsReader["LiteralText"];
                            answerId.Value = destLiteralsReader["AnswerId"];
                            queryLiterals.ExecuteNonQuery();
                        }
                        destLiteralsReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Links one language to a study by inserting a single StudyLanguage row. No existing link
        /// is checked first. The parameter names differ from the columns, but binding is
        /// positional.
        /// </summary>
        public static void InsertLanguage(int studyId, int languageId, string destConnectionString)
        {
            using (var destConnection = new OleDbConnection(destConnectionString))
            {
                destConnection.Open();
                using (OleDbCommand queryLanguage = new OleDbCommand("INSERT INTO StudyLanguage (StudyId, LanguageId) VALUES (?, ?)", destConnection))
                {
                    queryLanguage.Parameters.AddWithValue("@StudyId", studyId);
                    queryLanguage.Parameters.AddWithValue("@Language", languageId);
                    queryLanguage.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Update a study population and state
        /// </summary>
        /// <param name="connection">OleDb connection</param>
        /// <param name="studyId">Study Id</param>
        /// <param name="population">Num of surveys</param>
        /// <param name="state">Study state</param>
        public static void UpdateStudyPopulationAndState(OleDbConnection connection, int studyId, int population, StudyState state)
        {
            // Runs on the caller's connection, which must already be open. OleDb binds these
            // markers by position, so the three AddWithValue calls must stay in the order
            // Population, State, StudyId.
            using (var cmd = new OleDbCommand("UPDATE Study SET Population = @Population, State = @State WHERE StudyId = @StudyId", connection))
            {
                cmd.Parameters.AddWithValue("@Population", population);
                cmd.Parameters.AddWithValue("@State", state);
                cmd.Parameters.AddWithValue("@StudyId", studyId);
                cmd.ExecuteNonQuery();
            }
        }

    }
}
