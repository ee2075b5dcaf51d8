/*
 * Renders a study as a printable paper survey in PDF. Generate loads the chosen language's
 * resources and writes a front page of welcome text. It then lays out the variable questions,
 * followed by the other questions, as answer tables, moving a vertical cursor down each page.
 * PageEvents reads this object's fonts and ResourceDictionary to draw a header, page numbering and
 * rules on every page, so both must be set before the document opens. The finished file is
 * re-stamped with Title and Author metadata, passed to ReportClasses.EncryptPdf and then removed
 * with the other temporary file, and any failure is shown in a localized message box.
 */
using Welronia.Fpsico.Data;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using WPFSetup.Util;
using Image = iTextSharp.text.Image;

namespace Welronia.Fpsico.Helpers
{
    public class StudyToPdf
    {
        /// <summary>
        /// Set by Generate from languageId; GenerateQuestion uses it to pick each question and
        /// answer literal.
        /// </summary>
        public Language Language { get; set; }
        /// <summary>
        /// Loaded in Generate and read by the front page and by PageEvents, so it must be populated
        /// before doc.Open.
        /// </summary>
        public ResourceDictionary ResourceDictionary { get; set; }
        /// <summary>
        /// Helvetica with CP1252 encoding, not embedded; shared by the three fonts and by the
        /// footer width measurement.
        /// </summary>
        public BaseFont BaseFont { get; }
        public Font FontNormal { get; }
        public Font FontBold { get; }
        public Font FontSmall { get; }
        /// <summary>
        /// Layout in points. Content starts 80 below the top edge, and a question moves to a new
        /// page once its table would reach within 50 of the bottom.
        /// </summary>
        public const float ContentMarginTop = 80;
        public const float ContentMarginBottom = 50;
        public const float ContentMarginLeft = 50;
        public const float ContentMarginRight = 50;
        /// <summary>
        /// Used as the gap below each question table and also as the width of the answer-marking
        /// column.
        /// </summary>
        public const float ContentSpacing = 20;

        public StudyToPdf()
        {
            BaseFont = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
            FontNormal = new Font(BaseFont, 12, Font.NORMAL, BaseColor.Black);
            FontBold = new Font(BaseFont, 12, Font.BOLD, BaseColor.Black);
            FontSmall = new Font(BaseFont, 10, Font.NORMAL, BaseColor.Black);
        }

        public void Generate(int studyId, string path, int languageId)
        {
            // First throws when no language has this id, and because this runs before the try, the
            // exception reaches the caller instead of the message box.
            Language = App.Current.DB.Languages.First(x => x.LanguageId == languageId);
            ResourceDictionary = new ResourceDictionary();
            ResourceDictionary.Source = App.GetLanguageUri(Language.Code);

            // The first pass writes the PDF here without metadata.
            var tempPath = Path.GetTempFileName();
            try
            {
                // Generar el fichero PDF sin contraseña, por el momento
                using (var f = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var doc = new Document(new Rectangle(PageSize.A4));
                    // Define the page header
                    var pdfWriter = PdfWriter.GetInstance(doc, f);
                    // Attached before Open so that OnOpenDocument runs and creates the footer
                    // template.
                    pdfWriter.PageEvent = new PageEvents(this);

                    doc.Open();

                    // The front page ends with NewPage, so the questions start on page two.
                    GenerateFrontPage(doc, pdfWriter);

                    // Primero se imprimen las variables
                    var variables = App.Current.DB.Questions.Where(x => x.StudyId == studyId && x.IsVariable).OrderBy(x => x.Order);
                    // PDF coordinates grow upward from the bottom; on A4 (842 high) the cursor
                    // starts at 762.
                    float currentY = doc.PageSize.Height - ContentMarginTop;
                    foreach (var question in variables)
                    {
                        GenerateQuestion(doc, pdfWriter, question, ref currentY);
                    }

                    // Después, las preguntas que no son variables
                    var questions = App.Current.DB.Questions.Where(x => x.StudyId == studyId && !x.IsVariable).OrderBy(x => x.Order);
                    // Non-variable questions always begin on a fresh page with the cursor reset,
                    // even if the last variable page had room left.
                    currentY = doc.PageSize.Height - ContentMarginTop;
                    doc.NewPage();
                    foreach (var question in questions)
                    {
                        GenerateQuestion(doc, pdfWriter, question, ref currentY);
                    }

                    // Closing fires OnCloseDocument, which writes the total page count into the
                    // footer template.
                    doc.Close();
                }

                // Añadir los metadatos al fichero PDF
                var outPath = Path.GetTempFileName();
                var reader = new PdfReader(tempPath);
                // AVISO: aquí no se aplica el uso de un "using" pues es necesario que 
                // el final del documento se escriba correctamente. Puede dejarse un
                // documento corrupto si se ejecuta el método Dispose() del objeto
                // "stamper" antes del cierre del mismo mediante el método Close()
                using (var fs = new FileStream(outPath, FileMode.Create, FileAccess.ReadWrite))
                {
                    // The stamper copies the first-pass file into outPath, adding the metadata set
                    // below.
                    PdfStamper stamper = new PdfStamper(reader, fs);
                    var info = reader.Info;
                    info["Title"] = "Encuesta";
                    info["Author"] = "Example Organization";
                    // Starting from reader.Info keeps the existing entries and only overrides
                    // Title and Author.
                    stamper.MoreInfo = info;
                    // Cerrar el objeto Stamper
                    stamper.Close();
                    fs.Close();
                }

                // Encriptar fichero
                var rc = new ReportClasses();
                // The target is path without its extension, for example C:\out\study.pdf becomes
                // C:\out\study.
                rc.EncryptPdf(outPath, Path.GetDirectoryName(path) + @"\" + Path.GetFileNameWithoutExtension(path));

                // Borrado de ficheros temporales
                try { File.Delete(tempPath); }
                catch (Exception) { }
                try { File.Delete(outPath); }
                catch (Exception) { }
            }
            catch (Exception)
            {
                // Centers the following message box over the main window.
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(Application.Current.MainWindow);
                MessageBox.Show((string)Application.Current.FindResource("GeneratePDFError"), (string)Application.Current.FindResource("MBoxTitleGeneratePDF"), MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        private void GenerateFrontPage(Document doc, PdfWriter writer)
        {
            var welcomeText1 = (string)ResourceDictionary["WelcomeText1"];
            var welcomeText2 = (string)ResourceDictionary["WelcomeText2"];
            var welcomeText3 = (string)ResourceDictionary["WelcomeText3"];
            var welcomeText4 = (string)ResourceDictionary["WelcomeText4"];
            var welcomeTextBold = (string)ResourceDictionary["WelcomeTextBold"];

            var table = new PdfPTable(1);
            // The width is 80% of the page width less 100 points of margins; on A4 (595 wide) that
            // is (595-100)*0.8 = 396.
            table.TotalWidth = (doc.PageSize.Width - 100) * 0.8f;

            var cell = new PdfPCell();
            cell.Padding = 10;
            cell.AddElement(new Paragraph(welcomeText1, FontNormal));
            cell.AddElement(new Paragraph(welcomeText2, FontNormal));
            cell.AddElement(new Paragraph(welcomeText3, FontNormal));
            cell.AddElement(new Paragraph(welcomeText4, FontNormal));
            cell.AddElement(new Paragraph(welcomeTextBold, FontBold));

            table.AddCell(cell);

            float x = (doc.PageSize.Width - table.TotalWidth) / 2;
            // WriteSelectedRows takes the top edge, so centering the box vertically means adding
            // TotalHeight to its bottom. TotalHeight is known here because TotalWidth was set
            // first.
            float y = (doc.PageSize.Height - table.TotalHeight) / 2 + table.TotalHeight;
            // Drawn at absolute coordinates on DirectContent, outside the document's normal flow.
            table.WriteSelectedRows(0, -1, x, y, writer.DirectContent);

            doc.NewPage();
        }

        private void GenerateQuestion(Document doc, PdfWriter writer, Question question, ref float currentY)
        {
            // The columns are: code, text, marking box and option number. The question text spans
            // the last three columns.
            PdfPTable table = new PdfPTable(4);
            // The relative widths add up to 50 + (W-220) + 20 + 50 = W-100, which equals
            // TotalWidth, so they map one-to-one to points; on A4 the text column is 375.
            float col1Width = doc.PageSize.Width - 220;
            float[] widths = new float[] { 50, col1Width, ContentSpacing, 50 };
            table.SetWidths(widths);
            table.TotalWidth = doc.PageSize.Width - 100;

            PdfPCell cell = new PdfPCell(new Phrase(question.Code + ".", FontBold));
            cell.BorderWidth = 0f;
            cell.HorizontalAlignment = Element.ALIGN_RIGHT;
            table.AddCell(cell);

            // The null-conditional yields null text when the question has no literal in the
            // selected language.
            cell = new PdfPCell(new Phrase(question.Literals.FirstOrDefault(x => x.LanguageId == Language.LanguageId)?.LiteralText, FontBold));
            cell.BorderWidth = 0f;
            cell.Colspan = 3;
            table.AddCell(cell);

            // Options are numbered from 1 in AnswerId order.
            var count = 1;
            foreach (var answer in question.Answers.OrderBy(x => x.AnswerId))
            {
                // An empty borderless cell under the code column indents the answer text.
                cell = new PdfPCell();
                cell.BorderWidth = 0f;
                table.AddCell(cell);

                cell = new PdfPCell(new Phrase(answer.Literals.FirstOrDefault(x => x.LanguageId == Language.LanguageId)?.LiteralText, FontSmall));
                cell.BorderWidth = 0f;
                table.AddCell(cell);

                // Celda en blanco, con borde, para marcar la respuesta
                cell = new PdfPCell();
                table.AddCell(cell);

                // Número de opción (a la derecha)
                cell = new PdfPCell(new Phrase(count.ToString(), FontSmall));
                cell.BorderWidth = 0f;
                table.AddCell(cell);

                count++;
            }

            // Primero, comprueba si va a sobrepasar el alto de página. Si es así, crea una página nueva
            if (currentY - table.TotalHeight <= ContentMarginBottom)
            {
                doc.NewPage();
                currentY = doc.PageSize.Height - ContentMarginTop;
            }

            float x = ContentMarginLeft;
            float y = currentY;
            table.WriteSelectedRows(0, -1, x, y, writer.DirectContent);
            // Moves the cursor below the table plus the spacing, ready for the next question.
            currentY -= table.TotalHeight + ContentSpacing;
        }

        /// <summary>
        /// Turns a WPF image URI into an iTextSharp Image. It encodes the image to BMP in memory,
        /// reloads it as a System.Drawing bitmap and saves it again as BMP bytes.
        /// </summary>
        public static Image GetImage(string uriString)
        {
            BitmapImage bitmapImage = new BitmapImage(new Uri(uriString));
            using (var ms = new MemoryStream())
            {
                var bitmapEncoder = new BmpBitmapEncoder();
                bitmapEncoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                bitmapEncoder.Save(ms);

                // Disposed when the enclosing block ends, after the returned Image has been built
                // from tms.
                using var tempBitmap = new System.Drawing.Bitmap(ms);
                using (MemoryStream tms = new MemoryStream())
                {
                    tempBitmap.Save(tms, System.Drawing.Imaging.ImageFormat.Bmp);
                    return Image.GetInstance(tms.ToArray());
                }
            }
        }

    }

    /// <summary>
    /// Draws the header, page numbering and rules on each page of a StudyToPdf document.
    /// </summary>
    public class PageEvents : PdfPageEventHelper
    {
        private readonly StudyToPdf _parent;
        /// <summary>
        /// Set in OnOpenDocument and used by OnEndPage for all header and footer drawing.
        /// </summary>
        private PdfContentByte _cb;
        private readonly Image _logo;
        /// <summary>
        /// A 50x50 placeholder that is placed on every page and filled with the total page count
        /// only when the document closes.
        /// </summary>
        private PdfTemplate _footerTemplate;

        public PageEvents(StudyToPdf parent)
        {
            _parent = parent;

            // A pack URI to an image resource inside the running assembly.
            string logoString = string.Format("pack://application:,,,/{0};component/Images/Logo_SELNELIX.jpg", System.Reflection.Assembly.GetExecutingAssembly().GetName().Name);
            _logo = StudyToPdf.GetImage(logoString);
        }

        public override void OnOpenDocument(PdfWriter writer, Document document)
        {
            try
            {
                _cb = writer.DirectContent;
                // IO and document errors here are swallowed, which leaves _cb and _footerTemplate
                // unset for the later events.
                _footerTemplate = _cb.CreateTemplate(StudyToPdf.ContentMarginBottom, StudyToPdf.ContentMarginBottom);
            }
            catch (IOException)
            { }
            catch (DocumentException)
            { }
        }

        public override void OnEndPage(PdfWriter writer, Document document)
        {
            base.OnEndPage(writer, document);

            // Se toma la referencia al salto de página actual y se añade el encabezado
            PdfPTable tabHead = new PdfPTable(2);
            tabHead.TotalWidth = document.PageSize.Width - 100;

            var logoCell = new PdfPCell { HorizontalAlignment = Element.ALIGN_LEFT, BorderWidth = 0 };
            logoCell.AddElement(_logo);
            tabHead.AddCell(logoCell);

            var titleCell = new PdfPCell(new Paragraph((string)_parent.ResourceDictionary["PrintedSurveyTitle"],_parent.FontBold)) { HorizontalAlignment = Element.ALIGN_RIGHT, VerticalAlignment = Element.ALIGN_MIDDLE, BorderWidth = 0 };
            tabHead.AddCell(titleCell);

            // The resource is a format string that receives the current page number.
            string paging = string.Format((string)_parent.ResourceDictionary["PrintedSurveyPaging"], writer.PageNumber);
            // The width is measured at the same size 10 that is used to draw the text.
            float textWidth = _parent.BaseFont.GetWidthPoint(paging, 10);

            _cb.BeginText();
            _cb.SetFontAndSize(_parent.BaseFont, 10);
            // The x position is the page width minus (50 + width + 50). On A4 the text therefore
            // ends at 495, exactly where the template added below begins, with both on baseline
            // 30.
            _cb.SetTextMatrix(
            // pos x  
            (document.PageSize.GetRight(StudyToPdf.ContentMarginRight + textWidth + StudyToPdf.ContentMarginRight)),
            // pos y
            document.PageSize.GetBottom(30));
            _cb.ShowText(paging);
            _cb.EndText();
            // The total page count drawn into this template at close appears immediately after the
            // paging text.
            _cb.AddTemplate(_footerTemplate, document.PageSize.GetRight(100), document.PageSize.GetBottom(30));

            float tableMargin = document.PageSize.GetLeft(StudyToPdf.ContentMarginLeft);
            // GetTop(80 - h - 10) gives 842 - 70 + h on A4, so the header's top is at 772+h and
            // its bottom at 772, just above the rule at 767.
            float tableTopY = document.PageSize.GetTop(StudyToPdf.ContentMarginTop - tabHead.TotalHeight - 10);
            tabHead.WriteSelectedRows(0, -1, tableMargin, tableTopY, _cb);

            //Rule under header
            _cb.MoveTo(document.PageSize.GetLeft(StudyToPdf.ContentMarginLeft), document.PageSize.GetTop(75));
            _cb.LineTo(document.PageSize.GetRight(StudyToPdf.ContentMarginRight), document.PageSize.GetTop(75));
            _cb.Stroke();

            //Rule over footer
            _cb.MoveTo(document.PageSize.GetLeft(StudyToPdf.ContentMarginLeft), document.PageSize.GetBottom(45));
            _cb.LineTo(document.PageSize.GetRight(StudyToPdf.ContentMarginRight), document.PageSize.GetBottom(45));
            _cb.Stroke();
        }

        public override void OnCloseDocument(PdfWriter writer, Document document)
        {
            base.OnCloseDocument(writer, document);

            // Necesario para el número total de pages
            _footerTemplate.BeginText();
            _footerTemplate.SetFontAndSize(_parent.BaseFont, 10);
            _footerTemplate.SetTextMatrix(0, 0);
            // PageNumber has already moved past the last page at close, hence the minus one. Every
            // page shows this total because they all share the template.
            _footerTemplate.ShowText((writer.PageNumber - 1).ToString());
            _footerTemplate.EndText();
        }
    }
}
