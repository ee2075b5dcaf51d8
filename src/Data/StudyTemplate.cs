/*
 * Maps the StudyTemplate table: a named template owning Factors, Zones and QuestionTemplates,
 * linked to the Studies made from it and to an optional TemplateType.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Welronia.Fpsico.Data
{
    [Table("StudyTemplate")]
    public class StudyTemplate
    {
        #region Constructors
        /// <summary>
        /// Every collection starts empty, so a template can be built in memory before it is saved.
        /// </summary>
        public StudyTemplate()
        {
            this.Factors = new HashSet<Factor>();
            this.QuestionTemplates = new HashSet<QuestionTemplate>();
            this.Studies = new HashSet<Study>();
            this.Zones = new HashSet<Zone>();
            this.Languages = new HashSet<Language>();
        }
        #endregion


        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int StudyTemplateId { get; set; }
        [Required]
        public string Name { get; set; }
        public short? TemplateTypeId { get; set; }
        public virtual ICollection<Factor> Factors { get; set; }
        public virtual ICollection<QuestionTemplate> QuestionTemplates { get; set; }
        public virtual ICollection<Study> Studies { get; set; }
        public virtual TemplateType TemplateType { get; set; }
        public virtual ICollection<Zone> Zones { get; set; }
        /// <summary>
        /// Many-to-many through the StudyTemplateLanguage join table set up in FpsicoModel;
        /// Study.AddLanguageTemplate reads this template's literals one language at a time.
        /// </summary>
        public virtual ICollection<Language> Languages { get; set; }
    }
}
