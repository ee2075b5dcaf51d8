/*
 * Property-only carriers for factor statistics: raw samples per factor, summary figures (mean,
 * median, standard deviation) with a rank label, per-factor answer counts for each question, and a
 * comparison summary. None of these classes holds logic.
 */
using System;
using System.Data.SqlClient;

namespace Welronia.Fpsico.Helpers
{
    public class SamplesFactor
    {

        public Int16 FactorId { get; set; }
        public Double Sample { get; set; }
        public string Rank { get; set; }
    }

    public class StatisticData
    {
        public Int16 FactorId { get; set; }

        public double Mean { get; set; }

        public string Rank { get; set; }

        public double Median { get; set; }

        public double StandardDeviation { get; set; }
    }


    public class PreguntasPorFactor
    {

        public string Code { get; set; }

        public string Pregunta { get; set; }
        public string Respuesta { get; set; }
        public int Count { get; set; }
        public int QuestionId { get; set; }
        public int AnswerId { get; set; }
        public string AU { get; set; }
        public int SurveyId { get; set; }
        public Int16 FactorId { get; set; }
	}
    /// <summary>
    /// Repeats the fields of ValoracionResumenEstudio, spelled with Int16/Int32, and adds SurveyId,
    /// AU, AUId and MinorValue.
    /// </summary>
    public class ComparativoResumen
    {
        public Int32 StudyId { get; set; }
        public Int32 SurveyId { get; set; }
        public Int16 FactorId { get; set; }
        public string Code { get; set; }
        public Int32 TotalWeight { get; set; }
        public Int16 ZoneId { get; set; }
        public Int32 Workers { get; set; }
        public double Percent { get; set; }
        public string AU { get; set; }
        public Int32 AUId { get; set; }
        public Boolean MinorValue { get; set; }
    }


}
