using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Welronia.Fpsico.Data;

namespace Welronia.Fpsico.Models
{
    /// <summary>
    /// A variable question of a study as the study screen edits it: its code, its text and the
    /// texts of its answers, in one language.
    /// </summary>
    public class AdminStudyDetailQuestion : IDataErrorInfo
    {
        private readonly Language _language;

        public AdminStudyDetailQuestion(Question question, Language language)
        {
            _language = language;
            Question = question;
            Text = GetLiteral(question.Literals, language);
            Answers = new ObservableCollection<Literal>(question.Answers.OrderBy(x => x.AnswerId).Select(x => GetLiteral(x.Literals, language)));
        }

        public Question Question { get; }

        public Literal Text { get; }

        public ObservableCollection<Literal> Answers { get; }

        public string Code
        {
            get { return Question.Code; }
            set { Question.Code = value; }
        }

        public string Error => null;

        public string this[string columnName] => columnName == nameof(Code) && string.IsNullOrWhiteSpace(Code) ? (string)Application.Current.FindResource("RequiredField") : null;

        public void AddAnswer()
        {
            var answer = new Answer();
            Question.Answers.Add(answer);
            Answers.Add(GetLiteral(answer.Literals, _language));
        }

        /// <summary>
        /// The text of the language among the literals, added empty when there is none.
        /// </summary>
        public static Literal GetLiteral(ICollection<Literal> literals, Language language)
        {
            var literal = literals.FirstOrDefault(x => x.LanguageId == language.LanguageId);
            if (literal == null)
            {
                literal = new Literal { LanguageId = language.LanguageId, Language = language, LiteralText = string.Empty };
                literals.Add(literal);
            }
            return literal;
        }
    }
}
