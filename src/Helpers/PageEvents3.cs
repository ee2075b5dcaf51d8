/*
 * Draws running page decorations on a PDF as iTextSharp raises its page events, using one shared
 * font and logo loaded at construction. At open it captures the writer's direct content and
 * reserves a template that every page places beside its page label, and at close it writes the
 * final page total into that template so each page shows it. Page numbers are offset by
 * numPagesPart1, so the caller sets it, along with sTitle and sFileName, before pages finish.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.IO;
using System.Reflection;

namespace Welronia.Fpsico.Helpers
{
    public class PageEvents3 : PdfPageEventHelper
    {
        private ComparativeReportToPdf _parent;

        // This is the contentbyte object of the writer
        private PdfContentByte _cb;

        private ReportClasses rc;

        private Image _logo;
        public Int32 numPagesPart1;
        public string sTitle;
        public string sSubTitle;
        public string sFileName;
        // we will put the final number of pages in a template
        private PdfTemplate _footerTemplate;

        /// <summary>
        /// Resolves the logo as a pack URI inside the running assembly, so the image must be built
        /// into that assembly as a resource.
        /// </summary>
        public PageEvents3(ComparativeReportToPdf parent)
        {
            rc = new ReportClasses();
            rc.BaseFont = BaseFont.CreateFont(
                 BaseFont.HELVETICA, BaseFont.CP1252, false);
            _parent = parent;

            var logo = string.Format("pack://application:,,,/{0};component/Images/Logo_SELNELIX.jpg", Assembly.GetExecutingAssembly().GetName().Name);
            _logo = rc.GetImage(logo);
        }

        public override void OnOpenDocument(PdfWriter writer, Document document)
        {
            try
            {
                // Must run before OnEndPage, which draws through _cb and _footerTemplate.
                _cb = writer.DirectContent;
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

            //Agregamos el logotipo
            PdfPTable tabHeader = new PdfPTable(2);
            // An absolute width is needed for WriteSelectedRows; on a 595-point-wide page this
            // gives 429 points, split 33:67 into about 142 for the logo.
            tabHeader.TotalWidth = document.PageSize.Width - 166;
            tabHeader.SetWidths(new float[] { 33f,//logo
                                            67f });

            PdfPCell cellLogo = new PdfPCell();
            cellLogo.HorizontalAlignment = Element.ALIGN_LEFT;
            cellLogo.BorderWidth = 0;
            cellLogo.AddElement(_logo);
            tabHeader.AddCell(cellLogo);

            PdfPCell cellTitle = new PdfPCell(new Phrase(new Paragraph("", rc.FontBold)));
            cellTitle.HorizontalAlignment = Element.ALIGN_RIGHT;
            cellTitle.VerticalAlignment = Element.ALIGN_MIDDLE;
            cellTitle.BorderWidth = 0;
            tabHeader.AddCell(cellTitle);

            //Agregamos la paginación
            var sPage = string.Format((string)_parent.ResourceDictionary["PrintedSurveyPaging"], writer.PageNumber + numPagesPart1);
            // Measured at the same 10-point size used below, so the label can be right-aligned.
            float widthFromText = rc.BaseFont.GetWidthPoint(sPage, 10);

            _cb.BeginText();
            _cb.SetFontAndSize(rc.BaseFont, 10);
            // GetRight(n) is the right edge minus n, so the label ends 12 points inside the right
            // content margin.
            _cb.SetTextMatrix(document.PageSize.GetRight(ComparativeReportToPdf.ContentMarginRight + widthFromText + 12), document.PageSize.GetTop(ComparativeReportToPdf.ContentMarginTop - tabHeader.TotalHeight + 8));
            _cb.ShowText(sPage);
            _cb.EndText();
            // Same baseline as the label, so the total is written beside it once known.
            _cb.AddTemplate(_footerTemplate, document.PageSize.GetRight(95),
                                     document.PageSize.GetTop(ComparativeReportToPdf.ContentMarginTop - tabHeader.TotalHeight + 8));

            //Agregamos la cabecera
            float headerX = document.PageSize.GetLeft(ComparativeReportToPdf.ContentMarginLeft);
            float headerY = document.PageSize.GetTop(ComparativeReportToPdf.ContentMarginTop - tabHeader.TotalHeight - 18);
            // Rows 0 to -1 mean every row, with the table's top-left corner at headerX, headerY.
            tabHeader.WriteSelectedRows(0, -1, headerX, headerY, _cb);

            //Renglon
            _cb.BeginText();
            _cb.SetFontAndSize(rc.BaseFont, 8);
            _cb.SetTextMatrix(ComparativeReportToPdf.ContentMarginLeft, document.PageSize.GetBottom(40));
            _cb.ShowText("INFORME COMPARATIVO POR UNIDAD DE ANÁLISIS. ESTUDIO: " + sFileName);
            _cb.SetTextMatrix(ComparativeReportToPdf.ContentMarginLeft, document.PageSize.GetBottom(30));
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
            // PageNumber has already moved past the last page here, hence the minus one: 5 pages
            // written with numPagesPart1 = 3 gives 6 - 1 + 3 = 8.
            _footerTemplate.ShowText((writer.PageNumber - 1 + numPagesPart1).ToString());
            _footerTemplate.EndText();
        }
    }
}
