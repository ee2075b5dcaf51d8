/*
 * Maps the QuestionTemplate table: a question in a StudyTemplate with an Order, an optional
 * Factor, its AnswerTemplates and its Literal texts per language, from which Study copies
 * Questions and Answers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Welronia.Fpsico.Data
{
    [Table("QuestionTemplate")]
    public class QuestionTemplate
    {
        #region Constructors
        public QuestionTemplate()
        {
            this.AnswerTemplates = new HashSet<AnswerTemplate>();
            this.Literals = new HashSet<Literal>();
        }
        #endregion

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int QuestionTemplateId { get; set; }

        [StringLength(10)]
        public string Code { get; set; }

        public short Order { get; set; }
        public Nullable<int> StudyTemplateId { get; set; }

        /// <summary>
        /// Nullable, so a question template may have no Factor; the value is copied unchanged into
        /// Question.FactorId.
        /// </summary>
        public Nullable<short> FactorId { get; set; }

        public virtual ICollection<AnswerTemplate> AnswerTemplates { get; set; }
        public virtual Factor Factor { get; set; }
        public virtual ICollection<Literal> Literals { get; set; }
        public virtual StudyTemplate StudyTemplate { get; set; }
    }
}
