/*
 * Builds a StudyTemplate in memory with two template questions and their weighted answers. It
 * checks that PopulateQuestionsTemplate copies them into the study's Questions and Answers, and
 * that AddLanguageTemplate copies the template texts of a language. The second test adds a
 * variable question and a language without texts to show which questions and languages receive
 * literals.
 */
using System.Linq;
using Welronia.Fpsico.Data;
using Xunit;

namespace Welronia.Fpsico.Tests
{
    /// <summary>
    /// A new study built from the template: its questions and weighted answers, then the texts of a
    /// language.
    /// </summary>
    public class StudyTests
    {
        private static readonly Language Spanish = new Language { LanguageId = 1, Code = "es-ES" };

        /// <summary>
        /// Each question takes an Order equal to its id and one literal in language 1. Each answer
        /// gets its own weight and its own literal in language 1.
        /// </summary>
        private static QuestionTemplate Template(int id, string code, short factorId, string text, params (int Id, short Weight, string Text)[] answers)
        {
            var question = new QuestionTemplate { QuestionTemplateId = id, Code = code, Order = (short)id, FactorId = factorId };
            question.Literals.Add(new Literal { LanguageId = 1, LiteralText = text });
            foreach (var answer in answers)
            {
                var answerTemplate = new AnswerTemplate { AnswerTemplateId = answer.Id, QuestionTemplateId = id, Weight = answer.Weight };
                answerTemplate.Literals.Add(new Literal { LanguageId = 1, LiteralText = answer.Text });
                question.AnswerTemplates.Add(answerTemplate);
            }
            return question;
        }

        private static Study NewStudy()
        {
            var template = new StudyTemplate { StudyTemplateId = 1 };
            template.QuestionTemplates.Add(Template(1, "3", 2, "¿Decide sus pausas?", (1, 0, "Siempre"), (2, 3, "Nunca")));
            // The empty question and answer texts here are expected to come out as "-" in the
            // study.
            template.QuestionTemplates.Add(Template(2, "23", 3, "", (3, 3, "Siempre"), (4, 0, "")));
            return new Study { StudyTemplate = template };
        }

        [Fact]
        public void NewStudyTakesTheTemplateQuestionsAnswersAndSpanishTexts()
        {
            var study = NewStudy();

            // Texts are added after the questions, to the questions the study already holds.
            study.PopulateQuestionsTemplate();
            study.AddLanguageTemplate(Spanish);

            Assert.Equal(new[] { "3", "23" }, study.Questions.Select(x => x.Code));
            Assert.All(study.Questions, x => Assert.False(x.IsVariable));
            Assert.Equal(new short?[] { 2, 3 }, study.Questions.Select(x => x.FactorId));
            Assert.Equal(new short?[] { 0, 3, 3, 0 }, study.Questions.SelectMany(x => x.Answers).Select(x => x.Weight));
            // AnswerTemplateId links each copied answer back to its template answer, 1 to 4 in
            // template order.
            Assert.Equal(new[] { 1, 2, 3, 4 }, study.Questions.SelectMany(x => x.Answers).Select(x => x.AnswerTemplateId.Value));
            Assert.Contains(Spanish, study.Languages);
            Assert.Equal(new[] { "¿Decide sus pausas?", "-" }, study.Questions.Select(x => x.Literals.Single().LiteralText));
            Assert.Equal(new[] { "Siempre", "Nunca", "Siempre", "-" }, study.Questions.SelectMany(x => x.Answers).Select(x => x.Literals.Single().LiteralText));
        }

        [Fact]
        public void TextsAreTakenOnlyForTemplateQuestionsInTheTemplatesLanguages()
        {
            var study = NewStudy();
            study.PopulateQuestionsTemplate();
            var variable = new Question { Code = "V1", IsVariable = true };
            variable.Answers.Add(new Answer());
            study.Questions.Add(variable);

            // Language 2 has no template literals, so nothing gets a text, yet the language is
            // still added, as the count of 2 below shows.
            study.AddLanguageTemplate(new Language { LanguageId = 2 });

            Assert.All(study.Questions, x => Assert.Empty(x.Literals));
            Assert.All(study.Questions.SelectMany(x => x.Answers), x => Assert.Empty(x.Literals));

            study.AddLanguageTemplate(Spanish);

            // The variable question has no template to take texts from, so it stays without
            // literals even for Spanish.
            Assert.Empty(variable.Literals);
            Assert.Empty(variable.Answers.Single().Literals);
            Assert.Equal(2, study.Languages.Count);
        }
    }
}
