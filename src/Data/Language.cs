using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Welronia.Fpsico.Data
{
    /// <summary>
    /// Contiene la informacion de la entidad Idioma
    /// </summary>
    [Table("Language")]
    public class Language
    {
        #region Constructors
        /// <summary>
        /// Collections start empty so that AddLanguageTemplate can add to them before saving.
        /// </summary>
        public Language()
        {
            this.Literals = new HashSet<Literal>();
            this.Studies = new HashSet<Study>();
            this.StudyTemplates = new HashSet<StudyTemplate>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Id del idioma
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public short LanguageId { get; set; }

        /// <summary>
        /// Codigo del idioma
        /// </summary>
        [StringLength(50)]
        public string Code { get; set; }

        /// <summary>
        /// Descripcion del idioma
        /// </summary>
        [StringLength(255)]
        public string Description { get; set; }

        /// <summary>
        /// Indica si se ha añadido y completado el estudio en ese idioma con otros estados posibles en desarrollo para futuras mejoras
        /// </summary>
        public bool Finished { get; set; }
        /// <summary>
        /// Lista de literales del idioma
        /// </summary>
        public virtual ICollection<Literal> Literals { get; set; }

        /// <summary>
        /// Lista de estudios del idioma
        /// </summary>
        public virtual ICollection<Study> Studies { get; set; }

        /// <summary>
        /// Lista de plantillas del idioma
        /// </summary>
        public virtual ICollection<StudyTemplate> StudyTemplates { get; set; }
        #endregion
    }
}
