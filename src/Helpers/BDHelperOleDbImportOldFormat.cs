/*
 * Copies template data between Access databases and writes imported studies, questions, answers,
 * surveys and literals, all over one static OleDbConnection that every method shares.
 * openConnection sets that connection and remembers its string. Each query or insert first opens a
 * connection only if none exists, then runs its SQL; on an exception it closes, reopens with the
 * remembered string and calls itself once, guarded by the shared retrying flag. Every method uses
 * whichever database was opened last, so callers choose the source or target database by calling
 * openConnection before reading or writing. AddFixedQuestionsAndAnswersToStudy chains the other
 * helpers: it reads template questions and answers, then inserts copies through InsertQuestion,
 * InsertAnswer and InsertLiteral.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Text;

namespace Welronia.Fpsico.Helpers
{
    public static class BDHelperOleDbImportOldFormat
    {

        /// <summary>
        /// The single connection that every method here runs its commands on, where null means none
        /// is open. Being static, it is shared by all callers, so opening another database here
        /// changes the target of every later call.
        /// </summary>
        static private OleDbConnection cn = null;

        /// <summary>
        /// Allows one retry after a failure: on exception a method reopens the connection, sets
        /// this flag and calls itself once, and clears it when that call ends. A failure while the
        /// flag is set, in the retry or in a call it makes, is thrown.
        /// </summary>
        static private bool retrying = false;

        /// <summary>
        /// The connection string last opened, which a retry opens again.
        /// </summary>
        static private string lastConnectionString = null;

        /// <summary>
        /// An empty or blank string falls back to the database last opened, or else to the
        /// application's own database; any open connection is closed first.
        /// </summary>
        public static bool openConnection(String destConnectionString = "")
        {
            if (destConnectionString == null || destConnectionString.Trim() == "")
            {
                destConnectionString = lastConnectionString ?? Constants.GetConnectionstring(App.Current.CurrentProvider, "FPSICO");
            }
            // The string is stored before the open is tried, so even a failed open leaves it as
            // the one that a later blank call or a retry opens again.
            lastConnectionString = destConnectionString;
            try
            {
                // Closing first keeps only one connection alive, and closeConnection resets cn to
                // null before the new one is assigned.
                if (null != cn)
                {
                    closeConnection();
                }
                cn = new OleDbConnection(destConnectionString);
                cn.Open();
            }
            catch (Exception)
            {
                // If Open throws, cn still holds the new but unopened connection.
                // checkIfConnectionIsOpenedAndOpenConnection tests only for null, so it does not
                // reopen it; the next command fails and goes down its caller's retry path.
                return false; //no se ha abierto la conexion BD
            }

            return true; //se ha abierto la conexion BD
        }

        public static bool closeConnection()
        {
            try
            {
                if (null != cn)
                {
                    cn.Close();
                    // Resetting to null is what makes the next
                    // checkIfConnectionIsOpenedAndOpenConnection open a new connection. If Close
                    // throws, cn keeps the old object and false is returned.
                    cn = null;
                }
            }
            catch (Exception)
            {
                return false; //no se ha cerrado la conexion BD
            }

            return true; //se ha cerrado la conexion BD
        }

        /// <summary>
        /// Opens only when cn is null, so a connection that exists but is closed or broken is left
        /// to the callers' retry. With no argument, openConnection reuses lastConnectionString, or
        /// the application database if nothing was opened yet.
        /// </summary>
        private static void checkIfConnectionIsOpenedAndOpenConnection()
        {
            if (null == cn)
            {
                openConnection();
            }
        }

        /// <summary>
        /// Returns one entry per Study row in the form "(StudyId) Name"; StudyId 3 named Pilot
        /// gives "(3) Pilot". It reads whatever database cn is on, so the caller must have opened
        /// the origin database first.
        /// </summary>
        public static List<String> getStudiesFromBDOrigin(OpenFileDialog fileDLG)
        {
            checkIfConnectionIsOpenedAndOpenConnection();
            List<string> listStudies = new List<string>();
            try
            {
                OleDbCommand cmd = new OleDbCommand("SELECT StudyId, Name FROM Study;", cn);
                OleDbDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    // GetInt32 and GetString need StudyId as a 32-bit integer and Name as non-null
                    // text; any other value throws and leads to the retry below.
                    listStudies.Add("(" + reader.GetInt32(0) + ") " + reader.GetString(1));
                }
            }
            catch (Exception)
            {
                // This retry is shared by every data method here. On the first failure the flag is
                // set, the connection is closed and reopened with the last string, and the method
                // calls itself once; the finally clears the flag even when that call throws. The
                // retry's result replaces the list, so rows read before the failure are not kept
                // twice. A failure while the flag is set is rethrown.
                if (!retrying)
                {
                    retrying = true;
                    closeConnection();
                    openConnection();
                    try { listStudies = getStudiesFromBDOrigin(fileDLG); } finally { retrying = false; }
                }
                else
                {
                    throw;
                }
            }

            return listStudies;
        }

        /// <summary>
        /// Runs the same query in the same "(StudyId) Name" format as getStudiesFromBDOrigin,
        /// against whichever database the caller opened last.
        /// </summary>
        public static List<String> getStudiesFromBDDestination()
        {
            checkIfConnectionIsOpenedAndOpenConnection();
            List<string> listStudies = new List<string>();
            try
            {
                OleDbCommand cmd = new OleDbCommand("SELECT StudyId, Name FROM Study;", cn);
                OleDbDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    listStudies.Add("(" + reader.GetInt32(0) + ") " + reader.GetString(1));
                }
            }
            catch (Exception)
            {
                if (!retrying)
                {
                    retrying = true;
                    closeConnection();
                    openConnection();
                    try { listStudies = getStudiesFromBDDestination(); } finally { retrying = false; }
                }
                else
                {
                    throw;
                }
            }

            return listStudies;
        }

        /// <summary>
        /// Returns one string per answer template of the question template, in the form
        /// "AnswerTemplateId_QuestionTemplateId_Weight", for example "45_7_3".
        /// AddFixedQuestionsAndAnswersToStudy splits these on '_' and takes index 0 as the template
        /// id and index 2 as the weight, so this field order must stay. The inner join drops
        /// answers whose question template does not exist.
        /// </summary>
        public static List<string> getAnswersTemplatesByQuestionFromBDDestination(int idQuestionTemplate)
        {
            checkIfConnectionIsOpenedAndOpenConnection();
            List<string> answers = new List<string>();
            try
            {
                OleDbCommand cmd = new OleDbCommand("SELECT a.AnswerTemplateId, a.QuestionTemplateId, a.Weight FROM (AnswerTemplate a INNER JOIN QuestionTemplate qt ON a.QuestionTemplateId = qt.QuestionTemplateId) WHERE (a.QuestionTemplateId = @idQuestionTemplate)", cn);
                // OleDb binds parameters by position, not by name, so the AddWithValue calls must
                // follow the order of the placeholders in the SQL.
                cmd.Parameters.AddWithValue("@idQuestionTemplate", idQuestionTemplate);
                OleDbDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    // Weight is read as a 16-bit integer, so GetInt16 throws if the column holds
                    // another type.
                    answers.Add(reader.GetInt32(0) + "_" + reader.GetInt32(1) + "_" + reader.GetInt16(2));
                }
            }
            catch (Exception)
            {
                if (!retrying)
                {
                    closeConnection();
                    openConnection();
                    retrying = true;
                    try { answers = getAnswersTemplatesByQuestionFromBDDestination(idQuestionTemplate); } finally { retrying = false; }
                }
                else
                {
                    throw;
                }
            }
            return answers;
        }

        /// <summary>
        /// Returns one string per question template of the study template, in the form
        /// "QuestionTemplateId_Code_Order_StudyTemplateId_FactorId", for example "12_A1_4_1_2".
        /// Order and FactorId are read as 16-bit integers. Order is bracketed because it is a
        /// reserved word in the SQL.
        /// </summary>
        public static List<string> getQuestionsTemplatesByStudyTemplateFromBDDestination(int idStudyTemplate = 1)
        {
            checkIfConnectionIsOpenedAndOpenConnection();
            List<string> questions = new List<string>();
            try
            {
                OleDbCommand cmd = new OleDbCommand("SELECT QuestionTemplateId, Code, [Order], StudyTemplateId, FactorId FROM QuestionTemplate WHERE StudyTemplateId = @idStudyTemplate", cn);
                cmd.Parameters.AddWithValue("@idStudyTemplate", idStudyTemplate);
                OleDbDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    questions.Add(reader.GetInt32(0) + "_" + reader.GetString(1) + "_" + reader.GetInt16(2) 
                        + "_" + reader.GetInt32(3) + "_" + reader.GetInt16(4) 
                        );
                }
            }
            catch (Exception)
            {
                if (!retrying)
                {
                    closeConnection();
                    openConnection();
                    retrying = true;
                    try { questions = getQuestionsTemplatesByStudyTemplateFromBDDestination(idStudyTemplate); } finally { retrying = false; }
                }
                else
                {
                    throw;
                }
            }
            return questions;
        }

        /// <summary>
        /// Counts the QuestionTemplate rows of the study template, whatever the method's name says.
        /// COUNT(*) yields exactly one row even when no template matches, so the loop assigns once
        /// and a study template with no questions gives 0.
        /// </summary>
        public static int getCountOfFixedAnswersBDDestination(int idStudyTemplate = 1)
        {
            checkIfConnectionIsOpenedAndOpenConnection();
            int count = 0;
            try
            {
                OleDbCommand cmd = new OleDbCommand("SELECT count(*) FROM QuestionTemplate WHERE StudyTemplateId = @StudyTemplateId;", cn);
                cmd.Parameters.AddWithValue("@StudyTemplateId", idStudyTemplate);
                OleDbDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    count = reader.GetInt32(0);
                }
            }
            catch (Exception)
            {
                if (!retrying)
                {
                    closeConnection();
                    openConnection();
                    retrying = true;
                    try { count = getCountOfFixedAnswersBDDestination(idStudyTemplate); } finally { retrying = false; }
                }
                else
                {
                    throw;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns one count per QuestionTemplateId that has at least one answer template, across
        /// every study template, so a question template with no answers has no entry. With no ORDER
        /// BY the SQL does not fix the order of the counts, so a position in the list is not tied
        /// to a given question template.
        /// </summary>
        public static List<int> getCountOfFixedAnswersForEveryQuestionTemplateBDDestination()
        {
            checkIfConnectionIsOpenedAndOpenConnection();
            List<int> counts = new List<int>();
            try
            {
                OleDbCommand cmd = new OleDbCommand("SELECT COUNT(AnswerTemplateId) AS qt FROM AnswerTemplate GROUP BY QuestionTemplateId", cn);
                OleDbDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    counts.Add(reader.GetInt32(0));
                }
            }
            catch (Exception)
            {
                if (!retrying)
                {
                    closeConnection();
                    openConnection();
                    retrying = true;
                    try { counts = getCountOfFixedAnswersForEveryQuestionTemplateBDDestination(); } finally { retrying = false; }
                }
                else
                {
                    throw;
                }
            }
            return counts;
        }

        /// <summary>
        /// Inserts a study named "OldFormatStudy_" plus the current Unix timestamp, in the given
        /// template and population, and returns its new StudyId.
        /// </summary>
        public static int InsertStudyFromOldFormat(int Population = 0, int StudyTemplateId = 1)
        {
            checkIfConnectionIsOpenedAndOpenConnection();
            int id = -1;
            try
            {
                OleDbCommand cmd = new OleDbCommand("INSERT INTO Study(Name, StudyTemplateId, Population, State) VALUES (@Name, @StudyTemplateId, @Population, @State);", cn);
                // @@Identity gives the last autonumber created on this connection, so it must run
                // on the same connection right after the insert; reusing cmd keeps both on cn.
                string sqlReturn = "Select @@Identity";

                cmd.Parameters.AddWithValue("@Name", "OldFormatStudy_" + UtilsImportOldFormat.ConvertToUnixTimestamp(DateTime.Now));
                cmd.Parameters.AddWithValue("@StudyTemplateId", StudyTemplateId);
                cmd.Parameters.AddWithValue("@Population", Population);
                cmd.Parameters.AddWithValue("@State", Data.StudyState.Closed); //estudio cerrado

                cmd.ExecuteNonQuery();
                cmd.CommandText = sqlReturn;

                id = (int)cmd.ExecuteScalar();
            }
            catch (Exception)
            {
                if (!retrying)
                {
                    closeConnection();
                    openConnection();
                    retrying = true;
                    try { id = InsertStudyFromOldFormat(Population, StudyTemplateId); } finally { retrying = false; }
                }
                else
                {
                    throw;
                }
            }
            return id;
        }

        /// <summary>
        /// Links the study to a language and returns the number of rows inserted, which is 1 on
        /// success.
        /// </summary>
        public static int InsertStudyLanguage(int StudyId, int LanguageId = 1)
        {
            checkIfConnectionIsOpenedAndOpenConnection();
            int rows = 0;
            try
            {
                OleDbCommand cmd = new OleDbCommand("INSERT INTO StudyLanguage(StudyId, LanguageId) VALUES (@StudyId, @LanguageId);", cn);

                cmd.Parameters.AddWithValue("@StudyId", StudyId);
                cmd.Parameters.AddWithValue("@LanguageId", LanguageId);


                rows = cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                if (!retrying)
                {
                    closeConnection();
                    openConnection();
                    retrying = true;
                    try { rows = InsertStudyLanguage(StudyId, LanguageId); } finally { retrying = false; }
                }
                else
                {
                    throw;
                }
            }
            return rows;
        }

        /// <summary>
        /// Inserts a question and returns its new QuestionId. A null code falls back to
        /// "idStudy_order", so study 5 with order 3 gets the code "5_3".
        /// AddFixedQuestionsAndAnswersToStudy passes the template's code and isVariable false.
        /// </summary>
        public static int InsertQuestion(int idStudy, int order, int FactorId = 1, bool isVariable = true, string code = null)
        {
            checkIfConnectionIsOpenedAndOpenConnection();

            OleDbCommand cmd = null;
            int id = -1;
            try
            {
                cmd = new OleDbCommand("INSERT INTO Question(Code, [Order], StudyId, FactorId, IsVariable) VALUES (@Code, @Order, @StudyId, @FactorId, @IsVariable);", cn);
                string sqlReturn = "Select @@Identity";

                if (code == null)
                {
                    cmd.Parameters.AddWithValue("@Code", idStudy + "_" + order);
                }
                else
                {
                    cmd.Parameters.AddWithValue("@Code", code);
                }

                cmd.Parameters.AddWithValue("@Order", order.ToString());
                cmd.Parameters.AddWithValue("@StudyId", idStudy);
                cmd.Parameters.AddWithValue("@FactorId", FactorId);
                cmd.Parameters.AddWithValue("@IsVariable", isVariable);

                // -1 is returned if no row was inserted.
                if (cmd.ExecuteNonQuery() > 0)
                {
                    cmd.CommandText = sqlReturn;
                    id = (int)cmd.ExecuteScalar();
                }
            }
            catch (Exception)
            {
                if (!retrying)
                {
                    closeConnection();
                    openConnection();
                    retrying = true;
                    try { id = InsertQuestion(idStudy, order, FactorId, isVariable, code); } finally { retrying = false; }
                }
                else
                {
                    throw;
                }
            }

            return id;
        }

        public static int InsertAnswer(int QuestionId, int weight = 0)
        {
            checkIfConnectionIsOpenedAndOpenConnection();

            OleDbCommand cmd = null;
            int id = -1;
            try
            {
                cmd = new OleDbCommand("INSERT INTO Answer(Weight, QuestionId) VALUES (@Weight, @QuestionId);", cn);
                string sqlReturn = "Select @@Identity";

                cmd.Parameters.AddWithValue("@Weight", weight);
                cmd.Parameters.AddWithValue("@QuestionId", QuestionId);


                if (cmd.ExecuteNonQuery() > 0)
                {
                    cmd.CommandText = sqlReturn;
                    id = (int)cmd.ExecuteScalar();
                }
            }
            catch (Exception)
            {
                if (!retrying)
                {
                    closeConnection();
                    openConnection();
                    retrying = true;
                    try { id = InsertAnswer(QuestionId, weight); } finally { retrying = false; }
                }
                else
                {
                    throw;
                }
            }

            return id;
        }

        /// <summary>
        /// Inserts a survey stamped with the current time, marks it completed and returns its
        /// SurveyId. A negative code, including the default -1, becomes 1, while 0 and positive
        /// codes are stored as given.
        /// </summary>
        public static int InsertSurvey(int StudyId, int code = -1)
        {
            checkIfConnectionIsOpenedAndOpenConnection();

            if (code < 0)
            {
                code = 1;
            }

            OleDbCommand cmd = null;
            int id = -1;
            try
            {
                cmd = new OleDbCommand("INSERT INTO Survey(Code, SurveyDate, StudyId) VALUES (@Code, @SurveyDate, @StudyId);", cn);
                string sqlReturn = "Select @@Identity";

                cmd.Parameters.AddWithValue("@Code", code);
                cmd.Parameters.AddWithValue("@SurveyDate", UtilsImportOldFormat.GetDateWithoutMilliseconds(DateTime.Now));
                cmd.Parameters.AddWithValue("@StudyId", StudyId);


                if (cmd.ExecuteNonQuery() > 0)
                {
                    cmd.CommandText = sqlReturn;
                    id = (int)cmd.ExecuteScalar();
                    // An imported survey is a completed one, and the reports count only those.
                    OleDbCommand cmdCompleted = new OleDbCommand("UPDATE Survey SET IsCompleted = True WHERE SurveyId = @SurveyId", cn);
                    cmdCompleted.Parameters.AddWithValue("@SurveyId", id);
                    cmdCompleted.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                if (!retrying)
                {
                    closeConnection();
                    openConnection();
                    retrying = true;
                    try { id = InsertSurvey(StudyId, code); } finally { retrying = false; }
                }
                else
                {
                    throw;
                }
            }

            return id;
        }

        /// <summary>
        /// Stores one chosen answer for one question of one survey. It returns nothing, so success
        /// shows only as the absence of an exception.
        /// </summary>
        public static void InsertSurveyAnswer(int StudyId, int SurveyId, int QuestionId, int AnswerId)
        {
            checkIfConnectionIsOpenedAndOpenConnection();
            try
            {
                OleDbCommand cmd = new OleDbCommand("INSERT INTO SurveyAnswer(SurveyId, QuestionId, AnswerId) VALUES (@SurveyId, @QuestionId, @AnswerId);", cn);

                cmd.Parameters.AddWithValue("@SurveyId", SurveyId);
                cmd.Parameters.AddWithValue("@QuestionId", QuestionId);
                cmd.Parameters.AddWithValue("@AnswerId", AnswerId);


                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                if (!retrying)
                {
                    closeConnection();
                    openConnection();
                    retrying = true;
                    try { InsertSurveyAnswer(StudyId, SurveyId, QuestionId, AnswerId); } finally { retrying = false; }
                }
                else
                {
                    throw;
                }
            }
        }


        /// <summary>
        /// Exactly the owners passed are set; the rest are stored as DBNull. StudyId is stored only
        /// when no other owner is passed.
        /// </summary>
        public static int InsertLiteral(string LiteralText, int StudyId, int? QuestionId = null, int? AnswerId = null,
            int? QuestionTemplateId = null, int? AnswerTemplateId = null, int languageId = 1)
        {
            checkIfConnectionIsOpenedAndOpenConnection();

            OleDbCommand cmd = null;
            int id = -1;
            try
            {
                cmd = new OleDbCommand("INSERT INTO Literal(languageId, LiteralText, QuestionId, AnswerId, QuestionTemplateId, AnswerTemplateId, StudyId) VALUES (@languageId, @LiteralText, @QuestionId, @AnswerId,  @QuestionTemplateId,  @AnswerTemplateId, @StudyId);", cn);
                string sqlReturn = "Select @@Identity";

                // For a question text, QuestionId 40 with every other owner null stores QuestionId
                // 40 and DBNull for StudyId; with all four owners null, StudyId is stored instead.
                // Parameters are added in the column order of the INSERT because OleDb binds by
                // position.
                cmd.Parameters.AddWithValue("@languageId", languageId);
                cmd.Parameters.AddWithValue("@LiteralText", LiteralText);
                // The cast to object gives both branches of each conditional one type, so a set id
                // goes in as its value and an unset one as DBNull.
                cmd.Parameters.AddWithValue("@QuestionId", (QuestionId == null) ? (object)DBNull.Value : QuestionId);
                cmd.Parameters.AddWithValue("@AnswerId", (AnswerId == null) ? (object)DBNull.Value : AnswerId);
                cmd.Parameters.AddWithValue("@QuestionTemplateId", (QuestionTemplateId == null) ? (object)DBNull.Value : QuestionTemplateId);
                cmd.Parameters.AddWithValue("@AnswerTemplateId", (AnswerTemplateId == null) ? (object)DBNull.Value : AnswerTemplateId);
                // Only the study's own texts carry its id.
                cmd.Parameters.AddWithValue("@StudyId", (QuestionId == null && AnswerId == null && QuestionTemplateId == null && AnswerTemplateId == null) ? (object)StudyId : DBNull.Value);


                if (cmd.ExecuteNonQuery() > 0)
                {
                    cmd.CommandText = sqlReturn;
                    id = (int)cmd.ExecuteScalar();
                }
            }
            catch (Exception)
            {
                if (!retrying)
                {
                    closeConnection();
                    openConnection();
                    retrying = true;
                    try { id = InsertLiteral(LiteralText, StudyId, QuestionId, AnswerId, QuestionTemplateId, AnswerTemplateId, languageId); } finally { retrying = false; }
                }
                else
                {
                    throw;
                }
            }

            return id;
        }

        /// <summary>
        /// These are the keys under which AddFixedQuestionsAndAnswersToStudy stores its two lists.
        /// </summary>
        public static string idQuestionList = "idQuestionList";
        public static string idAnswerList = "idAnswerList";
        /// <summary>
        /// Copies every template question of the study template into the study with its literal and
        /// answers in language languageId, and returns the new question ids under the key
        /// idQuestionList and, at the same index under idAnswerList, the new ids of that
        /// question's answers joined by '_'.
        /// </summary>
        public static Dictionary<string, List<string>> AddFixedQuestionsAndAnswersToStudy(int idStudy, int idStudyTemplate = 1, int languageId = 1) 
        {
            checkIfConnectionIsOpenedAndOpenConnection();

            Dictionary<string, List<string>> fixedIds = new Dictionary<string, List<string>>();
            try
            {

                // The join gives one row per question, with its literal in the study's language.
                OleDbCommand cmd = new OleDbCommand("SELECT qt.QuestionTemplateId, qt.Code, qt.[Order], qt.FactorId, l.LiteralText, l.LanguageId FROM(QuestionTemplate qt INNER JOIN Literal l ON qt.QuestionTemplateId = l.QuestionTemplateId) WHERE(qt.StudyTemplateId = @idStudyTemplate AND l.LanguageId = @LanguageId)", cn);  
                cmd.Parameters.AddWithValue("@idStudyTemplate", idStudyTemplate);
                cmd.Parameters.AddWithValue("@LanguageId", languageId);
                OleDbDataReader reader = cmd.ExecuteReader();

                List<string> listIdQuestions = new List<string>();
                List<string> listIdAnswers = new List<string>();
                while (reader.Read())
                {
                    int idQuestionTemplate = reader.GetInt32(0);
                    string code = reader.GetString(1);
                    // Order and FactorId come back as 16-bit integers and widen to int for
                    // InsertQuestion.
                    int order = reader.GetInt16(2);
                    int factorId = reader.GetInt16(3);
                    string textLiteral = reader.GetString(4);
                    // The copy keeps the template's code instead of the "idStudy_order" fallback,
                    // and is stored with isVariable false; its text is then copied as a literal
                    // owned by the new question.
                    int idQuestion = InsertQuestion(idStudy, order, factorId, false, code);
                    listIdQuestions.Add(idQuestion + "");
                    InsertLiteral(textLiteral, idStudy, QuestionId: idQuestion, languageId: languageId);

                    // Each entry has the form "AnswerTemplateId_QuestionTemplateId_Weight". For
                    // "45_7_3", the answer is inserted with weight 3 and its text is looked up
                    // from answer template 45.
                    List<string> listAnswers = getAnswersTemplatesByQuestionFromBDDestination(idQuestionTemplate);
                    List<string> listIdQuestionAnswers = new List<string>();
                    for (int j = 0; j < listAnswers.Count(); j++)
                    {
                        int idAnswer = InsertAnswer(idQuestion, int.Parse(listAnswers.ElementAt(j).Split('_')[2]));
                        listIdQuestionAnswers.Add(idAnswer + "");
                        // Each answer gets its answer template's text as its literal.
                        OleDbCommand cmdLiteral = new OleDbCommand("SELECT LiteralText FROM Literal WHERE AnswerTemplateId = @AnswerTemplateId AND LanguageId = @LanguageId", cn);
                        cmdLiteral.Parameters.AddWithValue("@AnswerTemplateId", int.Parse(listAnswers.ElementAt(j).Split('_')[0]));
                        cmdLiteral.Parameters.AddWithValue("@LanguageId", languageId);
                        // ExecuteScalar returns the first matching row, so if an answer template
                        // has several literals in the language, only one of them is copied.
                        InsertLiteral((string)cmdLiteral.ExecuteScalar(), idStudy, AnswerId: idAnswer, languageId: languageId);
                    }
                    // Joining the ids keeps index i of idAnswerList paired with index i of
                    // idQuestionList. Answers 201, 202 and 203 give "201_202_203", and a question
                    // with no answer templates gives an empty string.
                    listIdAnswers.Add(string.Join("_", listIdQuestionAnswers));
                }

                // Both keys are added even when the template has no questions, which leaves two
                // empty lists. On the retry path, the whole dictionary comes from the second call.
                fixedIds.Add(idQuestionList, listIdQuestions);
                fixedIds.Add(idAnswerList, listIdAnswers);
            }
            catch (Exception)
            {
                if (!retrying)
                {
                    closeConnection();
                    openConnection();
                    retrying = true;
                    try { fixedIds = AddFixedQuestionsAndAnswersToStudy(idStudy, idStudyTemplate, languageId); } finally { retrying = false; }
                }
                else
                {
                    throw;
                }
            }
            return fixedIds;
        }

    }
}
