/*
 * Maps the AnswerTemplate table: an answer option of a QuestionTemplate with a required short
 * Weight and its Literal texts, which Study.PopulateQuestionsTemplate copies into each new Answer.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Welronia.Fpsico.Data
{
    [Table("AnswerTemplate")]
    public class AnswerTemplate
    {
        public AnswerTemplate()
        {
            this.Literals = new HashSet<Literal>();
        }


        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int AnswerTemplateId { get; set; }

        public int QuestionTemplateId { get; set; }
        public short Weight { get; set; }


        public virtual QuestionTemplate QuestionTemplate { get; set; }
        public virtual ICollection<Literal> Literals { get; set; }
    }
}
