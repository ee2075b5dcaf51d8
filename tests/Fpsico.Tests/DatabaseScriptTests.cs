/*
 * Reads the SQL scripts copied beside the test assembly under Database and checks the reference
 * rows in data.sql and one table definition in schema.sql. Rows turns each INSERT into one table
 * into a dictionary from column to value. The values are kept as strings, so ids are matched as
 * "1" rather than as numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Welronia.Fpsico.Tests
{
    /// <summary>
    /// The scripts that App runs into a new fpsico.mdb: the reference rows the reports rely on.
    /// </summary>
    public class DatabaseScriptTests
    {
        /// <summary>
        /// Group 1 is the table name, group 2 the column list and group 3 everything inside the
        /// VALUES brackets.
        /// </summary>
        private static readonly Regex Insert = new Regex(@"INSERT INTO \[(\w+)\] \(([^)]*)\) VALUES \((.*)\)");
        /// <summary>
        /// A value is either a quoted text, in which a doubled quote stays part of the text, or any
        /// run without commas or spaces.
        /// </summary>
        private static readonly Regex Value = new Regex(@"'(?:[^']|'')*'|[^,\s]+");

        private static string Script(string name) => File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", name));

        /// <summary>
        /// Statements are split on semicolons. Columns and values are then paired by position with
        /// Zip, which stops at the shorter list, and Trim removes only the outer quotes.
        /// </summary>
        private static List<Dictionary<string, string>> Rows(string table) =>
            Script("data.sql").Split(';')
                .Select(x => Insert.Match(x.Trim()))
                .Where(x => x.Success && x.Groups[1].Value == table)
                .Select(x => x.Groups[2].Value.Split(',').Select(c => c.Trim(' ', '[', ']'))
                    .Zip(Value.Matches(x.Groups[3].Value).Cast<Match>().Select(v => v.Value.Trim('\'')), (c, v) => new { c, v })
                    .ToDictionary(p => p.c, p => p.v))
                .ToList();

        [Fact]
        public void EverySumOfWeightsOfAFactorFallsInOneOfItsFourZones()
        {
            var factors = Rows("Factor");
            Assert.Equal(Enumerable.Range(1, 9).Select(x => x.ToString()), factors.Select(x => x["FactorId"]));
            Assert.Equal("CT", factors[2]["Code"]);
            Assert.Contains(factors, x => x["Code"] == "AU");
            Assert.Contains(factors, x => x["Code"] == "DP");
            Assert.Equal(new[] { "Verde", "Amarillo", "Naranja", "Rojo" }, Rows("Zone").Select(x => x["Colour"]));

            var answers = Rows("AnswerTemplate");
            foreach (var factor in factors.Select(x => x["FactorId"]))
            {
                // Holds every total the factor's answers can reach when one answer is taken per
                // question. For example, weights {0,3} and then {0,3} turn {0} into {0,3} and then
                // into {0,3,6}.
                var sums = new HashSet<int> { 0 };
                foreach (var question in Rows("QuestionTemplate").Where(x => x["FactorId"] == factor))
                {
                    var weights = answers.Where(x => x["QuestionTemplateId"] == question["QuestionTemplateId"]).Select(x => int.Parse(x["Weight"])).ToList();
                    Assert.NotEmpty(weights);
                    sums = new HashSet<int>(sums.SelectMany(x => weights.Select(w => x + w)));
                }

                var zones = Rows("FactorZone").Where(x => x["FactorId"] == factor).ToList();
                Assert.Equal(new[] { "1", "2", "3", "4" }, zones.Select(x => x["ZoneId"]));
                // Each reachable total must lie between RankFrom and RankTo, both ends included,
                // of one of the four zones.
                Assert.All(sums, sum => Assert.Contains(zones, x => int.Parse(x["RankFrom"]) <= sum && sum <= int.Parse(x["RankTo"])));
            }
        }

        [Fact]
        public void EveryTemplateQuestionAndAnswerHasASpanishText()
        {
            var literals = Rows("Literal").Where(x => x["LanguageId"] == "1").ToList();

            Assert.Contains(Rows("Language"), x => x["LanguageId"] == "1" && x["Code"] == "es-ES");
            // A literal row has a QuestionTemplateId column only when its INSERT names one, which
            // is why TryGetValue is used.
            Assert.All(Rows("QuestionTemplate"), x => Assert.Contains(literals, l => l.TryGetValue("QuestionTemplateId", out var id) && id == x["QuestionTemplateId"]));
            Assert.All(Rows("AnswerTemplate"), x => Assert.Contains(literals, l => l.TryGetValue("AnswerTemplateId", out var id) && id == x["AnswerTemplateId"]));
        }

        [Fact]
        public void QuestionTemplateColumnsStandInTheOrderGetQuestionTemplatesReadsThem()
        {
            Assert.Matches(@"CREATE TABLE \[QuestionTemplate\] \(QuestionTemplateId COUNTER [^,]*, Code TEXT\(10\), \[Order\] SHORT, StudyTemplateId LONG, FactorId SHORT\)", Script("schema.sql"));
        }
    }
}
