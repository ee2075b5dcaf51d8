/*
 * Maps the Question table: a question in a required Study with its Answer options, translated
 * Literals and the SurveyAnswer rows that answer it, optionally tied to the QuestionTemplate it
 * was copied from.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Welronia.Fpsico.Data
{
    [Table("Question")]
    public class Question
    {
        #region Constructors
        public Question()
        {
            this.Answers = new HashSet<Answer>();
            this.Literals = new HashSet<Literal>();
            this.SurveyAnswers = new HashSet<SurveyAnswer>();
        }
        #endregion

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int QuestionId { get; set; }

        /// <summary>
        /// Limited to 10 characters, the same limit as QuestionTemplate.Code, which
        /// Study.PopulateQuestionsTemplate copies into it.
        /// </summary>
        [Required]
        [StringLength(10)]
        public string Code { get; set; }

        public short Order { get; set; }
        public int StudyId { get; set; }

        public Nullable<short> FactorId { get; set; }
        public bool IsVariable { get; set; }
        /// <summary>
        /// Null for questions not made from a template; Study.AddLanguageTemplate finds no template
        /// for them and adds no literals.
        /// </summary>
        public Nullable<int> QuestionTemplateId { get; set; }

        public virtual ICollection<Answer> Answers { get; set; }

        public virtual ICollection<Literal> Literals { get; set; }

        public virtual Study Study { get; set; }

        public virtual ICollection<SurveyAnswer> SurveyAnswers { get; set; }

        public virtual QuestionTemplate QuestionTemplate { get; set; }
    }
}
