/*
 * Maps the SurveyAnswer table, which records which Answer a Survey chose for a Question.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Welronia.Fpsico.Data
{
    [Table("SurveyAnswer")]
    public class SurveyAnswer
    {
        /// <summary>
        /// The composite key, SurveyId then QuestionId, is set by the caller and allows one answer
        /// per question in each survey.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int SurveyId { get; set; }

        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int QuestionId { get; set; }

        public int AnswerId { get; set; }

        public virtual Answer Answer { get; set; }
        public virtual Question Question { get; set; }
        public virtual Survey Survey { get; set; }
    }
}
