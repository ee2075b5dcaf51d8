/*
 * Carries four settable values: Idioma as text and Completos, Incompletos and Total as integers.
 */
using Welronia.Fpsico.Helpers;
using System.Data.OleDb;

namespace Welronia.Fpsico.Models
{
    public class LanguagesInfo
    {
        public string Idioma { get; set; }
        public int Completos { get; set; }
        public int Incompletos { get; set; }
        public int Total { get; set; }
    }
}
