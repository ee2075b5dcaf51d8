/*
 * Writes small PDFs with iTextSharp into a temporary folder and passes them to ReportClasses. It
 * then reopens the output with PdfReader to check the file name, page order, title and
 * permissions. Each test gets its own folder, created in the constructor and deleted with all its
 * files in Dispose.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Welronia.Fpsico.Helpers;
using Xunit;

namespace Welronia.Fpsico.Tests
{
    /// <summary>
    /// The last step of every PDF the program writes: merge, metadata and encryption.
    /// </summary>
    public class ReportClassesTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh folder name.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ReportClassesTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string NewPdf(string name, int pages)
        {
            string path = Path.Combine(_folder, name);
            using (var stream = new FileStream(path, FileMode.Create))
            {
                var document = new Document(PageSize.A4);
                PdfWriter.GetInstance(document, stream);
                document.Open();
                // A NewPage after the last paragraph adds no blank page, because iText skips empty
                // pages, so the file has exactly the number of pages asked for.
                for (int i = 1; i <= pages; i++)
                {
                    document.Add(new Paragraph($"{name} {i}"));
                    document.NewPage();
                }
                document.Close();
            }
            return path;
        }

        [Fact]
        public void EncryptedCopyOnlyAllowsPrintingAndTakesTheNextFreeNameWhileTheFileIsInUse()
        {
            string source = NewPdf("source.pdf", 1);
            string target = Path.Combine(_folder, "Encuesta");
            var reportClasses = new ReportClasses();

            Assert.Equal(target + ".pdf", reportClasses.EncryptPdf(source, target));
            // FileShare.None keeps the first copy locked, so the second call has to write under
            // the next name, " (0)".
            using (new FileStream(target + ".pdf", FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Assert.Equal(target + " (0).pdf", reportClasses.EncryptPdf(source, target));
            }

            var reader = new PdfReader(target + " (0).pdf");
            Assert.True(reader.IsEncrypted());
            // The mask keeps only three flags: printing must be set, and copying and modifying
            // must be cleared.
            Assert.Equal(PdfWriter.ALLOW_PRINTING, reader.Permissions & (PdfWriter.ALLOW_PRINTING | PdfWriter.ALLOW_COPY | PdfWriter.ALLOW_MODIFY_CONTENTS));
            reader.Close();

            // A folder that is missing is an error, not a reason to try other names.
            var missingFolder = Task.Run(() => reportClasses.EncryptPdf(source, Path.Combine(_folder, "Falta", "Encuesta")));
            // Task.Wait wraps the error in an AggregateException. If EncryptPdf kept trying names,
            // Wait would return false after 30 seconds without throwing, and Assert.Throws would
            // fail.
            Assert.IsType<DirectoryNotFoundException>(Assert.Throws<AggregateException>(() => missingFolder.Wait(TimeSpan.FromSeconds(30))).InnerException);
        }

        [Fact]
        public void MergedReportHoldsBothDocumentsInOrderWithItsTitle()
        {
            string output = new ReportClasses().MergeAndEncrypt(NewPdf("first.pdf", 2), NewPdf("second.pdf", 1), Path.Combine(_folder, "Informe"), "ERP Informe agrupado");

            var reader = new PdfReader(output);
            Assert.Equal(Path.Combine(_folder, "Informe.pdf"), output);
            // Two pages of first.pdf and one of second.pdf make three, so page 3 must come from
            // the second document.
            Assert.Equal(3, reader.NumberOfPages);
            Assert.Contains("first.pdf 1", PdfTextOf(reader, 1));
            Assert.Contains("second.pdf 1", PdfTextOf(reader, 3));
            Assert.Equal("ERP Informe agrupado", reader.Info["Title"]);
            Assert.Equal(PdfWriter.ALLOW_PRINTING, reader.Permissions & (PdfWriter.ALLOW_PRINTING | PdfWriter.ALLOW_COPY));
            reader.Close();
        }

        private static string PdfTextOf(PdfReader reader, int page)
        {
            // Decodes the page's raw content stream, so the check finds the paragraph text as it
            // is written in the drawing operators, not as extracted text.
            return System.Text.Encoding.GetEncoding(1252).GetString(reader.GetPageContent(page));
        }
    }
}
