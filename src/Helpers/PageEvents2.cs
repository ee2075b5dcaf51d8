/*
 * Draws a running header and footer on each page of a PDF report through iTextSharp page events.
 * The constructor loads the logo and a Helvetica font. OnOpenDocument keeps the writer's direct
 * content and creates an empty template. OnEndPage then draws the logo table, a paging line, that
 * template and two footer lines. OnCloseDocument finally writes the total page count into the
 * template, so the number appears on every page at once. OnOpenDocument must run before OnEndPage,
 * since _cb and _footerTemplate are only set there.
 */
using System.IO;
using System.Reflection;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Welronia.Fpsico.Helpers
{
    public class PageEvents2 : PdfPageEventHelper
    {
        private readonly GeneralReportToPdf _parent;
        private PdfContentByte _cb;
        private readonly ReportClasses rc;
        private Image _logo;
        /// <summary>
        /// Offset added to every printed page number and to the total. With 3, this writer's first
        /// page is labelled 4.
        /// </summary>
        public int numPagesPart1;
        public string sTitle, sFileName;

        // templates for total page number
        private PdfTemplate _footerTemplate;

        public PageEvents2(GeneralReportToPdf parent)
        {
            rc = new ReportClasses();
            rc.BaseFont = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
            _parent = parent;

            string logoURI = $"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/Images/Logo_SELNELIX.jpg";
            _logo = rc.GetImage(logoURI);
        }


        public override void OnOpenDocument(PdfWriter writer, Document document)
        {
            try
            {
                _cb = writer.DirectContent;
                // Starts empty. It is drawn on each page and only filled with the page total when
                // the document closes.
                _footerTemplate = _cb.CreateTemplate(800, 450);
            }
            catch (DocumentException)
            {
            }
            catch (IOException)
            {
            }
        }


        public override void OnEndPage(PdfWriter writer, Document document)
        {
            base.OnEndPage(writer, document);

            //define table
            PdfPTable tabHeader = new PdfPTable(2);
            // The table is the page width less 166 points. The 33:67 ratio gives the logo a third
            // of that.
            tabHeader.TotalWidth = document.PageSize.Width - 166;
            tabHeader.SetWidths(new float[] { 33, 67 });

            //Add logo image
            PdfPCell cellLogo = new PdfPCell();
            cellLogo.HorizontalAlignment = Element.ALIGN_LEFT;
            cellLogo.BorderWidth = 0;
            cellLogo.AddElement(_logo);
            tabHeader.AddCell(cellLogo);

            //Add right cell with document's name
            PdfPCell cellTitle = new PdfPCell(new Paragraph("", rc.FontBold));
            cellTitle.HorizontalAlignment = Element.ALIGN_RIGHT;
            cellTitle.VerticalAlignment = Element.ALIGN_MIDDLE;
            cellTitle.BorderWidth = 0;
            tabHeader.AddCell(cellTitle);

            //Header text: "Página 1 de 5
            string sText = string.Format((string)_parent.ResourceDictionary["PrintedSurveyPaging"], writer.PageNumber + numPagesPart1);
            float textSize = rc.BaseFont.GetWidthPoint(sText, 10);

            _cb.BeginText();
            _cb.SetFontAndSize(rc.BaseFont, 10);
            // Subtracting the measured text width right-aligns the line at a fixed distance from
            // the right edge, whatever its length.
            _cb.SetTextMatrix(document.PageSize.GetRight(GeneralReportToPdf.ContentMarginRight + textSize + 12), document.PageSize.GetTop(GeneralReportToPdf.ContentMarginTop - tabHeader.TotalHeight + 8));
            _cb.ShowText(sText);
            _cb.EndText();

            //Paint total pages template, filled in when the document closes
            _cb.AddTemplate(_footerTemplate, document.PageSize.GetRight(95), document.PageSize.GetTop(GeneralReportToPdf.ContentMarginTop - tabHeader.TotalHeight + 8));

            //Write header
            float headerX = document.PageSize.GetLeft(GeneralReportToPdf.ContentMarginLeft);
            // The table's top edge sits 26 points above the paging baseline, the difference
            // between the -18 and +8 offsets.
            float headerY = document.PageSize.GetTop(GeneralReportToPdf.ContentMarginTop - tabHeader.TotalHeight - 18);
            tabHeader.WriteSelectedRows(0, -1, headerX, headerY, _cb);

            _cb.BeginText();
            _cb.SetFontAndSize(rc.BaseFont, 8);

            _cb.SetTextMatrix(GeneralReportToPdf.ContentMarginLeft, document.PageSize.GetBottom(40));
            _cb.ShowText("INFORME AGRUPADO. ESTUDIO: " + sFileName);

            _cb.SetTextMatrix(GeneralReportToPdf.ContentMarginLeft, document.PageSize.GetBottom(30));
            _cb.ShowText("Unidad de análisis: " + sTitle);

            _cb.EndText();
            _cb.Stroke();
        }

        public override void OnCloseDocument(PdfWriter writer, Document document)
        {
            base.OnCloseDocument(writer, document);

            _footerTemplate.BeginText();
            _footerTemplate.SetFontAndSize(rc.BaseFont, 10);
            _footerTemplate.SetTextMatrix(0, 0);
            // By close, PageNumber has moved past the last page, hence the -1. With 5 pages and
            // numPagesPart1 of 2, PageNumber is 6 and 7 is shown.
            _footerTemplate.ShowText((writer.PageNumber - 1 + numPagesPart1).ToString());
            _footerTemplate.EndText();
        }

    }
}
