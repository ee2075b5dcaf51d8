/*
 * Builds a study in memory and loads it into AdminManualAnswersModel grids, one for fixed
 * questions and one for variable ones. It then checks the row layout, the cells filled from a
 * saved survey and the validation of typed values. NewStudy makes the questions and Grid calls
 * LoadStudy. LoadSurvey, ValidateSurvey, GetIsCompleted and ClearValues all work on grids built
 * that way.
 */
using System.Linq;
using Welronia.Fpsico.Data;
using Welronia.Fpsico.Models;
using Xunit;

namespace Welronia.Fpsico.Tests
{
    /// <summary>
    /// The grids of the manual entry of paper surveys.
    /// </summary>
    public class AdminManualAnswersModelTests
    {
        /// <summary>
        /// Adds questions in descending Order, so the grid has to sort them itself. An i above 0
        /// gives fixed question F{i}, while 0 and -1 give variable questions V0 and V1 with Orders
        /// 0 and -1. Every question gets four answers, with ids counted across the whole study from
        /// 1, so F3 holds 1 to 4 and F1 holds 9 to 12 when fixedQuestions is 3.
        /// </summary>
        private static Study NewStudy(int fixedQuestions)
        {
            var study = new Study { StudyId = 1 };
            int answerId = 0;
            for (int i = fixedQuestions; i >= -1; i--)
            {
                var question = new Question { QuestionId = 100 + i, Code = i > 0 ? $"F{i}" : $"V{-i}", Order = (short)i, IsVariable = i <= 0 };
                for (int j = 0; j < 4; j++)
                {
                    question.Answers.Add(new Answer { AnswerId = ++answerId, QuestionId = question.QuestionId });
                }
                study.Questions.Add(question);
            }
            return study;
        }

        private static AdminManualAnswersModel Grid(Study study, bool variable)
        {
            var grid = new AdminManualAnswersModel();
            grid.LoadStudy(study, variable);
            return grid;
        }

        [Fact]
        public void FirstRowHoldsTheHeaderAndTenQuestionsAndLaterRowsFourteenInQuestionOrder()
        {
            var study = NewStudy(25);

            var grid = Grid(study, false);

            // Twenty-five fixed questions fill the header plus 10 cells, then 14, then the last 1.
            // Each cell's MaxValue equals the question's four answers.
            Assert.Equal(new[] { 11, 14, 1 }, grid.Rows.Select(x => x.Cells.Count));
            Assert.True(grid.Rows[0].Cells[0].IsHeader);
            Assert.Equal("PREGUNTAS FIJAS", grid.Rows[0].Cells[0].Code);
            Assert.Equal(Enumerable.Range(1, 25).Select(x => $"F{x}"), grid.Rows.SelectMany(x => x.Cells).Where(x => !x.IsHeader).Select(x => x.Code));
            Assert.All(grid.Rows.SelectMany(x => x.Cells).Where(x => !x.IsHeader), x => Assert.Equal(4, x.MaxValue));
            // V1 has Order -1 and V0 has Order 0, so variable cells also run in ascending Order.
            Assert.Equal(new[] { "PREGUNTAS VARIABLES", "V1", "V0" }, Grid(study, true).Rows.Single().Cells.Select(x => x.Code));
        }

        [Fact]
        public void LoadedSurveyShowsEachAnswerAtItsPositionAndLeavesUnansweredQuestionsEmpty()
        {
            var study = NewStudy(3);
            var first = study.Questions.Single(x => x.Code == "F1");
            var third = study.Questions.Single(x => x.Code == "F3");
            var survey = new Survey { Code = 7 };
            // AnswerId 11, the third answer of F1, should show as 3, and AnswerId 1, the first
            // answer of F3, as 1. A cell shows the answer's position within its question, not its
            // id.
            survey.SurveyAnswers.Add(new SurveyAnswer { QuestionId = first.QuestionId, AnswerId = first.Answers.ElementAt(2).AnswerId });
            survey.SurveyAnswers.Add(new SurveyAnswer { QuestionId = third.QuestionId, AnswerId = third.Answers.ElementAt(0).AnswerId });
            // Survey 6 comes first in the list, so the load has to find the survey by code 7.
            study.Surveys.Add(new Survey { Code = 6 });
            study.Surveys.Add(survey);
            var grid = Grid(study, false);

            grid.LoadSurvey(study, false, 7);

            Assert.Equal(new int?[] { null, 3, null, 1 }, grid.Rows.Single().Cells.Select(x => x.Value));
            Assert.False(grid.GetIsCompleted());
        }

        [Fact]
        public void OutOfRangeValuesAreReportedAndClearedWhileEmptyCellsOnlyLeaveTheSurveyIncomplete()
        {
            var study = NewStudy(3);
            var fixedGrid = Grid(study, false);
            var variableGrid = Grid(study, true);
            var cells = fixedGrid.Rows.Single().Cells;
            var variableCells = variableGrid.Rows.Single().Cells;

            // F1 at 5 is above MaxValue 4 and F2 at 0 is below 1, while F3 at 4 is the top valid
            // value. Variable V0 is left empty.
            cells[1].Value = 5;
            cells[2].Value = 0;
            cells[3].Value = 4;
            variableCells[1].Value = 1;

            // Only out-of-range cells are listed, by code. The empty V0 is not reported and only
            // keeps the variable grid incomplete.
            Assert.Equal(new[] { "F1", "F2" }, AdminManualAnswersModel.ValidateSurvey(study, variableGrid, fixedGrid));
            Assert.True(cells[1].HasErrors);
            Assert.False(cells[3].HasErrors);
            Assert.False(variableGrid.GetIsCompleted());

            variableCells[2].Value = 4;
            Assert.True(variableGrid.GetIsCompleted());

            // ClearValues has to reset the error flags as well, since afterwards no cell may keep
            // HasErrors.
            fixedGrid.ClearValues();
            Assert.Empty(AdminManualAnswersModel.ValidateSurvey(study, variableGrid, fixedGrid));
            Assert.All(cells, x => Assert.False(x.HasErrors));
            Assert.All(cells.Skip(1), x => Assert.Null(x.Value));
        }
    }
}
