/*
 * Maps the Zone table: a zone of a required StudyTemplate with a required Description of up to 255
 * characters, an optional Colour of up to 100, and FactorZone rows holding its rank pair for each
 * Factor.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Welronia.Fpsico.Data
{
    [Table("Zone")]

    public class Zone
    {
        #region Constructors
        public Zone()
        {
            this.FactorZones = new HashSet<FactorZone>();
        }
        #endregion

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public short ZoneId { get; set; }

        [StringLength(100)]
        public string Colour { get; set; }

        [Required]
        [StringLength(255)]
        public string Description { get; set; }

        public int StudyTemplateId { get; set; }

        public virtual ICollection<FactorZone> FactorZones { get; set; }

        public virtual StudyTemplate StudyTemplate { get; set; }
    }
}
