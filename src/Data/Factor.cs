/*
 * Maps the Factor table: a required Code and optional Description of up to 255 characters each, a
 * RankFrom/RankTo pair, and the StudyTemplate it belongs to, which FpsicoModel makes required.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Welronia.Fpsico.Data
{
    [Table("Factor")]
    public class Factor
    {
        public Factor()
        {
            // Zones are reached through FactorZone rows, each holding its own rank pair, not
            // through a direct many-to-many link.
            this.FactorZones = new HashSet<FactorZone>();
            this.QuestionTemplates = new HashSet<QuestionTemplate>();
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public short FactorId { get; set; }

        [Required]
        [StringLength(255)]
        public string Code { get; set; }

        [StringLength(255)]
        public string Description { get; set; }
        public int RankFrom { get; set; }
        public int RankTo { get; set; }
        public int StudyTemplateId { get; set; }

        public virtual StudyTemplate StudyTemplate { get; set; }
        public virtual ICollection<FactorZone> FactorZones { get; set; }
        public virtual ICollection<QuestionTemplate> QuestionTemplates { get; set; }
    }
}
