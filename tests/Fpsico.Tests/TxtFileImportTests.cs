using System;
using System.IO;
using Welronia.Fpsico.Helpers;
using Xunit;

namespace Welronia.Fpsico.Tests
{
    /// <summary>
    /// Validation of an old-format .txt export before it is imported.
    /// </summary>
    public class TxtFileImportTests : IDisposable
    {
        private readonly string _path = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(_path);
        }

        private int Validate(params string[] lines)
        {
            File.WriteAllLines(_path, lines);
            return TxtFileImport.Validate(_path, 4);
        }

        [Fact]
        public void ValidFileGivesItsSurveyCount()
        {
            Assert.Equal(2, Validate("1. Sexo", "-Mujer", "-Hombre", "", "2. Turno", "-Mañana", "-Tarde", "-Noche", "****", "\"1\",\"23\",\"1234\"", "\"2\",\"11\",\"4321\"", ""));
        }

        [Fact]
        public void MalformedFilesAreRefused()
        {
            // An answer before any question.
            Assert.Equal(-1, Validate("-Mujer", "1. Sexo", "-Hombre", "****", "\"1\",\"1\",\"1234\""));
            // A question with no answers before the next one.
            Assert.Equal(-1, Validate("1. Sexo", "2. Turno", "-Tarde", "****", "\"1\",\"11\",\"1234\""));
            // A variable answer beyond the answers of its question.
            Assert.Equal(-1, Validate("1. Sexo", "-Mujer", "-Hombre", "****", "\"1\",\"3\",\"1234\""));
            // Fewer fixed answers than template questions.
            Assert.Equal(-1, Validate("1. Sexo", "-Mujer", "-Hombre", "****", "\"1\",\"2\",\"123\""));
            // A line that is none of the known kinds.
            Assert.Equal(-1, Validate("1. Sexo", "-Mujer", "Hombre", "****", "\"1\",\"1\",\"1234\""));
        }
    }
}
