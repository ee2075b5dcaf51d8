/*
 * Maps one row of the Answer table: an answer option owned by a required Question, optionally
 * copied from an AnswerTemplate, with its translated Literal texts and the SurveyAnswer rows that
 * chose it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Welronia.Fpsico.Data
{
    [Table("Answer")]
    public class Answer
    {
        /// <summary>
        /// Sets both collections to empty sets, so literals and survey answers can be added before
        /// anything is loaded.
        /// </summary>
        public Answer()
        {
            this.Literals = new HashSet<Literal>();
            this.SurveyAnswers = new HashSet<SurveyAnswer>();
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int AnswerId { get; set; }

        public Nullable<short> Weight { get; set; }
        public int QuestionId { get; set; }
        public Nullable<int> AnswerTemplateId { get; set; }

        public virtual Question Question { get; set; }
        public virtual ICollection<Literal> Literals { get; set; }
        public virtual ICollection<SurveyAnswer> SurveyAnswers { get; set; }
        public virtual AnswerTemplate AnswerTemplate { get; set; }
    }
}
