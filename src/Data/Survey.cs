/*
 * Maps the Survey table: one survey of a required Study, with a date, an optional short Code, an
 * IsCompleted flag and the SurveyAnswer rows holding the chosen answers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Welronia.Fpsico.Data
{
    [Table("Survey")]
    public class Survey
    {
        #region Constructors
        public Survey()
        {
            this.SurveyAnswers = new HashSet<SurveyAnswer>();
        }
        #endregion

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int SurveyId { get; set; }

        public Nullable<short> Code { get; set; }
        public DateTime SurveyDate { get; set; }
        public int StudyId { get; set; }
        public bool IsCompleted { get; set; }

        public virtual Study Study { get; set; }
        public virtual ICollection<SurveyAnswer> SurveyAnswers { get; set; }
    }
}
