/*
 * Maps the Literal table: one required text in one Language, attached through nullable foreign
 * keys to a Question, Answer, QuestionTemplate, AnswerTemplate or Study.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Welronia.Fpsico.Data
{

    [Table("Literal")]
    public class Literal
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int LiteralId { get; set; }
        public short LanguageId { get; set; }

        [Required]
        public string LiteralText { get; set; }

        /// <summary>
        /// Every owner key is nullable; Study.AddLanguageTemplate sets none of them and ties each
        /// new literal to its owner by adding it to that owner's Literals collection.
        /// </summary>
        public Nullable<int> QuestionId { get; set; }
        public Nullable<int> AnswerId { get; set; }
        public Nullable<int> QuestionTemplateId { get; set; }
        public Nullable<int> AnswerTemplateId { get; set; }
        public Nullable<int> StudyId { get; set; }

        public virtual Answer Answer { get; set; }
        public virtual AnswerTemplate AnswerTemplate { get; set; }
        public virtual Language Language { get; set; }
        public virtual Question Question { get; set; }
        public virtual QuestionTemplate QuestionTemplate { get; set; }
        public virtual Study Study { get; set; }
    }
}
