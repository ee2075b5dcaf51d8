/*
 * Maps the TemplateType table: a described type shared by many StudyTemplates, whose
 * TemplateTypeId is not generated by the database and must be assigned before saving.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Welronia.Fpsico.Data
{
    [Table("TemplateType")]
    public class TemplateType
    {
        public TemplateType()
        {
            this.StudyTemplates = new HashSet<StudyTemplate>();
        }
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short TemplateTypeId { get; set; }
        public string Description { get; set; }

        public virtual ICollection<StudyTemplate> StudyTemplates { get; set; }
    }
}
