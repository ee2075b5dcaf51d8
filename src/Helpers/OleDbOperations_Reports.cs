/*
 * Builds the data behind aggregated and comparative reports for one study by running SQL text over
 * an OLE DB connection and turning the rows into report objects. Three query strings are nested as
 * a derived table named V: per-survey factor weight sums, the same sums with their zone, or raw
 * answers of completed surveys. Each public method wraps one of them with study, factor and
 * survey-list filters. The connection opens in the constructor and serves every command until
 * Dispose closes it, so calls belong between the two. Factors, literals, questions and answers
 * read from App.Current.DB supply ranges and texts, and GetRestoRespuestasPregunta adds the
 * answers nobody chose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Data;
using MathNet.Numerics.Statistics;

using Welronia.Fpsico.Data;
using static Welronia.Fpsico.Helpers.ReportClasses;


namespace Welronia.Fpsico.Helpers
{
    public class OleDbOperations_Reports
    {
        /// <summary>
        /// Per completed survey and factor, this view sums the answer weights and picks the zone
        /// whose RankFrom..RankTo range contains the sum. A sum that falls in no range gives a null
        /// ZoneId, which is read as zone 0. TOP 1 keeps one zone when ranges overlap. {0} is the
        /// study id.
        /// </summary>
        const string sVwFactorsWeightByZone = "SELECT G3.StudyId, G3.Surveyid, G3.FactorId, G3.Code, G3.SumOfSumOfWeight   , (SELECT TOP 1 FZ.ZoneId FROM FactorZone AS FZ WHERE G3.SumOfSumOfWeight Between FZ.RankFrom and FZ.RankTo and FZ.FActorId = G3.FactorId) AS ZoneId FROM ( SELECT G.StudyId, G.SurveyId, G.FactorId, F.Code, Sum(G.SumOfWeight) AS SumOfSumOfWeight FROM Factor F inner join ( select SSAQA.StudyId, SSAQA.SurveyId, SSAQA.FactorId, F.Code, sum(SSAQA.Weight) AS SumOfWeight from Factor F inner join ( select SSAQ.StudyId, SSAQ.SurveyId, SSAQ.IsCompleted, SSAQ.FactorId, A.Weight from Answer A inner join ( select SSA.StudyId, SSA.SurveyId, SSA.IsCompleted, SSA.AnswerId, Q.FactorId from Question Q INNER JOIN ( select S.StudyId, SA.SurveyId, S.IsCompleted, SA.QuestionId, SA.AnswerId from SurveyAnswer SA inner join (select SurveyId, StudyId, IsCompleted from Survey where StudyID = {0}) S ON SA.SurveyId = S.SurveyId) SSA ON Q.QuestionId = SSA.QuestionId) SSAQ ON A.AnswerId = SSAQ.AnswerId) SSAQA ON F.FactorId = SSAQA.FactorId WHERE SSAQA.IsCompleted = true GROUP BY SSAQA.StudyId, SSAQA.SurveyId, SSAQA.FactorId, F.Code) G on F.FactorId = G.FactorId GROUP BY G.StudyId, G.SurveyId, F.Code, G.FactorId ) G3 ";
        /// <summary>
        /// Per completed survey and factor, sums the answer weights, like the inner part of
        /// sVwFactorsWeightByZone but with no zone lookup. Its {0} is filled by the same
        /// string.Format call as the outer query, so the outer query's first argument must be the
        /// study id.
        /// </summary>
        const string sVwFactorsWeightBySurvey = "SELECT SSAQA.StudyId, SSAQA.SurveyId, SSAQA.FactorId, F.Code, sum(SSAQA.Weight) AS SumOfWeight FROM Factor F inner join (  SELECT SSAQ.StudyId, SSAQ.SurveyId, SSAQ.IsCompleted, SSAQ.FactorId, A.Weight FROM Answer A inner join ( SELECT SSA.StudyId, SSA.SurveyId, SSA.IsCompleted, SSA.AnswerId, Q.FactorId FROM Question Q INNER JOIN ( SELECT S.StudyId, SA.SurveyId, S.IsCompleted, SA.QuestionId, SA.AnswerId FROM SurveyAnswer SA inner join (SELECT SurveyId, StudyId, IsCompleted from Survey where StudyID = {0}) S ON SA.SurveyId = S.SurveyId) SSA ON Q.QuestionId = SSA.QuestionId) SSAQ ON A.AnswerId = SSAQ.AnswerId) SSAQA ON F.FactorId = SSAQA.FactorId WHERE SSAQA.IsCompleted = true GROUP BY SSAQA.StudyId, SSAQA.SurveyId, SSAQA.FactorId, F.Code";
        /// <summary>
        /// One row per answer of each completed survey in the study, with the question's code and
        /// factor. The RIGHT join keeps answers whose question has no factor, and for those
        /// FactorCode is null. Like the other views, its {0} takes the outer query's first format
        /// argument.
        /// </summary>
        const string sVwMain = "SELECT SSAQ.StudyId, SSAQ.SurveyId, SSAQ.QuestionId, SSAQ.AnswerId, SSAQ.FactorId, SSAQ.Code, F.Code AS FactorCode FROM Factor F RIGHT join ( SELECT SSA.StudyId, SSA.SurveyId, SSA.IsCompleted, SSA.QuestionId, SSA.AnswerId, Q.FactorId, Q.Code FROM Question Q INNER JOIN (SELECT S.StudyId, SA.SurveyId, S.IsCompleted, SA.QuestionId, SA.AnswerId FROM SurveyAnswer SA inner join (SELECT SurveyId, StudyId, IsCompleted from Survey where StudyID = {0}) S ON SA.SurveyId = S.SurveyId ) SSA ON Q.QuestionId = SSA.QuestionId  ) SSAQ ON F.FactorId = SSAQ.FactorId WHERE SSAQ.IsCompleted = true  ";


        /// <summary>
        /// Opened once by the constructor and shared by every command in the class. Dispose sets it
        /// to null, so no method can run a query after that.
        /// </summary>
        protected OleDbConnection sourceConnection;

        /// <summary>
        /// Opens the connection at once, using the current provider and the "FPSICO" key. If Open
        /// fails, the exception leaves the constructor and no object is returned.
        /// </summary>
        public OleDbOperations_Reports()
        {
		    sourceConnection = new OleDbConnection(Constants.GetConnectionstring(App.Current.CurrentProvider, "FPSICO"));
            sourceConnection.Open();
        }

        /// <summary>
        /// The class declares no IDisposable, so a using block cannot call this and callers must
        /// call it themselves. A second call reaches Close on a null field and throws.
        /// </summary>
        public void Dispose()
        {
            sourceConnection.Close();
            sourceConnection = null;
        }

        #region Informes de datos Agregados

        /// <summary>
        /// Returns one row per factor and zone: the summed weight, the count of surveys in that
        /// zone and that count as a percent of the selected surveys. The percents then go through
        /// two balancing passes so that each factor's zones add up to 100.
        /// </summary>
        public List<ValoracionResumenEstudio> GetValoracionResumenEstudio(string sLanguage, int iStudyId, int iFactorId, int iStudyCompleteSurveys, int iSurveyListCount, string sSurveyListToString)
        {
            string sql = "";
            string filtro = " ";
            string filtroFactor = " ";
            List<ValoracionResumenEstudio> lData = new List<ValoracionResumenEstudio>();

            // A survey filter is applied only when the selection is a strict subset of the study's
            // completed surveys. An empty selection adds "1 = 0", so no rows come back.
            if (iStudyCompleteSurveys > iSurveyListCount)
            {
                filtro = sSurveyListToString != "" ? " and V.SurveyId in (" + sSurveyListToString + ") " : " and 1 = 0";
            }

            // A factor id of 0 means all factors and adds no filter.
            if (iFactorId != 0)
            {
                filtroFactor = " and V.FactorId = (" + iFactorId + ") ";
            }

            // Groups the per-survey zone rows by factor and zone, so SUM adds the weights of every
            // survey in that zone. count(V.ZoneId) skips nulls, so the group of surveys that fell
            // in no range, read as zone 0, reports 0 workers.
            sql = string.Format("SELECT V.StudyId, V.FactorId, V.Code, SUM(V.SumOfSumOfWeight), V.ZoneId, count(V.ZoneId) " +
                  " FROM (" + sVwFactorsWeightByZone + ") V " +
                  "where V.studyid = {0} {1} {2} " +
                  "group by V.StudyId, V.FactorId, V.Code, V.ZoneId " +
                  "order by V.Code", iStudyId, filtroFactor, filtro);

            using (OleDbCommand Command = new OleDbCommand(sql, sourceConnection))
            {
                Command.CommandType = CommandType.Text;
                // A timeout of 0 makes the command wait with no limit, however long the nested
                // query runs.
                Command.CommandTimeout = 0;
                using (OleDbDataReader dr = Command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ValoracionResumenEstudio newItem = new ValoracionResumenEstudio();
                        newItem.StudyId = dr.GetInt32(0);
                        newItem.FactorId = dr.GetInt16(1);
                        newItem.Code = dr.GetString(2);
                        // The sum is read as text and parsed, so a value with a fractional part,
                        // or one beyond the Int32 range, throws here.
                        newItem.TotalWeight = Int32.Parse(dr[3].ToString());
                        newItem.ZoneId = dr.IsDBNull(4) ? (short)0 : dr.GetInt16(4);
                        newItem.Workers = dr.GetInt32(5);
                        // The base is the number of selected surveys, not the study's total. With
                        // 3 surveys selected and one in each of three zones, each percent is 1 / 3
                        // × 100 = 33.333…, rounded to 33.3. Their total, 99.9, is what the
                        // balancing passes below correct. With no surveys selected the percent is
                        // 0.
                        newItem.Percent = (iSurveyListCount != 0) ?
                                                    (double)(Decimal.Round(((newItem.Workers / (decimal)(iSurveyListCount))) * 100, 1)) :
                                                    0;
                        lData.Add(newItem);
                    }
                }

                // Factors that have no rows in lData are passed over by the Any check.
                foreach (short itemFactor in App.Current.DB.Factors.Select(x => x.FactorId))
                {
                    if (lData.Any(x => x.FactorId == itemFactor) &&
                        Math.Round(lData.Where(x => x.FactorId == itemFactor).Sum(x => x.Percent), 1) == 99.9)
                    {
                        // Shared rounding pass: each percent is rounded to one decimal, so the
                        // zones of one factor can sum to 99.9. When a factor's total is 99.9,
                        // 0.1 is added to its last row. Rows arrive ordered by Code, so "last" is
                        // the last zone row read for that factor.
                        lData.Where(x => x.FactorId == itemFactor).Last().Percent += 0.1;
                    }
                }
            }

            // Second balancing pass, keyed by factor Code. A total of 99.9 gains 0.1 and a total
            // of 100.1 loses 0.1, on the last row with a nonzero percent. The pass above has
            // already brought a total of 99.9 to 100.
            foreach (string itemCode in lData.Select(x => x.Code).Distinct())
            {
                // These rows are the same objects held in lData, so editing them here changes the
                // list that is returned.
                List<ValoracionResumenEstudio> lData2 = lData.Where(x => x.Code == itemCode).ToList();
                // The sum goes through decimal and is rounded to one decimal place, so binary
                // noise, such as three 33.3 values not adding to exactly 99.9 in double, still
                // compares equal to 99.9 or 100.1.
                double dTotalPercent = (double)Decimal.Round((decimal)(lData2.Select(x => x.Percent).Sum()), 1);
                if (dTotalPercent == 99.9)
                {
                    // Walks back from the last row of this code and adjusts only the first row it
                    // finds with a nonzero percent, so that a zone showing 0 is never given 0.1.
                    for (int i = lData2.Count - 1; i < lData2.Count; i--)
                    {
                        if (lData2[i].Percent != 0)
                        {
                            lData2[i].Percent = lData2[i].Percent + 0.1;
                            break;
                        }
                    }
                }
                else if (dTotalPercent == 100.1)
                {
                    // Same backward walk as above, taking 0.1 from the last nonzero row.
                    for (int i = lData2.Count - 1; i < lData2.Count; i--)
                    {
                        if (lData2[i].Percent != 0)
                        {
                            lData2[i].Percent = lData2[i].Percent - 0.1;
                            break;
                        }
                    }
                }
            }

            return lData;
        }

        /// <summary>
        /// Counts the surveys in each factor and zone. Count(V.Surveyid) counts surveys in every
        /// group, the zone-0 group of unranged sums included, so zone 0 is not reported as 0 here
        /// the way it is in GetValoracionResumenEstudio. An empty survey selection adds "1 = 0", so
        /// no rows come back.
        /// </summary>
        public List<TrabajadoresFactorYRiesgo> GetTrabajadoresPorRiesgo(int iStudyId, int iStudyCompleteSurveys, int iSurveyListCount, string sSurveyListToString)
        {
            string sql = "";
            string filtro = " ";
            List<TrabajadoresFactorYRiesgo> lData = new List<TrabajadoresFactorYRiesgo>();

            if (iStudyCompleteSurveys > iSurveyListCount)
            {
                // As in GetValoracionResumenEstudio, an empty selection adds "1 = 0", so no rows come back.
                filtro = sSurveyListToString != "" ? " and V.SurveyId in (" + sSurveyListToString + ") " : " and 1 = 0";
            }

            // The query has no ORDER BY, so rows come back in whatever order the provider returns.
            sql = string.Format("SELECT V.FactorId, V.ZoneId, Count(V.Surveyid) AS CountOfSurveyid " +
                  " FROM (" + sVwFactorsWeightByZone + ") V " +
                  "WHERE V.StudyId = {0} {1} " +
                  "GROUP BY V.FactorId, V.ZoneId", iStudyId, filtro);

            using (OleDbCommand Command = new OleDbCommand(sql, sourceConnection))
            {
                Command.CommandType = CommandType.Text;
                Command.CommandTimeout = 0;
                using (OleDbDataReader dr = Command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        TrabajadoresFactorYRiesgo newItem = new TrabajadoresFactorYRiesgo();
                        newItem.FactorId = dr.GetInt16(0);
                        newItem.ZoneId = dr.IsDBNull(1) ? (short)0 : dr.GetInt16(1);
                        newItem.Workers = dr.GetInt32(2);
                        lData.Add(newItem);
                    }
                }
            }

            return lData;
        }

        /// <summary>
        /// Computes the mean, standard deviation and median of the per-survey weight sums for each
        /// factor from 1 to 9, together with the factor's score range as text. The survey-list
        /// filter works as in the other methods.
        /// </summary>
        public List<StatisticData> GetAgrupadoDatosPorFactor(int iStudyId, int iStudyCompleteSurveys, int iSurveyListCount, string sSurveyListToString) // Informe de LA plantilla
        {
            string sql = "";
            string filtro = "";
            if (iStudyCompleteSurveys > iSurveyListCount)
            {
                filtro = sSurveyListToString != "" ? " and SurveyId in (" + sSurveyListToString + ") " : " and 1 = 0";
            }
            
            // The join with Factor adds each row's RankFrom and RankTo. The survey filter here
            // names SurveyId with no alias.
            sql = string.Format("SELECT SumOfWeight, F.RankFrom, F.RankTo, V.FactorId " +
                 "FROM (" + sVwFactorsWeightBySurvey + ") V inner join Factor F on F.FactorId = V.FactorId " +
                 "WHERE V.studyid = {0} {1} ", iStudyId, filtro);
            List<SamplesFactor> lDataSample = new List<SamplesFactor>();
            using (OleDbCommand Command = new OleDbCommand(sql, sourceConnection))
            {
                Command.CommandType = CommandType.Text;
                Command.CommandTimeout = 0;
                using (OleDbDataReader dr = Command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        SamplesFactor newItem = new SamplesFactor();
                        // The sum is read as a double. Rank is built as "from-to", so RankFrom 5
                        // and RankTo 20 give "5-20".
                        newItem.Sample =  dr.GetDouble(0);
                        newItem.FactorId = dr.GetInt16(3);
                        newItem.Rank = dr.GetInt32(1) + "-" + dr.GetInt32(2);
                        lDataSample.Add(newItem);
                    }
                }
            }
            List<StatisticData> lDataStatistics = new List<StatisticData>();
            // Factor ids 1 to 9 are fixed here. A factor missing from Factors makes factor null,
            // and reading its range throws.
            for (short factorId = 1; factorId <= 9; factorId++)
            {
                // Holds the weight sums of every selected survey for this factor. The list is
                // empty when no survey has answers for it.
                List<double> samples = lDataSample.Where(x => x.FactorId == factorId).Select(x => x.Sample).ToList();
                Factor factor = App.Current.DB.Factors.Where(x => x.FactorId == factorId).SingleOrDefault();
                string rank = factor.RankFrom + "-" + factor.RankTo;

                // With samples 10, 20 and 30, Mean is 20, the sample standard deviation is 10 and
                // Median is 20.
                DescriptiveStatistics ds = new DescriptiveStatistics(samples);

                StatisticData statistics = new StatisticData();
                statistics.FactorId = factorId;
                statistics.Mean = ds.Mean;
                statistics.StandardDeviation = ds.StandardDeviation;
                statistics.Median = MathNet.Numerics.Statistics.Statistics.Median(samples);
                statistics.Rank = rank;

                lDataStatistics.Add(statistics);
            }

            return lDataStatistics;
        }

        #endregion


        #region Informes de datos Comparativos

        /// <summary>
        /// Computes statistics for one factor inside one analysis unit from rows already loaded,
        /// usually by GetComparativoResumen, and runs no query. lVal must be supplied. Only rows
        /// whose AU equals AU exactly and whose factor matches are used, so rows with a null AU
        /// never match the default "".
        /// </summary>
        public StatisticData GetComparativoDatosPorFactor(int iStudyId, short iFactorId, List<ComparativoResumen> lVal = null, string AU = "") // Informe de LA plantilla
        {
            List<ComparativoResumen> lComparativoResumen = lVal.Where(x => x.AU == AU && x.FactorId == iFactorId).ToList();

            List<SamplesFactor> lDataSample = new List<SamplesFactor>();

            // The range comes from the in-memory factor list. An id missing there leaves factor
            // null, and reading its range throws.
            Factor factor = App.Current.DB.Factors.Where(x => x.FactorId == iFactorId).SingleOrDefault();
            string rank = factor.RankFrom + "-" + factor.RankTo;

            foreach (ComparativoResumen a in lComparativoResumen)
            {
                SamplesFactor newItem = new SamplesFactor();
                // TotalWeight is one survey's weight sum for this factor, so each sample is one
                // survey.
                newItem.Sample = a.TotalWeight;
                newItem.FactorId = a.FactorId;
                newItem.Rank = rank;
                lDataSample.Add(newItem);
            }

            List<double> samples = lDataSample.Where(x => x.FactorId == iFactorId).Select(x => x.Sample).ToList();

            DescriptiveStatistics ds = new DescriptiveStatistics(samples);

            StatisticData statistics = new StatisticData();
            statistics.FactorId = iFactorId;
            statistics.Mean = ds.Mean;
            statistics.StandardDeviation = ds.StandardDeviation;
            statistics.Median = MathNet.Numerics.Statistics.Statistics.Median(samples);
            statistics.Rank = rank;

            return statistics;
        }


        /// <summary>
        /// For one factor, counts how many selected completed surveys chose each answer of each
        /// question, adds the question and answer texts in language 1, then appends every answer
        /// nobody chose with a count of 0. The survey filter is built from rInfo as in the other
        /// methods.
        /// </summary>
        public List<PreguntasPorFactor> GetDatosPreguntasPorFactor(int iStudyId, short FactorId, ReportInfoAgrupado rInfo) // Informe de LA plantilla
        {
            string filtro = " ";
            
            if (rInfo.StudyCompleteSurveys > (rInfo.SurveyList.Count()))
            {
                filtro = rInfo.SurveyListToString() != "" ? " and SurveyAnswer.SurveyId in (" + rInfo.SurveyListToString() + ") " : " and 1 = 0";
            }
            string sql = "";

            // Factor 3 also takes questions with codes 21 and 22, and factor 9 takes code 19. The
            // UNION removes rows that both branches return. GetComparativo_DatosPreguntasPorFactor
            // reassigns those same codes.
            switch (FactorId.ToString())
            {
                case "3":
                    {
                        // Both branches use the same joins and grouping. Only the last condition
                        // differs: the factor id in the first and the fixed codes in the second.
                        sql = "Select * from ( " +
                            "SELECT DISTINCT Question.Code AS Code, count(Question.QuestionId) as num, Question.QuestionId, Answer.AnswerId " +
                            "FROM Survey INNER JOIN ((Question LEFT JOIN Factor ON Question.FactorId = Factor.FactorId) " +
                                 "INNER JOIN (Answer INNER JOIN SurveyAnswer ON Answer.AnswerId = SurveyAnswer.AnswerId) " +
                            "ON (Question.QuestionId = SurveyAnswer.QuestionId)\t" +
                                 "AND (Question.QuestionId = Answer.QuestionId)) " +
                                 "ON Survey.SurveyId = SurveyAnswer.SurveyId " +
                            "WHERE Survey.StudyId = {0} " +
                                    "and Question.StudyId = {0} " +
                                    "and Survey.IsCompleted = true " +
                                    "and (Question.FactorId = {1}) {2} " +
                            "GROUP BY Question.QuestionId, Question.Code, Answer.AnswerId " +
                            "UNION " +
                            "SELECT DISTINCT Question.Code AS Code, count(Question.QuestionId) as num, Question.QuestionId, Answer.AnswerId " +
                            "FROM Survey INNER JOIN ((Question LEFT JOIN Factor ON Question.FactorId = Factor.FactorId) " +
                                 "INNER JOIN (Answer INNER JOIN SurveyAnswer ON Answer.AnswerId = SurveyAnswer.AnswerId) " +
                            "ON (Question.QuestionId = SurveyAnswer.QuestionId)\t" +
                                 "AND (Question.QuestionId = Answer.QuestionId)) " +
                                 "ON Survey.SurveyId = SurveyAnswer.SurveyId " +
                            "WHERE Survey.StudyId = {0} " +
                                 "and Question.StudyId = {0} " +
                                 "and Survey.IsCompleted = true " +
                                 "and ((Question.Code in (\"21\", \"22\"))) {2} " +
                            "GROUP BY Question.QuestionId, Question.Code, Answer.AnswerId ) A " +
                            "ORDER BY A.QuestionId, A.AnswerId";

                        break;
                    }
                case "9":
                    {
                        sql = "Select * from ( " +
                            "SELECT DISTINCT Question.Code AS Code, count(Question.QuestionId) as num, Question.QuestionId, Answer.AnswerId " +
                            "FROM Survey INNER JOIN ((Question LEFT JOIN Factor ON Question.FactorId = Factor.FactorId) " +
                                 "INNER JOIN (Answer INNER JOIN SurveyAnswer ON Answer.AnswerId = SurveyAnswer.AnswerId) " +
                            "ON (Question.QuestionId = SurveyAnswer.QuestionId)\t" +
                                 "AND (Question.QuestionId = Answer.QuestionId)) " +
                                 "ON Survey.SurveyId = SurveyAnswer.SurveyId " +
                            "WHERE Survey.StudyId = {0} " +
                                    "and Question.StudyId = {0} " +
                                    "and Survey.IsCompleted = true " +
                                    "and (Question.FactorId = {1}) {2} " +
                            "GROUP BY Question.QuestionId, Question.Code, Answer.AnswerId " +
                            "UNION " +
                            "SELECT DISTINCT Question.Code AS Code, count(Question.QuestionId) as num, Question.QuestionId, Answer.AnswerId " +
                            "FROM Survey INNER JOIN ((Question LEFT JOIN Factor ON Question.FactorId = Factor.FactorId) " +
                                 "INNER JOIN (Answer INNER JOIN SurveyAnswer ON Answer.AnswerId = SurveyAnswer.AnswerId) " +
                            "ON (Question.QuestionId = SurveyAnswer.QuestionId)\t" +
                                 "AND (Question.QuestionId = Answer.QuestionId)) " +
                                 "ON Survey.SurveyId = SurveyAnswer.SurveyId " +
                            "WHERE Survey.StudyId = {0} " +
                                 "and Question.StudyId = {0} " +
                                 "and Survey.IsCompleted = true " +
                                 "and ((Question.Code in (\"19\"))) {2} " +
                            "GROUP BY Question.QuestionId, Question.Code, Answer.AnswerId ) A " +
                            "ORDER BY A.QuestionId, A.AnswerId";
                        break;
                    }
                default:
                    {
                        // Groups by question and answer, so num is the number of completed,
                        // selected surveys that gave that answer. Rows are ordered by question and
                        // then answer.
                        sql = "Select * from (SELECT DISTINCT Question.Code AS Code, count(Question.QuestionId) as num, Question.QuestionId, Answer.AnswerId " +
                            "FROM Survey INNER JOIN ((Question LEFT JOIN Factor ON Question.FactorId = Factor.FactorId) " +
                                 "INNER JOIN (Answer INNER JOIN SurveyAnswer ON Answer.AnswerId = SurveyAnswer.AnswerId) " +
                            "ON (Question.QuestionId = SurveyAnswer.QuestionId)\t" +
                                 "AND (Question.QuestionId = Answer.QuestionId)) " +
                                 "ON Survey.SurveyId = SurveyAnswer.SurveyId " +
                            "WHERE Survey.StudyId = {0} " +
                                    "and Question.StudyId = {0} " +
                                    "and Survey.IsCompleted = true " +
                                    "and (Question.FactorId = {1}) {2} " +
                            "GROUP BY Question.QuestionId, Question.Code, Answer.AnswerId " +
                            ") A ORDER BY A.QuestionId, A.AnswerId";
                        break;
                    }
            }

            // Every variant takes the same three arguments: {0} the study id, which appears twice,
            // {1} the factor id and {2} the survey filter.
            sql = string.Format(sql, iStudyId, FactorId, filtro);
            String sAnswersNotBeIncluded = "";

            List<PreguntasPorFactor> lData = new List<PreguntasPorFactor>();

            using (OleDbCommand Command = new OleDbCommand(sql, sourceConnection))
            {
                Command.CommandType = CommandType.Text;
                Command.CommandTimeout = 0;
                using (OleDbDataReader dr = Command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        PreguntasPorFactor newItem = new PreguntasPorFactor();
                        newItem.Code = dr.GetString(0);
                        newItem.Count = dr.GetInt32(1);
                        newItem.QuestionId = dr.GetInt32(2);
                        newItem.AnswerId = dr.GetInt32(3);
                        // Takes the first language-1 literal of the question. A question with no
                        // such literal makes this line throw.
                        newItem.Pregunta = (App.Current.DB.Literals.Where(x => x.QuestionId == newItem.QuestionId && x.LanguageId == 1)
                                        .Select(x => x.LiteralText)).FirstOrDefault().ToString();

                        // Same lookup for the answer text, with the same rule when no language-1
                        // literal exists.
                        newItem.Respuesta = (App.Current.DB.Literals.Where(x => x.AnswerId == newItem.AnswerId && x.LanguageId == 1)
                                        .Select(x => x.LiteralText)).FirstOrDefault().ToString();
                        // Builds ", a, b, c". The leading comma is removed after the loop, and
                        // Substring(1, …) keeps the space that follows it.
                        sAnswersNotBeIncluded = sAnswersNotBeIncluded + ", " + newItem.AnswerId;


                        lData.Add(newItem);

                    }
                }
            }
            if (sAnswersNotBeIncluded != "")
            {
                // For answers 12 and 15, ", 12, 15" becomes " 12, 15", which the NOT IN list
                // accepts.
                sAnswersNotBeIncluded = sAnswersNotBeIncluded.Substring(1, sAnswersNotBeIncluded.Length - 1);
            }

            // The exclusion list holds every answer counted for this factor, across all its
            // questions. It can be passed for each question because the rest query also filters by
            // question id.
            foreach (int itemQuestion in lData.OrderBy(x => x.QuestionId).Select(x => x.QuestionId).Distinct().ToList())
            {
                List<PreguntasPorFactor> lRestoRespuestas = GetRestoRespuestasPregunta(iStudyId, itemQuestion, sAnswersNotBeIncluded);

                // The rest query leaves out every answer already counted, so the added rows are
                // only answers that were never chosen, each with Count 0.
                lData = lData.Union(lRestoRespuestas).ToList();
            }


            return lData;
        }


        /// <summary>
        /// Lists every answer of one question in the study with its question and answer text in
        /// language 1, leaving out the answer ids in sAnswersNotBeIncluded, and gives each a count
        /// of 0. An empty exclusion string means no exclusion. The inner joins with Literal drop
        /// answers or questions that have no language-1 text.
        /// </summary>
        public List<PreguntasPorFactor> GetRestoRespuestasPregunta(int iStudyId, int iQuestionId, String sAnswersNotBeIncluded)
        {
            List<PreguntasPorFactor> lData = new List<PreguntasPorFactor>();
            // The string goes into NOT IN as it stands, so it must be a comma-separated list of
            // numbers. A leading space does no harm.
            string filtro = sAnswersNotBeIncluded != "" ? " and Answer.AnswerId not in (" + sAnswersNotBeIncluded + ") " : "";

            using (OleDbCommand Command = new OleDbCommand(string.Format(@"SELECT distinct Question.Code,
                                                                            LQ.LiteralText, LA.LiteralText,
                                 					                        Question.QuestionId, 
                                                                            Answer.AnswerId, 
                                                                            Question.FactorId
                                                                        FROM Study
                                                                        INNER JOIN((Question
                                                                        INNER JOIN Literal AS LQ 
                                                                        ON(Question.QuestionId = LQ.QuestionId))
                                                                        INNER JOIN(Answer
                                                                        INNER JOIN Literal AS LA
                                                                        ON Answer.AnswerId = LA.AnswerId)
                                                                        ON Question.QuestionId = Answer.QuestionId)
                                                                        ON Study.StudyId = Question.StudyId
                                                                        WHERE LQ.LanguageId = 1 AND LA.LanguageId = 1 AND Study.StudyId = {0} and Question.QuestionId = {1} {2}ORDER BY Question.QuestionId, Answer.AnswerId", iStudyId, iQuestionId, filtro), sourceConnection))
            {
                Command.CommandType = CommandType.Text;
                Command.CommandTimeout = 0;
                using (OleDbDataReader dr = Command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        PreguntasPorFactor newItem = new PreguntasPorFactor();
                        newItem.Code = dr.GetString(0);
                        newItem.Pregunta = dr.GetString(1);
                        newItem.Respuesta = dr.GetString(2);
                        newItem.Count = 0;
                        newItem.QuestionId = dr.GetInt32(3);
                        newItem.AnswerId = dr.GetInt32(4);
                        // A question with no factor gets factor 0.
                        newItem.FactorId = dr.IsDBNull(5) ? (short)0 : dr.GetInt16(5);

                        lData.Add(newItem);
                    }
                }
            }
            return lData;
        }

        /// <summary>
        /// Returns one row per selected completed survey and factor, with its weight sum, its zone
        /// and the analysis unit the survey belongs to. SurveyList maps each survey to the answer
        /// id of its analysis-unit question, and AUList maps that answer id to its text. Rows are
        /// ordered by factor code.
        /// </summary>
        public List<ComparativoResumen> GetComparativoResumen(int iStudyId, int iStudyCompleteSurveys, int iSurveyListCount, string sSurveyListToString, List<SurveyInfo> SurveyList, List<AnalysisUnit> AUList)
        {
            String sql = "";
            string filtro = " ";
            List<ComparativoResumen> lResumenEstudio = new List<ComparativoResumen>();
            if (iStudyCompleteSurveys > iSurveyListCount)
            {
                // An empty selection adds "1 = 0" here, as in GetValoracionResumenEstudio.
                filtro = sSurveyListToString != "" ? " and V.SurveyId in (" + sSurveyListToString + ") " : " and 1 = 0";
            }

            // Unlike the other zone queries, this one does no grouping, so each survey keeps its
            // own row per factor.
            sql = string.Format("SELECT V.StudyId, V.Surveyid, V.FactorId, V.Code, " +
                    "V.SumOfSumOfWeight, " +
                    "V.ZoneId" +
                     " FROM (" + sVwFactorsWeightByZone + ") V " +
                     "WHERE V.studyid = {0} {1} " +
                     "ORDER BY V.Code", iStudyId, filtro);

            using (OleDbCommand Command = new OleDbCommand(sql, sourceConnection))
            {
                Command.CommandType = CommandType.Text;
                Command.CommandTimeout = 0;
                using (OleDbDataReader dr = Command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ComparativoResumen newItem = new ComparativoResumen();
                        newItem.StudyId = dr.GetInt32(0);
                        newItem.SurveyId = dr.GetInt32(1);
                        newItem.FactorId = dr.GetInt16(2);
                        newItem.Code = dr.GetString(3);
                        newItem.TotalWeight = Int32.Parse(dr[4].ToString());
                        newItem.ZoneId = dr.IsDBNull(5) ? (short)0 : dr.GetInt16(5);

                        // A survey missing from SurveyList gives id 0. AU is then null and AUId 0,
                        // unless AUList holds an entry with AnswerId 0. Duplicate entries for one
                        // survey or answer id make SingleOrDefault throw.
                        int iUASurveyAnswerId = SurveyList.Where(x => x.SurveyId == newItem.SurveyId).Select(x => x.AU).SingleOrDefault();
                        newItem.AU = AUList.Where(x => x.AnswerId == iUASurveyAnswerId).Select(x => x.AnswerText).SingleOrDefault();
                        newItem.AUId = AUList.Where(x => x.AnswerId == iUASurveyAnswerId).Select(x => x.AnswerId).SingleOrDefault();

                        lResumenEstudio.Add(newItem);
                    }
                }
            }

            return lResumenEstudio;

        }

        /// <summary>
        /// Across all completed surveys of the study, with no survey-list filter, counts each
        /// chosen answer per analysis unit. It reads one row per survey, question and answer, tags
        /// each survey's rows with its unit, groups them to count, appends the answers nobody
        /// chose, fills in texts from the literals and moves codes 19, 21 and 22 to their report
        /// factor.
        /// </summary>
        public List<PreguntasPorFactor> GetComparativo_DatosPreguntasPorFactor(int iStudyId, List<AnalysisUnit> AUList) // Informe de LA plantilla
        {
            //PREGUNTAS + RESPUESTAS
            List<PreguntasPorFactor> lData = new List<PreguntasPorFactor>();

            List<PreguntasPorFactor> lData2 = new List<PreguntasPorFactor>();


            // Grouping by survey, question and answer leaves at most one row per survey for each
            // answer, so the later group count is a count of surveys. A null code becomes "0" and
            // a null factor becomes 0.
            string sql = string.Format(@"SELECT V.SurveyId, V.QuestionId, V.AnswerId, V.Code, V.FactorId FROM (" + sVwMain + @") V WHERE V.StudyId = {0} 
                                        GROUP BY V.StudyId, V.SurveyId, V.QuestionId, V.AnswerId, V.Code, V.FactorId 
                                        ORDER BY V.QuestionId, V.AnswerId", iStudyId);

            List<long> lAnswerIdAdded = new List<long>();

            using (OleDbCommand Command = new OleDbCommand(sql, sourceConnection))
            {
                Command.CommandType = CommandType.Text;
                Command.CommandTimeout = 0;
                using (OleDbDataReader dr = Command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        PreguntasPorFactor newItem = new PreguntasPorFactor();
                        newItem.SurveyId = dr.GetInt32(0);
                        newItem.QuestionId = dr.GetInt32(1);
                        newItem.AnswerId = dr.GetInt32(2);
                        newItem.Code = dr.IsDBNull(3) ? "0" : dr.GetString(3);
                        newItem.FactorId = dr.IsDBNull(4) ? (short)0 : dr.GetInt16(4);
                        newItem.Pregunta = "";
                        newItem.Respuesta = "";
                        newItem.AU = "";

                        // Answer ids repeat here, once for each survey that chose them. They are
                        // made distinct when the exclusion list is built.
                        lAnswerIdAdded.Add(newItem.AnswerId);

                        lData.Add(newItem);
                    }
                }
            }

            //asignamos AU
            foreach (AnalysisUnit AUnit in AUList)
            {
                // Finds the surveys that chose this unit's answer and writes the unit's text on
                // all of their rows. A survey that matches two units keeps the one that comes
                // later in AUList. A survey that matches none keeps "".
                List<int> lSurveyIds = lData.Where(x => x.AnswerId == AUnit.AnswerId).Select(x => x.SurveyId).ToList();
                lData.Where(x => lSurveyIds.Contains(x.SurveyId)).ToList().ForEach(a => { a.AU = AUnit.AnswerText; });
            }

            // Pregunta and Respuesta are still "" here, so the grouping is in effect by question,
            // answer, code, factor and unit. If answer 40 was chosen by 3 surveys of one unit and
            // 2 of another, it gives two rows, with Count 3 and 2.
            foreach (var itemGroup in lData.GroupBy(p => new { p.QuestionId, p.AnswerId, p.Code, p.FactorId, p.Pregunta, p.Respuesta, p.AU }))
            {
                PreguntasPorFactor newItemGr = new PreguntasPorFactor
                {
                    QuestionId = itemGroup.Key.QuestionId,
                    AnswerId = itemGroup.Key.AnswerId,
                    Code = itemGroup.Key.Code,
                    FactorId = itemGroup.Key.FactorId,
                    Pregunta = itemGroup.Key.Pregunta,
                    Respuesta = itemGroup.Key.Respuesta,
                    AU = itemGroup.Key.AU,
                    Count = itemGroup.Count()
                };
                lData2.Add(newItemGr);
            }

            string sAnswersNotBeIncluded = "";

            foreach (long answerAdded in lAnswerIdAdded.Distinct())
            {
                // Each id is put in front, so the list comes out in reverse order, which does not
                // matter for NOT IN. An id of 7 and then 9 gives ", 9, 7".
                sAnswersNotBeIncluded = ", " + answerAdded + sAnswersNotBeIncluded;
            }
            // When no answers were read, the string is still empty and the trim is skipped. The
            // string stays empty, so GetRestoRespuestasPregunta applies no filter.
            if (lAnswerIdAdded.Count > 0)
            {
                sAnswersNotBeIncluded = sAnswersNotBeIncluded.Substring(1, sAnswersNotBeIncluded.Length - 1);
            }

            // Adds the answers that no completed survey chose, with Count 0. These rows have no AU
            // text set.
            foreach (int itemQuestion in lData2.OrderBy(x => x.QuestionId).Select(x => x.QuestionId).Distinct().ToList())
            {
                List<PreguntasPorFactor> lRestoRespuestas = GetRestoRespuestasPregunta(iStudyId, itemQuestion, sAnswersNotBeIncluded);

                lData2 = lData2.Union(lRestoRespuestas).ToList();
            }

            // The ids of all the study's questions limit the literal lookups below to this study.
            List<int> lQuestionIds = App.Current.DB
                            .Questions
                            .Where(x => x.StudyId == iStudyId)
                            .Select(x => x.QuestionId).ToList();

            // Each language-1 literal of a question writes Pregunta on every row of that question,
            // counted and added rows alike. If a question has several such literals, the last one
            // read wins.
            foreach (Literal itemLiteral in App.Current.DB
                                    .Literals
                                    .Where(x => lQuestionIds.Contains((int)x.QuestionId) && x.LanguageId == 1)
                                    .ToList())
            {
                lData2.Where(x => x.QuestionId == itemLiteral.QuestionId).ToList().ForEach(a => { a.Pregunta = itemLiteral.LiteralText; });
            }

            // Uses the answers of the study's questions to pick the answer literals below.
            List<int> lAnswerIds = App.Current.DB
                .Answers
                .Where(x => lQuestionIds.Contains(x.QuestionId))
                .Select(x => x.AnswerId).ToList();

            // Writes Respuesta on every row of the answer, with the same last-one-wins rule as the
            // question texts.
            foreach (Literal itemLiteral in App.Current.DB
                                .Literals
                                .Where(x => lAnswerIds.Contains((int)x.AnswerId) && x.LanguageId == 1)
                                .ToList())
            {
                lData2.Where(x => x.AnswerId == itemLiteral.AnswerId).ToList().ForEach(a => { a.Respuesta = itemLiteral.LiteralText; });
            }

            // Codes 21 and 22 are reported under factor 3 and code 19 under factor 9, matching the
            // grouping in GetDatosPreguntasPorFactor.
            lData2.Where(x => x.Code == "21").ToList().ForEach(a => { a.FactorId = 3; });
            lData2.Where(x => x.Code == "22").ToList().ForEach(a => { a.FactorId = 3; });
            lData2.Where(x => x.Code == "19").ToList().ForEach(a => { a.FactorId = 9; });

            return lData2;
        }


        #endregion

    }
}
