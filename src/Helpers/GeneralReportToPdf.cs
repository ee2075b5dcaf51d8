/*
 * Builds a grouped-report PDF in three stages and reports each stage to a progress object on the
 * UI thread. First, the results section is written with iText into one temporary file, with tables
 * stacked top to bottom by InsertTable, which tracks the vertical position and starts new pages.
 * Next, a template PDF is stamped with the study name, the filter text, footers and page counters
 * into a second temporary file. Last, both files go to rc.MergeAndEncrypt to produce the file at
 * the target path. Generate fixes the order: rInfo loads data first, the template's page count is
 * read before the section is written, and the total page count is complete before stamping.
 */
using Welronia.Fpsico.Data;
using Welronia.Fpsico.ViewModels;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using WPFSetup.Util;
using Bitmap = System.Drawing.Bitmap;

namespace Welronia.Fpsico.Helpers
{
    /// <summary>
    /// Overrides the report generator's Generate for the grouped report. All fonts and cell helpers
    /// come from its own ReportClasses instance, rc, rather than from the base class.
    /// </summary>
    public class GeneralReportToPdf : ReportClasses.FPSICOReport
    {
        /// <summary>
        /// Layout values in PDF points. On A4 (595 x 842), writing starts at y = 842 - 80 = 762.
        /// </summary>
        public const float ContentMarginTop = 80f;
        /// <summary>
        /// InsertTable starts a new page when a table would end at or below this height.
        /// UpdateTemplate also uses it as the lower-left corner of its cover-page columns.
        /// </summary>
        public const float ContentMarginBottom = 50f;
        /// <summary>
        /// Every table is placed at this x. With the equal right margin, 83 + 83 = 166 is why table
        /// widths are PageSize.Width - 166, which is 429 points on A4.
        /// </summary>
        public const float ContentMarginLeft = 83f;
        public const float ContentMarginRight = 83f;
        /// <summary>
        /// Vertical gap that InsertTable leaves below each table.
        /// </summary>
        public const float ContentSpacing = 20f;
        /// <summary>
        /// Holds the fonts set in the constructor and supplies AddParagraph, AddImage, SetCell and
        /// MergeAndEncrypt to every method here.
        /// </summary>
        private ReportClasses rc;
        /// <summary>
        /// Null until Generate creates it. GenerateSectionResultados reads the template zones from
        /// it, so that method relies on Generate having run first.
        /// </summary>
        private FpsicoModel _database;
        /// <summary>
        /// Bound to the UI, so every change to it goes through Dispatcher.Invoke.
        /// </summary>
        public IProgressProperties ProgressProperties { get; set; }
        /// <summary>
        /// Both are set by Generate from languageId. The dictionary supplies the template file
        /// name, the error texts and the page-counter format.
        /// </summary>
        public Language Language { get; set; }
        public ResourceDictionary ResourceDictionary { get; set; }
        /// <summary>
        /// Only prepares fonts and stores the progress object. Helvetica with CP1252 encoding backs
        /// the small, extra-small and big fonts, while FontFactory's Arial backs the normal,
        /// underline, bold and tiny ones.
        /// </summary>
        public GeneralReportToPdf(IProgressProperties progressProperties)
        {
            rc = new ReportClasses();
            rc.BaseFont = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, false);
            rc.FontNormal = new Font(FontFactory.GetFont("Arial", 10, Font.NORMAL, BaseColor.Black));
            rc.FontUnderline = new Font(FontFactory.GetFont("Arial", 10, Font.UNDERLINE, BaseColor.Black));
            rc.FontBold = new Font(FontFactory.GetFont("Arial", 10, Font.BOLD, BaseColor.Black));
            rc.FontSmall = new Font(rc.BaseFont, 10, Font.NORMAL, BaseColor.Black);
            rc.FontXSmall = new Font(rc.BaseFont, 8, Font.NORMAL, BaseColor.Black);
            rc.FontBig = new Font(rc.BaseFont, 16, Font.NORMAL, BaseColor.Black);
            rc.FontBigBold = new Font(rc.BaseFont, 18, Font.NORMAL, BaseColor.Black);
            rc.FontXtraSmall = new Font(FontFactory.GetFont("Arial", 4, Font.NORMAL, BaseColor.Black)); //1.8p
            ProgressProperties = progressProperties;
        }
        /// <summary>
        /// Runs the five numbered progress steps in order. The data loads come before any drawing,
        /// the section PDF is fully closed before the template is stamped, and the merge comes
        /// last.
        /// </summary>
        public override async Task Generate(Study study, string path, int languageId, ObservableCollection<AdminGeneralReportParam> parameters, ReportClasses.ReportInfoAgrupado rInfo, string sUaName = "", int SelectedAnalysisUnitId = 0)
        {
            // Invoke with Send priority is synchronous, so the message is shown before the next
            // step begins.
            Application.Current.Dispatcher.Invoke(
                new Action(() =>
                {
                    ProgressProperties.IsIndeterminated = true;
                    ProgressProperties.ShowProgress = true;
                    ProgressProperties.ProgressMessage = "Paso 1 de 5 - Calculando datos para generar el informe ...";
                }), DispatcherPriority.Send);

            // This and the dictionary load sit outside the try. A missing language makes First
            // throw without the error box and without the finally that hides the progress.
            this.Language = App.Current.DB.Languages.First(x => x.LanguageId == languageId);
            this.ResourceDictionary = new ResourceDictionary();
            this.ResourceDictionary.Source = App.GetLanguageUri(this.Language.Code);

            _database = new FpsicoModel();

            try
            {
                Application.Current.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        ProgressProperties.IsIndeterminated = true;
                        ProgressProperties.ShowProgress = true;
                        ProgressProperties.ProgressMessage = "Paso 2 de 5 - Calculando trabajadores por factor y riesgo ...";
                    }), DispatcherPriority.Send);
                // These loads must run before the results section, which reads both workers per
                // risk level and statistics per factor from rInfo. A failure in them is reported
                // by the catch below like any other.
                rInfo.LoadTrabajadoresPorFactorYRiesgo();
 
                Application.Current.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        ProgressProperties.IsIndeterminated = true;
                        ProgressProperties.ShowProgress = true;
                        ProgressProperties.ProgressMessage = "Paso 3 de 5 - Calculando estadísticas por factor ...";
                    }), DispatcherPriority.Send);
                rInfo.LoadEstadisticasPorFactor();

                // Filter text built from the selected answers, or "Todas" when none is selected.
                // It is used as the footer, the cover subtitle and in the section text.
                string titleFooter = ObtenerTextoFiltro(languageId, parameters);
                // The template file name comes from the language's resource dictionary, so each
                // language can point to its own template.
                var localTemplatepathFile = AppDomain.CurrentDomain.BaseDirectory + "\\" + this.ResourceDictionary["PdfReportAgrupadoTemplate"];
                // GetTempFileName creates each file empty. The section file is opened with Append,
                // so writing still starts at offset zero.
                var targetPdfFinal = Path.GetTempFileName();
                var targetPdfFromTemplate = Path.GetTempFileName();
                var iTotalPages = 0;
                using (var fs = new FileStream(targetPdfFromTemplate, FileMode.Append, FileAccess.Write, FileShare.None))
                {

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ProgressProperties.ProgressMessage = @"Creando un fichero PDF ...";
                    }), DispatcherPriority.Send);
                    // The section is A4, matching the A4 coordinates hard-coded below and in
                    // UpdateTemplate.
                    Document doc = new Document(new Rectangle(PageSize.A4));
                    PdfWriter pdfWriter = PdfWriter.GetInstance(doc, fs);
                    // The template is opened only to count its pages, and it is closed before the
                    // section is written.
                    PdfReader reader = new PdfReader(localTemplatepathFile);
                    // The running total starts at the template's page count. The section's pages
                    // are added to it after writing.
                    iTotalPages = reader.NumberOfPages;
                    // The page-event handler receives the template page count, the footer text and
                    // the output file name before the document opens, so it is attached before the
                    // first page exists.
                    PageEvents2 pageEvents = new PageEvents2(this);
                    pageEvents.numPagesPart1 = reader.NumberOfPages;
                    pageEvents.sTitle = titleFooter;
                    pageEvents.sFileName = Path.GetFileNameWithoutExtension(path);
                    reader.Close();
                    pdfWriter.PageEvent = pageEvents;

                    // Open must come before any writing. currentY then starts at the top content
                    // margin and is passed by reference through the whole section.
                    doc.Open();

                    float currentY = doc.PageSize.Height - ContentMarginTop;



                    // 4. RESULTADOS
                    GenerateSectionResultados(doc, pdfWriter, titleFooter, study, parameters, ref currentY, rInfo);

                    // Read before Close, while PageNumber still gives the last page written. For
                    // example, a 5-page template plus a section ending on page 12 gives 17.
                    iTotalPages += pdfWriter.PageNumber;

                    // Closing the document flushes the section to fs before the using block
                    // releases the file, which the merge reads later.
                    doc.Close();
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ProgressProperties.IsIndeterminated = true;
                    ProgressProperties.ShowProgress = true;
                    ProgressProperties.ProgressMessage = "Paso 5 de 5 - Generando documento .pdf ...";
                }), DispatcherPriority.Send);

                // Stamps the template into the other temporary file using the complete page total,
                // so the counters on template pages show the size of the final merged report.
                UpdateTemplate(localTemplatepathFile, targetPdfFinal, titleFooter, iTotalPages, Path.GetFileNameWithoutExtension(path));
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ProgressProperties.ProgressMessage = @"Finalizando...";
                }), DispatcherPriority.Send);
                // Template-based file first, section second. The last argument is a fixed title
                // text passed to the merge.
                rc.MergeAndEncrypt(targetPdfFinal, targetPdfFromTemplate, path, "ERP Informe agrupado");

                //Delete temporary files
                try { File.Delete(targetPdfFinal); } catch (Exception) { }
                try { File.Delete(targetPdfFromTemplate); } catch (Exception) { }
            }
            catch (Exception)
            {
                // Generate runs away from the UI thread, where the message box belongs.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Prepares centring on the main window before Show, since the box opens right
                    // after.
                    MessageBoxHelper.PrepToCenterMessageBoxOnForm(Application.Current.MainWindow);
                    MessageBox.Show(this.ResourceDictionary["GeneratePDFError"].ToString(), this.ResourceDictionary["MBoxTitleGeneratePDF"].ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                }));
                // After the user has seen the box, the original exception still reaches the
                // caller.
                throw;
            }
            finally
            {
                // Hides the progress whether generation succeeded or failed.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ProgressProperties.ShowProgress = false;
                }), DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// Writes two centred lines on page 1 of the template: the study name in a column topped at
        /// y 440 and the filter text 100 points lower. Every later template page gets two footer
        /// lines and a page counter near the top.
        /// </summary>
        private void UpdateTemplate(string localTemplatepathFile, string filePath, string TitleFooter, int TotalPages, string sFileName)
        {
            PdfReader reader = new PdfReader(localTemplatepathFile);

            // The iTextSharp port leaves the stream open when the stamper closes.
            var stream = new FileStream(filePath, FileMode.Create);
            PdfStamper stamper = new PdfStamper(reader, stream);

            // Keeps stamped text unrotated relative to the page's own rotation.
            stamper.RotateContents = false;

            Phrase comun = new Phrase(TitleFooter, rc.FontBig);
            // A one-column table with a fixed 400-point width, centred inside the 480-point-wide
            // column set below.
            PdfPTable totalT = new PdfPTable(1);
            totalT.SetWidths(new float[] { 400 });
            totalT.TotalWidth = 400;
            totalT.DefaultCell.Border = PdfPCell.BOTTOM_BORDER;
            totalT.HorizontalAlignment = Element.ALIGN_CENTER;
            PdfPCell total = new PdfPCell(new Paragraph($@"ESTUDIO: {sFileName}", rc.FontBigBold));
            total.BorderWidth = 0;
            total.Padding = 4f;
            total.Colspan = 4;
            total.HorizontalAlignment = Element.ALIGN_CENTER;
            totalT.AddCell(total);
            ColumnText ctHeader = new ColumnText(stamper.GetOverContent(1));
            ctHeader.AddElement(totalT);
            // SetSimpleColumn takes lower-left x/y and upper-right x/y, so the table is laid out
            // downward from y 440.
            ctHeader.SetSimpleColumn(ContentMarginBottom, ContentMarginBottom, 530, 440);
            ctHeader.Go();

            totalT = new PdfPTable(1);
            totalT.SetWidths(new float[] { 400 });
            totalT.TotalWidth = 400;
            totalT.DefaultCell.Border = PdfPCell.BOTTOM_BORDER;
            totalT.HorizontalAlignment = Element.ALIGN_CENTER;
            total = new PdfPCell(new Paragraph(comun));
            total.BorderWidth = 0;
            total.Padding = 4f;
            total.Colspan = 4;
            total.HorizontalAlignment = Element.ALIGN_CENTER;
            totalT.AddCell(total);
            ctHeader = new ColumnText(stamper.GetOverContent(1));
            ctHeader.AddElement(totalT);
            // Same column, but topped at y 340, which puts the filter line below the study name.
            ctHeader.SetSimpleColumn(ContentMarginBottom, ContentMarginBottom, 530, 340);
            ctHeader.Go();

            // Starts at 2, which leaves the cover page without footers. Only template pages are
            // stamped here.
            for (int i = 2; i <= reader.NumberOfPages; i++)
            {
                var pc = stamper.GetOverContent(i);
                // Two footer lines at y 37 and y 27, aligned with the left content margin.
                ColumnText.ShowTextAligned(pc, Element.ALIGN_LEFT, new Phrase($@"INFORME AGRUPADO. ESTUDIO: {sFileName}", rc.FontXSmall), ContentMarginLeft, 37, 0);
                ColumnText.ShowTextAligned(pc, Element.ALIGN_LEFT, new Phrase($@"Unidad de análisis: {TitleFooter}", rc.FontXSmall), ContentMarginLeft, 27, 0);

                // The resource format receives the page number as {0}, and the total is appended
                // right after the formatted text. The resource string must therefore end where the
                // total belongs, for example giving "3 de " + "17".
                var s = String.Format(ResourceDictionary["PrintedSurveyPaging"].ToString(), i) + TotalPages.ToString();
                // At x 440 and y 783, near the top right of an A4 page.
                ColumnText.ShowTextAligned(pc, Element.ALIGN_LEFT, new Phrase(s, rc.FontNormal), 440, 783, 0);

            }


            stamper.Close();
            stream.Close();
        }

        /// <summary>
        /// Writes section 4 as a run of absolutely positioned tables. Each one goes through
        /// InsertTable, which returns the next free y, and the result is threaded back through
        /// currentY.
        /// </summary>
        public void GenerateSectionResultados(Document doc, PdfWriter writer, string sFooter, Study study, ObservableCollection<AdminGeneralReportParam> Parameters, ref float currentY, ReportClasses.ReportInfoAgrupado rInfo)
        {
            //////////////////// Inicio del Título
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgressProperties.ProgressMessage = @"Generando el texto inicial...";
            }), DispatcherPriority.Send);
            // 595 - 150 - 18 - 118 = 309 on A4. In a one-column table this only acts as a relative
            // width, since CreateTextTable fixes the real width at 429.
            float largoAjustado = doc.PageSize.Width - 150 - 18 - 118;
            float[] widths = new float[] { largoAjustado };
            PdfPTable textTable = CreateTextTable(doc, widths);
            textTable.AddCell(rc.AddParagraph(doc, "4. RESULTADOS", rc.FontBold));
            textTable.AddCell(rc.AddParagraph(doc, "4.1 Identificación del colectivo", rc.FontBold));
            textTable.AddCell(rc.AddParagraph(doc, sFooter.ToUpper(), rc.FontNormal));
            textTable.AddCell(rc.AddParagraph(doc, "4.2 Datos sociodemográficos de la población", rc.FontBold));
            textTable.AddCell(rc.AddParagraph(doc, @"Se muestran los gráficos de distribución de la población por las diferentes unidades de análisis o variables independientes que se hayan definido Asímismo, se incluyen los gráficos en los que se refleja la tasa de participación general.", rc.FontNormal));
            currentY = InsertTable(doc, writer, currentY, textTable);

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgressProperties.ProgressMessage = @"Generando el gráfico ""Tasa de participación""...";
            }), DispatcherPriority.Send);
            PdfPTable textTableIMG = CreateTextTable(doc, widths);
            // Bitmap requested at a width of 430 to match the roughly 429-point table.
            Bitmap imgReportBitmap = GraphicsMaker.Agrupado.GetParticipationRate(study, Language, 430, rInfo);
            textTableIMG.AddCell(rc.AddImage(doc, imgReportBitmap, 1));
            currentY = InsertTable(doc, writer, currentY, textTableIMG);

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgressProperties.ProgressMessage = @"Generando los gráficos de preguntas variables...";
            }), DispatcherPriority.Send);
            // Variable questions of this study in QuestionId order. Each one gets its own chart.
            var dbQuestions = App.Current.DB.Questions.OrderBy(x => x.QuestionId).Where(x => x.StudyId == study.StudyId && x.IsVariable == true);
            PdfPTable tablaPreguntasP = new PdfPTable(2);
            float[] widths2col = new float[] { 270f, 270f };
            tablaPreguntasP.SetWidths(widths2col);
            // The two relative widths 270/270 split the 429-point width evenly.
            tablaPreguntasP.TotalWidth = doc.PageSize.Width - 166;
            int iCharts = 0;
            // Charts fill two cells per row. After every second chart, two blank cells add an
            // empty spacer row.
            foreach (var item in dbQuestions)
            {
                iCharts++;
                Bitmap imgBitmap = GraphicsMaker.Agrupado.GetParticipationRate_byVariable(study, Language, 210, rInfo, item);
                tablaPreguntasP.AddCell(rc.AddImage(doc, imgBitmap, 1));

                if ((iCharts % 2) == 0)
                {
                    PdfPCell enBlanco = new PdfPCell();
                    enBlanco.BorderWidth = 0;
                    tablaPreguntasP.AddCell(enBlanco);
                    tablaPreguntasP.AddCell(enBlanco);
                }
            }
            // iText drops a row that is not complete, so an odd count needs one blank cell. For
            // example, 3 charts give chart, chart, blank, blank, chart, blank, which is three
            // rows.
            if ((iCharts % 2) != 0)
            {
                PdfPCell enBlanco = new PdfPCell();
                enBlanco.BorderWidth = 0;
                tablaPreguntasP.AddCell(enBlanco);
            }
            currentY = InsertTable(doc, writer, currentY, tablaPreguntasP);

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgressProperties.ProgressMessage = @"Generando el gráfico ""Valoración de la exposición a los factores de riesgo psicosocial""...";
            }), DispatcherPriority.Send);
            PdfPTable introTable1 = CreateTextTable(doc, widths);
            introTable1.AddCell(rc.AddParagraph(doc, @"4.3.	Valoración de la exposición a los factores de riesgo psicosocial", rc.FontBold));
            introTable1.AddCell(rc.AddParagraph(doc, $@"Se muestra el gráfico resumen de la exposición para cada uno de los nueve factores que analiza el método FPSICO 4.0 para las siguientes unidades de análisis: {sFooter.ToUpper()}", rc.FontNormal));
            currentY = InsertTable(doc, writer, currentY, introTable1);

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgressProperties.ProgressMessage = @"Generando el gráfico principal...";
            }), DispatcherPriority.Send);
            // Factors in FactorId order. The same list drives the main chart and the per-factor
            // loop, so headings 4.3.1, 4.3.2 and onward follow this order.
            var lFactors = App.Current.DB.Factors.OrderBy(x => x.FactorId).ToList();
            Bitmap imgFactorMainBitmap = GraphicsMaker.Agrupado.GetMainFactorsImage(study, Language, 430, rInfo, lFactors, true, true);

            PdfPTable imgTable = CreateTextTable(doc, widths);
            imgTable.AddCell(rc.AddImage(doc, imgFactorMainBitmap, 1));
            currentY = InsertTable(doc, writer, currentY, imgTable);

            PdfPTable introTable2 = CreateTextTable(doc, widths);
            introTable2.AddCell(rc.AddParagraph(doc, @"A continuación se exponen detalladamente los distintos factores de riesgo psicosocial.", rc.FontNormal));
            currentY = InsertTable(doc, writer, currentY, introTable2);

            // 1-based position in lFactors. It numbers the headings and is the factor key for
            // worker counts, while statistics and question data are keyed by FactorId.
            int iFactorNumber = 0;
            OleDbOperations_Reports oleDbOpReport = new OleDbOperations_Reports();

            // The zones of the study's template, read once: their descriptions feed the per-factor
            // charts, and the zone table of every factor lists them.
            var templateZones = _database.Zones.Where(x => x.StudyTemplateId == study.StudyTemplateId).OrderBy(x => x.ZoneId).ToList();
            var lZones = templateZones.Select(x => x.Description).ToList();

            foreach (var item in lFactors)
            {
                iFactorNumber++;

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ProgressProperties.IsIndeterminated = true;
                    ProgressProperties.ShowProgress = true;
                    // Runs once per factor. The synchronous Invoke shows each factor's code before
                    // its data is drawn.
                    ProgressProperties.ProgressMessage = $@"Paso 4 de 5 - Calculando datos Factor ({item.Code}) ...";
                }), DispatcherPriority.Send);

                //Introduction Factor under study
                PdfPTable textFactor = CreateTextTable(doc, widths);
                textFactor.AddCell(rc.AddParagraph(doc, $"4.3.{iFactorNumber} {item.Description}", rc.FontBold));
                currentY = InsertTable(doc, writer, currentY, textFactor);

                //Factor graphic
                PdfPTable imgFactorTable = CreateTextTable(doc, widths);
                Bitmap imgFactorBitmap = GraphicsMaker.Agrupado.GetOneFactorImage(study, Language, 430, rInfo, lZones, item.FactorId, item.Code, item.Description, true, true);
                imgFactorTable.AddCell(rc.AddImage(doc, imgFactorBitmap, 1));
                currentY = InsertTable(doc, writer, currentY, imgFactorTable);

                //Table with zones & number of surveys for each zone
                PdfPTable tableZones = new PdfPTable(4);
                float[] widthsZones = new float[] { 108f, 108f, 108f, 108f };
                tableZones.SetWidths(widthsZones);
                tableZones.TotalWidth = doc.PageSize.Width - 166;
                PdfPCell cellTableTitle = new PdfPCell(new Phrase("Nº de trabajadores en cada nivel de riesgo", rc.FontNormal));
                cellTableTitle.BorderWidth = 1f;
                cellTableTitle.Padding = 4f;
                cellTableTitle.Colspan = 4;
                cellTableTitle.HorizontalAlignment = Element.ALIGN_CENTER;
                tableZones.AddCell(cellTableTitle);
                foreach (var itemZone in templateZones)
                {
                    rc.SetCell(ref tableZones, itemZone.Description);
                }
                foreach (var itemZone in templateZones)
                {
                    // A zone with no row for this factor shows 0. More than one matching row makes
                    // SingleOrDefault throw.
                    int iWorkers = rInfo.TrabajadoresPorFactorYRiesgo((short)iFactorNumber, itemZone.ZoneId).Select(x => x.Workers).SingleOrDefault();
                    PdfPCell cellTableValue = new PdfPCell(new Phrase(iWorkers.ToString(), rc.FontNormal));
                    cellTableValue.BorderWidth = 1f;
                    cellTableValue.Padding = 4f;
                    // The colour is chosen by the zone's Spanish colour name. Any other value
                    // keeps the default cell background.
                    if (itemZone.Colour == "Verde")
                        cellTableValue.BackgroundColor = new BaseColor(System.Drawing.ColorTranslator.FromHtml("#00b04f"));
                    if (itemZone.Colour == "Amarillo")
                        cellTableValue.BackgroundColor = new BaseColor(System.Drawing.ColorTranslator.FromHtml("#ffff00"));
                    if (itemZone.Colour == "Naranja")
                        cellTableValue.BackgroundColor = new BaseColor(System.Drawing.ColorTranslator.FromHtml("#ffbf00"));
                    if (itemZone.Colour == "Rojo")
                        cellTableValue.BackgroundColor = new BaseColor(System.Drawing.ColorTranslator.FromHtml("#ff0000"));
                    cellTableValue.HorizontalAlignment = Element.ALIGN_CENTER;
                    tableZones.AddCell(cellTableValue);
                }
                currentY = InsertTable(doc, writer, currentY, tableZones);

                PdfPTable tableStat = new PdfPTable(4);
                float[] widthsStat = new float[] { 85f, 85f, 85f, 85f };
                tableStat.SetWidths(widthsStat);
                // 595 - 166 - 80 = 349 points, narrower than the other tables. The 40-point shift
                // below moves it right of the left margin.
                tableStat.TotalWidth = doc.PageSize.Width - 166 - ContentMarginTop;
                rc.SetCell(ref tableStat, "Rango");
                rc.SetCell(ref tableStat, "Media");
                rc.SetCell(ref tableStat, "Desviación típica");
                rc.SetCell(ref tableStat, "Mediana");

                // With no statistics row, dataStat is null and the next line throws, which
                // Generate reports as a failed PDF.
                var dataStat = rInfo.EstadisticasPorFactor(item.FactorId).SingleOrDefault();
                rc.SetCell(ref tableStat, dataStat.Rank);
                // NaN values, which arise for example when no scores exist, are shown as 0. The
                // "0.00" format uses the current culture's decimal separator.
                rc.SetCell(ref tableStat, string.Format("{0:0.00}", (dataStat.Mean.ToString() == "NaN" ? 0 : dataStat.Mean)));
                rc.SetCell(ref tableStat, string.Format("{0:0.00}", (dataStat.StandardDeviation.ToString() == "NaN" ? 0 : dataStat.StandardDeviation)));
                rc.SetCell(ref tableStat, string.Format("{0:0.00}", (dataStat.Median.ToString() == "NaN" ? 0 : dataStat.Median)));
                currentY = InsertTable(doc, writer, currentY, tableStat, 40);

                var lSurveyData_byFactor = oleDbOpReport.GetDatosPreguntasPorFactor(study.StudyId, item.FactorId, rInfo);
                // Number of surveys in rInfo. It is the denominator of every answer percentage
                // written for this factor.
                int iSurveyCount = rInfo.SurveyList.Count();
                var textTableQ = CreateTextTable(doc, widths);

                // Factors AU, CT and DP are split into titled blocks by fixed lists of question
                // codes, and only codes in a list appear. Every other factor lists all of its
                // questions in one block.
                switch (item.Code)
                {
                    case "AU":
                        textTableQ.AddCell(rc.AddParagraph(doc, $"La evaluación de {item.Description} se recoge en dos grandes bloques partir de los siguientes 12 ítems de los que se adjuntan el porcentaje de respuestas dadas a cada pregunta y el gráfico que lo representa:", rc.FontNormal));
                        textTableQ.AddCell(rc.AddParagraph(doc, " ", rc.FontNormal));
                        textTableQ.AddCell(rc.AddParagraph(doc, "Autonomía temporal", rc.FontUnderline));
                        currentY = InsertTable(doc, writer, currentY, textTableQ);

                        List<string> lCodesAU = new List<string>() {  "3", "7", "8", "9" };
                        var lqAU = lSurveyData_byFactor.OrderBy(x => x.Code).Where(x => lCodesAU.Contains(x.Code)).ToList();
                        // Distinct keeps the first occurrence, so question texts come out in
                        // QuestionId order. That order, not the Code ordering of lqAU, decides the
                        // order in which questions are written.
                        List<string> lAU = lqAU.OrderBy(x => x.QuestionId).Select(x => x.Pregunta).Distinct().ToList();
                        currentY = WriteDatosPreguntas(doc, writer, study, currentY, widths, lqAU, iSurveyCount, lAU);

                        PdfPTable textTableQ2 = CreateTextTable(doc, widths);
                        textTableQ2.AddCell(rc.AddParagraph(doc, "Autonomía decisional", rc.FontUnderline));
                        currentY = InsertTable(doc, writer, currentY, textTableQ2);
                        

                        lCodesAU = new List<string>() { "10a", "10b", "10c", "10d", "10e", "10f", "10g", "10h" };
                        lqAU = lSurveyData_byFactor.OrderBy(x => x.Code).Where(x => lCodesAU.Contains(x.Code)).ToList();
                        lAU = lqAU.OrderBy(x => x.QuestionId).Select(x => x.Pregunta).Distinct().ToList();
                        currentY = WriteDatosPreguntas(doc, writer, study, currentY, widths, lqAU, iSurveyCount, lAU);
                        break;
                    case "CT":
                        textTableQ.AddCell(rc.AddParagraph(doc, $"La evaluación de {item.Description} se recoge en tres grandes bloques a partir de los siguientes 13 ítems de los que se adjuntan el porcentaje de respuestas dadas a cada pregunta y el gráfico que lo representa:", rc.FontNormal));
                        textTableQ.AddCell(rc.AddParagraph(doc, " ", rc.FontNormal));
                        textTableQ.AddCell(rc.AddParagraph(doc, "Presiones de tiempos", rc.FontUnderline));
                        currentY = InsertTable(doc, writer, currentY, textTableQ);

                        List<string> lCodesCT = new List<string>() { "23", "24", "25" };
                        var lqCT = lSurveyData_byFactor.OrderBy(x => x.Code).Where(x => lCodesCT.Contains(x.Code)).ToList();
                        List<string> lCT = lqCT.OrderBy(x => x.QuestionId).Select(x => x.Pregunta).Distinct().ToList();
                        currentY = WriteDatosPreguntas(doc, writer, study, currentY, widths, lqCT, iSurveyCount, lCT);

                        textTableQ2 = CreateTextTable(doc, widths);
                        textTableQ2.AddCell(rc.AddParagraph(doc, "Esfuerzo de atención", rc.FontUnderline));
                        currentY = InsertTable(doc, writer, currentY, textTableQ2);


                        lCodesCT = new List<string>() { "21", "22", "27", "30", "31", "32" };
                        lqCT = lSurveyData_byFactor.OrderBy(x => x.Code).Where(x => lCodesCT.Contains(x.Code)).ToList();
                        lCT = lqCT.OrderBy(x => x.QuestionId).Select(x => x.Pregunta).Distinct().ToList();
                        currentY = WriteDatosPreguntas(doc, writer, study, currentY, widths, lqCT, iSurveyCount, lCT);


                        var textTableQ3 = CreateTextTable(doc, widths);
                        textTableQ3.AddCell(rc.AddParagraph(doc, "Cantidad y dificultad de la tarea", rc.FontUnderline));
                        currentY = InsertTable(doc, writer, currentY, textTableQ3);

                        lCodesCT = new List<string>() { "26", "28", "29", "4" };
                        lqCT = lSurveyData_byFactor.OrderBy(x => x.Code).Where(x => lCodesCT.Contains(x.Code)).ToList();
                        lCT = lqCT.OrderBy(x => x.QuestionId).Select(x => x.Pregunta).Distinct().ToList();
                        currentY = WriteDatosPreguntas(doc, writer, study, currentY, widths, lqCT, iSurveyCount, lCT);
                        break;
                    case "DP":
                        textTableQ.AddCell(rc.AddParagraph(doc, $"La evaluación de {item.Description} se recoge en dos grandes bloques a partir de los siguientes 9 ítems de los que se adjuntan el porcentaje de respuestas dadas a cada pregunta y el gráfico que lo representa:", rc.FontNormal));
                        textTableQ.AddCell(rc.AddParagraph(doc, " ", rc.FontNormal));
                        textTableQ.AddCell(rc.AddParagraph(doc, "Exigencias cognitivas", rc.FontUnderline));
                        currentY = InsertTable(doc, writer, currentY, textTableQ);

                        List<string> lCodesDP = new List<string>() { "33a", "33b", "33c", "33d", "33e" };
                        var lqDP = lSurveyData_byFactor.OrderBy(x => x.Code).Where(x => lCodesDP.Contains(x.Code)).ToList();
                        List<string> lDP = lqDP.OrderBy(x => x.QuestionId).Select(x => x.Pregunta).Distinct().ToList();
                        currentY = WriteDatosPreguntas(doc, writer, study, currentY, widths, lqDP, iSurveyCount, lDP);

                        textTableQ2 = CreateTextTable(doc, widths);
                        textTableQ2.AddCell(rc.AddParagraph(doc, "Exigencias emocionales", rc.FontUnderline));
                        currentY = InsertTable(doc, writer, currentY, textTableQ2);


                        lCodesDP = new List<string>() { "33f", "34a", "34b", "34c", "34d", "35", "36" };
                        lqDP = lSurveyData_byFactor.OrderBy(x => x.Code).Where(x => lCodesDP.Contains(x.Code)).ToList();
                        lDP = lqDP.OrderBy(x => x.QuestionId).Select(x => x.Pregunta).Distinct().ToList();
                        currentY = WriteDatosPreguntas(doc, writer, study, currentY, widths, lqDP, iSurveyCount, lDP);
                        break;
                    default:
                        // All of this factor's questions, unfiltered, in QuestionId order.
                        List<string> lQ = lSurveyData_byFactor.OrderBy(x => x.QuestionId).Select(x => x.Pregunta).Distinct().ToList();
                        textTableQ.AddCell(rc.AddParagraph(doc, $"La evaluación de {item.Description} se hace a partir de los siguientes ítems de los que se adjunta el porcentaje de respuestas dadas a cada pregunta y el gráfico que lo representa:", rc.FontNormal));
                        currentY = InsertTable(doc, writer, currentY, textTableQ);
                        currentY = WriteDatosPreguntas(doc, writer, study, currentY, widths, lSurveyData_byFactor, iSurveyCount, lQ);
                        break;
                }

            }
            // Reached only when every factor was written without an exception.
            oleDbOpReport.Dispose();
        }


        /// <summary>
        /// Writes one block per question text: a heading with code and text, then a two-column
        /// table with answers and percentages on the left and a chart on the right. Rows are
        /// matched by question text, so all rows sharing a text form one question.
        /// </summary>
        private float WriteDatosPreguntas(Document doc, PdfWriter writer, Study study, float currentY, float[] widths, List<PreguntasPorFactor> lPreguntas, int iSurveys, List<string> Preguntas)
        {
            foreach (var question in Preguntas)
            {
                var item = lPreguntas.Where(x => x.Pregunta == question).First();
                string sPregunta = item.Pregunta;
                // Questions with code 19, 21 or 22 are marked as descriptive only.
                string[] lExclude = new string[] { "19", "21", "22" };
                if (lExclude.Contains(item.Code))
                {
                    sPregunta += " (Sólo a título descriptivo)";
                }

                //Titulo para cada pregunta
                string sCode = lPreguntas.Where(x => x.Pregunta == question).Select(x => x.Code).First();
                // Answer rows of this question in AnswerId order. This order fixes the table rows,
                // the last nonzero answer and the chart.
                var lPreguntasFiltradas = lPreguntas.OrderBy(x => x.AnswerId).Where(x => x.Pregunta == question).ToList();

                PdfPTable textTableQ = CreateTextTable(doc, widths);
                textTableQ.AddCell(rc.AddParagraph(doc, sCode + " - " + sPregunta, rc.FontNormal));
                currentY = InsertTable(doc, writer, currentY, textTableQ);

                //Tabla para las respuestas debajo de la primera tabla y un espacio a la derecha pasa mostrar el grafico
                PdfPTable textTableD = new PdfPTable(2);
                float[] widthsD = new float[] { 139f, 290f };
                textTableD.SetWidths(widthsD);
                textTableD.DefaultCell.Border = PdfPCell.NO_BORDER;
                textTableD.TotalWidth = doc.PageSize.Width - 166;

                //Tabla para escribir las respuestas y la cantidad y porcentaje en cada caso
                PdfPTable textTableD1 = new PdfPTable(2);
                // The answers table is 130 points wide. It sits in the 139-part left column of the
                // 429-point outer table.
                float[] widthsD1 = new float[] { 90f, 40f };
                textTableD1.SetWidths(widthsD1);
                textTableD1.TotalWidth = 130f;

                // Each answer's share is rounded to one decimal before summing, so the sum can
                // miss 100. For example, 3 answers of 1 vote each out of 3 surveys give 33.3 +
                // 33.3 + 33.3 = 99.9. With no surveys every share is 0.
                double dPorcentaje = iSurveys > 0 ? (double)lPreguntasFiltradas.Sum(x => Decimal.Round(Decimal.Divide(x.Count * 100, iSurveys), 1)) : 0;
                // The rounding remainder goes to the last answer that has a nonzero count. With no
                // such answer, no answer gets it.
                int iRespuestaUltima = lPreguntasFiltradas.Where(x => x.Count != 0).LastOrDefault()?.AnswerId ?? 0;
                // Rounded so that float noise from 100 - sum does not leave a tiny nonzero
                // remainder. The remainder is negative when the rounded shares exceed 100, for
                // example six answers of 1 out of 6 surveys give 16.7 x 6 = 100.2, so the last one
                // shows 16.5. Because it is measured against 100 and not against the sum of
                // counts, it also absorbs surveys not counted in these rows.
                double remainder = Math.Round(100 - dPorcentaje, 1);

                foreach (var itemResp in lPreguntasFiltradas)
                {
                    rc.SetCell(ref textTableD1, itemResp.Respuesta);
                    // Same rounding as the sum above, so that adding the remainder afterwards makes
                    // the shown values add up to 100.0.
                    double share = iSurveys > 0 ? (double)Decimal.Round(Decimal.Divide(itemResp.Count, iSurveys) * 100, 1) : 0;
                    if (remainder != 0 && itemResp.AnswerId == iRespuestaUltima)
                    {
                        share = Math.Round(share + remainder, 1);
                    }
                    // Value written in current-culture number format, followed by " %".
                    rc.SetCell(ref textTableD1, (iSurveys > 0 ? share : 0).ToString() + " %");
                }
                textTableD.AddCell(textTableD1);

                // The right-hand cell reuses the variable for a one-column table that holds the
                // chart.
                textTableD1 = CreateTextTable(doc, widths);
                Bitmap imgBitmap = GraphicsMaker.Agrupado.GetQuestionDetailImage(study, Language, 280, iSurveys, lPreguntasFiltradas.OrderBy(x => x.AnswerId).Where(x => x.Pregunta == question).ToList(), false, true);
                textTableD1.AddCell(rc.AddImage(doc, imgBitmap, 1));
                textTableD.AddCell(textTableD1);

                // The heading and the answers table are placed separately, so a page break can
                // fall between them.
                currentY = InsertTable(doc, writer, currentY, textTableD);
            }
            return currentY;
        }

        /// <summary>
        /// Places the whole table at an absolute position. A table that would reach the bottom
        /// margin goes to a fresh page, and tables are never split, so one taller than a page runs
        /// past the margin. For example, at y 200 a 160-point table would end at 40, which is at
        /// most 50, so it goes to a new page at y 762 and the next y becomes 762 - 160 - 20 = 582.
        /// </summary>
        private static float InsertTable(Document doc, PdfWriter writer, float currentY, PdfPTable table, int leftShift = 0)
        {
            if (currentY - table.TotalHeight <= ContentMarginBottom)
            {
                doc.NewPage();
                currentY = doc.PageSize.Height - ContentMarginTop;
            }
            float currentX = ContentMarginLeft + leftShift;
            float prevY = currentY;
            // WriteSelectedRows needs TotalWidth to be set, which is why every table here sets it.
            // Rows 0 to -1 means all rows.
            table.WriteSelectedRows(0, -1, currentX, prevY, writer.DirectContent);
            currentY -= table.TotalHeight + ContentSpacing;
            return currentY;
        }

        /// <summary>
        /// One-column table at the standard 429-point content width. With one column, the widths
        /// array only sets proportions.
        /// </summary>
        private static PdfPTable CreateTextTable(Document doc, float[] widths)
        {
            PdfPTable textTable = new PdfPTable(1);
            textTable.SetWidths(widths);
            textTable.TotalWidth = doc.PageSize.Width - 166;
            return textTable;
        }

        /// <summary>
        /// Builds "question: answer" pairs for every parameter with a selected answer, in the
        /// language's literals, joined by ", ". For example, two filters give "Q1: A1, Q2: A2", and
        /// none gives "Todas".
        /// </summary>
        public string ObtenerTextoFiltro(int languageId, ObservableCollection<AdminGeneralReportParam> parameters)
        {
            string s = "";
            using FpsicoModel db = new FpsicoModel();
            foreach (var item in parameters)
            {
                if (item.SelectedAnswerId != 0)
                {
                    // A missing literal yields null, which String.Format renders as empty text.
                    // Duplicate literals for the same key make SingleOrDefault throw.
                    string sQuestion = db.Literals.Where(x => x.QuestionId == item.QuestionId && x.LanguageId == languageId).Select(x => x.LiteralText).SingleOrDefault();
                    string sAnswer = db.Literals.Where(x => x.AnswerId == item.SelectedAnswerId && x.LanguageId == languageId).Select(x => x.LiteralText).SingleOrDefault();
                    s += String.Format("{0}: {1}, ", sQuestion, sAnswer);
                }
            }
            // Removes the trailing ", " left by the last pair.
            if (s != "")
                s = s.Substring(0, s.Length - 2);
            else
                s = "Todas";

            return s;
        }

    }
}
