using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Welronia.Fpsico.Helpers
{
    /// <summary>
    /// Line rules of the old-format .txt export. Before a line of asterisks come the variable
    /// questions, "1. Sexo", each followed by its answers, "-Mujer"; after it, one survey a line:
    /// "code","variable answers","fixed answers", each answer given as its 1-based position.
    /// </summary>
    public static class UtilsImportOldFormat
    {
        public const string isVariableQuestion = "isVariableQuestion";
        public const string isVariableAnswer = "isVariableAnswer";
        public const string isSeparatorAsterisks = "isSeparatorAsterisks";
        public const string isSurvey = "isSurvey";
        public const string isBlankLine = "isBlankLine";

        /// <summary>
        /// Tells which kind of line this is, each key holding "True" or "False". A survey line
        /// gives one digit for each variable question, within the count of its answers, and one
        /// digit for each fixed question.
        /// </summary>
        public static Dictionary<string, string> isLineOfTextValid(string line, bool haveReadAsterisks, int variableQuestionsCount, List<List<string>> variableAnswers)
        {
            string text = line.Trim();
            string[] fields = text.Split(',').Select(x => x.Replace("\"", "").Trim()).ToArray();

            bool survey = haveReadAsterisks && fields.Length >= 3
                && fields[1].Length == variableQuestionsCount
                && Enumerable.Range(0, variableQuestionsCount).All(i => i < variableAnswers.Count && fields[1][i] >= '1' && fields[1][i] - '0' <= variableAnswers[i].Count)
                && fields[2].Length > 0 && fields[2].All(char.IsDigit);

            return new Dictionary<string, string>
            {
                [isBlankLine] = (text.Length == 0).ToString(),
                [isSeparatorAsterisks] = (text.Length > 0 && text.All(x => x == '*')).ToString(),
                [isVariableQuestion] = (!haveReadAsterisks && Regex.IsMatch(text, @"^\d+\.")).ToString(),
                [isVariableAnswer] = (!haveReadAsterisks && text.StartsWith("-")).ToString(),
                [isSurvey] = survey.ToString()
            };
        }

        public static long ConvertToUnixTimestamp(DateTime date)
        {
            return (long)(date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        public static DateTime GetDateWithoutMilliseconds(DateTime date)
        {
            return date.AddTicks(-(date.Ticks % TimeSpan.TicksPerSecond));
        }
    }
}
