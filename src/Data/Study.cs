/*
 * Maps the Study table and holds the logic that fills a study from its StudyTemplate.
 * PopulateQuestionsTemplate copies every QuestionTemplate and its AnswerTemplates into new
 * Question and Answer objects, and AddLanguageTemplate then copies, for one language, the template
 * literal texts onto those questions and answers by matching their template ids. Both need
 * StudyTemplate, its QuestionTemplates and their AnswerTemplates and Literals loaded, and
 * AddLanguageTemplate only reaches questions already in Questions, so it must follow
 * PopulateQuestionsTemplate for the copied questions to get texts.
 */
using Welronia.Fpsico.Helpers;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Welronia.Fpsico.Data
{
    [Table("Study")]
    public class Study
    {
        #region Constructors
        public Study()
        {
            this.Literals = new HashSet<Literal>();
            this.Questions = new HashSet<Question>();
            this.Surveys = new HashSet<Survey>();
            this.Languages = new HashSet<Language>();
        }
        #endregion
        #region Properties
        /// <summary>
        /// Id del estudio
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int StudyId { get; set; }
        /// <summary>
        /// Nombre del estudio
        /// </summary>
        [Required]
        public string Name { get; set; }
        public int? StudyTemplateId { get; set; }

        /// <summary>
        /// Poblacion asignada al estudio
        /// </summary>
        public int? Population { get; set; }

        public StudyState State { get; set; }

		[StringLength(100)]
		public string Description { get; set; }

		/// <summary>
		/// Literales que conforman el estudio
		/// </summary>
		public virtual ICollection<Literal> Literals { get; set; }

        /// <summary>
        /// Preguntas del estudio
        /// </summary>
        public virtual ICollection<Question> Questions { get; set; }
        /// <summary>
        /// Plantilla del estudio
        /// </summary>
        public virtual StudyTemplate StudyTemplate { get; set; }

        /// <summary>
        /// Cuestionarios almacenados del estudio
        /// </summary>
        public virtual ICollection<Survey> Surveys { get; set; }

        /// <summary>
        /// Idiomas añadidos al estudio
        /// </summary>
        public virtual ICollection<Language> Languages { get; set; }

        /// <summary>
        /// Counts whatever is in Surveys; a new Study starts with an empty set, so this is 0 until
        /// surveys are added or loaded.
        /// </summary>
        public int SurveyCount { get { return Surveys.Count; }  }
        #endregion
        #region Methods
        /// <summary>
        /// Añade las preguntas y respuestas del cuestionario de la plantilla al estudio
        /// NO AÑADE LITERALES
        /// </summary>
        public void PopulateQuestionsTemplate()
        {

            // StudyTemplate must be set or this throws a NullReferenceException; an empty
            // QuestionTemplates collection adds nothing.
            foreach (var questionTemplate in StudyTemplate.QuestionTemplates)
            {

                // StudyId is not set here; the question is tied to this study by being added to
                // Questions, and IsVariable is always false for copied questions.
                Question newQuestion = new Question
                {
                    QuestionTemplateId = questionTemplate.QuestionTemplateId,
                    QuestionTemplate = questionTemplate,
                    Code = questionTemplate.Code,
                    Order = questionTemplate.Order,
                    FactorId = questionTemplate.FactorId,
                    IsVariable = false,
                };

                // Questions is a HashSet of entities compared by reference, so running this method
                // twice adds a second copy of every question.
                this.Questions.Add(newQuestion);

                foreach (var answerTemplate in questionTemplate.AnswerTemplates)
                {
                    // Weight converts from the template's short to Answer's nullable short;
                    // QuestionId is left to the Answers collection link.
                    Answer newAnswer = new Answer
                    {
                        AnswerTemplateId = answerTemplate.AnswerTemplateId,
                        AnswerTemplate = answerTemplate,
                        Weight = answerTemplate.Weight,

                    };
                    newQuestion.Answers.Add(newAnswer);
                }
            }
        }
        /// <summary>
        /// Metodo que se encarga de añadir los nuevos literales traducidos a traves de Plantilla
        /// </summary>
        /// <param name="language">Idioma actual con el que se pretende añadir los literales provinientes de la plantilla al estudio</param>
        public void AddLanguageTemplate(Language language)
        {
            // Languages is a HashSet, so adding the same Language instance again keeps one entry.
            Languages.Add(language);

            foreach (Question question in Questions)
            {
                // Matches by template id: a question with QuestionTemplateId 7 gets template 7,
                // while a null id never equals an int, so nothing matches and the question is
                // skipped.
                QuestionTemplate questionTemplate = StudyTemplate.QuestionTemplates.FirstOrDefault(x => x.QuestionTemplateId == question.QuestionTemplateId);

                if (questionTemplate != null)
                {
                    Literal literalQuestion = questionTemplate.Literals.FirstOrDefault(x => x.LanguageId == language.LanguageId);

                    if (literalQuestion != null)
                    {
                        // Null or empty template text is stored as "-", keeping LiteralText
                        // non-empty for its Required check; an empty template literal in language
                        // 2 gives a new literal with LanguageId 2 and text "-".
                        question.Literals.Add(new Literal
                        {
                            LanguageId = language.LanguageId,
                            Language = language,
                            LiteralText = !string.IsNullOrEmpty(literalQuestion.LiteralText) ? literalQuestion.LiteralText : "-",
                            LiteralId = TempIds.GetId()
                        });
                    }

                    foreach (Answer answer in question.Answers)
                    {
                        // Each answer is looked up only among its own question template's
                        // AnswerTemplates, and its literal is copied the same way as the
                        // question's.
                        AnswerTemplate answerTemplate = questionTemplate.AnswerTemplates.FirstOrDefault(x => x.AnswerTemplateId == answer.AnswerTemplateId);

                        if (answerTemplate != null)
                        {
                            Literal literalAnswer = answerTemplate.Literals.FirstOrDefault(x => x.LanguageId == language.LanguageId);

                            if (literalAnswer != null)
                            {
                                answer.Literals.Add(new Literal
                                {
                                    LanguageId = language.LanguageId,
                                    Language = language,
                                    LiteralText = !string.IsNullOrEmpty(literalAnswer.LiteralText) ? literalAnswer.LiteralText : "-",
                                    LiteralId = TempIds.GetId()
                                });
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
