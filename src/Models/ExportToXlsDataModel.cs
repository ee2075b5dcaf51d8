/*
 * Turns the answers of one study into flat rows. A single nested query joins each survey of the
 * study with its answers, questions, factors, and the question and answer texts in one language,
 * and each result row becomes one ExportToXlsDataModel. Get_ExportData opens its own connection to
 * the application database, separate from the import helper's static connection, and closes it
 * when done.
 */
using Welronia.Fpsico.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Text;

namespace Welronia.Fpsico.Models
{
      public class ExportToXlsDataModel
   {
       ///Prototipo SQL
       private const string sVwExportData = @"Select DISTINCT SSAQFL.StudyId, SSAQFL.ISCompleted, SSAQFL.SurveyId, SSAQFL.QuestionId, SSAQFL.Order, SSAQFL.IsVariable, SSAQFL.Factor, SSAQFL.Code as numPregunta, left(Literal.LiteralText,255) as Pregunta, SSAQFL.Respuesta from literal inner join (Select SSAQF.StudyId, SSAQF.ISCompleted, SSAQF.SurveyId, SSAQF.QuestionId, SSAQF.Order, SSAQF.IsVariable, SSAQF.Code, SSAQF.FactorId, SSAQF.Factor, left(Literal.LiteralText,255) as Respuesta from Literal inner join (Select SSAQ.StudyId, SSAQ.ISCompleted, SSAQ.SurveyId, SSAQ.QuestionId, SSAQ.Order, SSAQ.IsVariable, SSAQ.Code, SSAQ.FactorId, SSAQ.AnswerId, Factor.Code as Factor from Factor right join (SELECT  SSA.StudyId, SSA.ISCompleted, SSA.SurveyId, SSA.AnswerId, Question.QuestionId, Question.Order, Question.IsVariable, Question.Code, Question.FactorId from Question inner join (Select S.StudyId, S.IsCompleted, SurveyAnswer.SurveyId, SurveyAnswer.QuestionId, SurveyAnswer.AnswerId from SurveyAnswer inner join (Select StudyId, SurveyId, IsCompleted from Survey  where StudyID = {0}) S on SurveyAnswer.SurveyId = S.SurveyId) SSA  on Question.QuestionId = SSA.QuestionId and Question.StudyID = SSA.StudyID) SSAQ  on SSAQ.FactorId = Factor.FactorId) SSAQF  on SSAQF.AnswerId = Literal.AnswerId where Literal.LanguageId = @AnswerLanguageId) SSAQFL  on SSAQFL.QuestionId = Literal.QuestionId where Literal.LanguageId = @LanguageId ORDER BY SSAQFL.StudyId, SSAQFL.IsVariable DESC, SSAQFL.Order";

        public int StudyId { get; set; }
        public short LanguageId { get; set; }
        public string Factor { get; set; }
        public bool IsCompleted { get; set; }
        public int SurveyId { get; set; }
        public string NumPregunta { get; set; }
        public bool IsVariable { get; set; }
        public string Pregunta { get; set; }
        public string Respuesta { get; set; }

        /// <summary>
        /// The question and answer texts are those of language shLanguage.
        /// </summary>
        public static List<ExportToXlsDataModel> Get_ExportData(short shLanguage, int iStudyId)
        {
            string connectionString = Constants.GetConnectionstring(App.Current.CurrentProvider, "FPSICO");
            using OleDbConnection conn = new OleDbConnection
            {
                ConnectionString = connectionString
            };
            using OleDbCommand cmd = new OleDbCommand();
            cmd.Connection = conn;
            cmd.CommandType = System.Data.CommandType.Text;
            // The study id is formatted straight into the SQL's {0}, while both language values go
            // in as parameters. OleDb binds those by position, answer language first, and both are
            // set to shLanguage here.
            cmd.CommandText = string.Format(sVwExportData, iStudyId);
            cmd.Parameters.AddWithValue("@AnswerLanguageId", shLanguage);
            cmd.Parameters.AddWithValue("@LanguageId", shLanguage);
            // A timeout of 0 lets the command wait without limit.
            cmd.CommandTimeout = 0;
            conn.Open(); //Se abre la conexión
            List<ExportToXlsDataModel> lstRespuestas = new List<ExportToXlsDataModel>();

            using (OleDbDataReader reader = cmd.ExecuteReader()) //Ejecuta la sentencia
            {
                // Rows arrive DISTINCT and sorted by study, then variable questions before the
                // rest, then by Order. The query cuts both texts to 255 characters.
                while (reader.Read())
                {
                    ExportToXlsDataModel row = new ExportToXlsDataModel();

                    row.StudyId = (int)reader["StudyId"];
                    row.IsCompleted = (bool)reader["IsCompleted"];
                    row.SurveyId = (int)reader["SurveyId"];
                    row.IsVariable = (bool)reader["IsVariable"];
                    // Ordinal 6 is the Factor column. The right join leaves it null for a question
                    // whose FactorId matches no factor, and that becomes a null Factor here.
                    if (reader.IsDBNull(6))
                    {
                        row.Factor = null;
                    }
                    else
                    {
                        row.Factor = reader.GetString(6);
                    }
                    row.NumPregunta = (string)reader["NumPregunta"];
                    row.Pregunta = (string)reader["Pregunta"];
                    row.Respuesta = (string)reader["Respuesta"];

                    lstRespuestas.Add(row);
                }
            }

            conn.Close();
            return lstRespuestas;
        }
    }
}
