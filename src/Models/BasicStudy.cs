/*
 * Carries StudyId, Name and a State of type Data.StudyState as settable properties.
 */
using Welronia.Fpsico.Helpers;
using System.Data.OleDb;

namespace Welronia.Fpsico.Models
{
    public class BasicStudy
    {
        public int StudyId { get; set; }
        public string Name { get; set; }
        public Data.StudyState State { get; set; }
    }
}
