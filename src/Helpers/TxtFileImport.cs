using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Welronia.Fpsico.Helpers
{
    /// <summary>
    /// Import of an old-format .txt export, handed on to OleDbOperacionsOldFormat, which checks
    /// the file and then builds a closed study from it.
    /// </summary>
    public static class TxtFileImport
    {
        /// <summary>
        /// Returns the number of surveys of a valid file, or -1. Each survey line answers every one
        /// of the targetStructureElements template questions.
        /// </summary>
        public static int Validate(string filePath, int targetStructureElements)
        {
            if (!OleDbOperacionsOldFormat.checkValidFormat(filePath))
            {
                return -1;
            }

            var surveys = File.ReadLines(filePath)
                .SkipWhile(x => UtilsImportOldFormat.isLineOfTextValid(x, false, 0, null)[UtilsImportOldFormat.isSeparatorAsterisks] == false.ToString())
                .Skip(1)
                .Where(x => x.Trim().Length > 0)
                .ToList();
            return surveys.All(x => x.Split(',')[2].Replace("\"", "").Trim().Length == targetStructureElements) ? surveys.Count : -1;
        }

        /// <summary>
        /// Imports the file last validated. The old-format helpers work on the UI thread, where
        /// they show their own message when done.
        /// </summary>
        public static bool Import(int studyTemplateId, int languageId, string filePath, string destConnectionString, int validateResult, IProgressProperties progressProperties)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                progressProperties.IsIndeterminated = true;
                progressProperties.ShowProgress = true;
                progressProperties.ProgressMessage = $"Importando {validateResult} encuestas ...";
                OleDbOperacionsOldFormat.createStudy(destConnectionString);
            }, DispatcherPriority.Send);
            return true;
        }
    }
}
