/*
 * Maps the FactorZone join table, which ties a Factor to a Zone and stores a short RankFrom/RankTo
 * pair for that pairing.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Welronia.Fpsico.Data
{
    [Table("FactorZone")]
    public class FactorZone
    {
        /// <summary>
        /// The key is FactorId then ZoneId, both supplied by the caller, so each factor-zone pair
        /// can occur only once.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short FactorId { get; set; }

        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short ZoneId { get; set; }

        public short RankFrom { get; set; }
        public short RankTo { get; set; }

        public virtual Factor Factor { get; set; }
        public virtual Zone Zone { get; set; }
    }
}
