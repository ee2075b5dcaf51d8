/*
 * Builds the comparative PDF report for one analysis unit of a study. Generate loads the
 * comparative data into a ReportInfoComparativo and lays out the results section on A4 pages in a
 * temporary file. It then stamps titles and page numbering onto a copy of the language's template
 * and passes both files to rc.MergeAndEncrypt for the final output. Layout is absolute: each block
 * is a PdfPTable written at a running currentY through InsertTable, which starts a new page when
 * the table would cross the bottom margin, and each section writer takes currentY in and returns
 * it updated. rInfo, _database, Language and ResourceDictionary are set by Generate and read by
 * the section writers, so those methods only work inside a Generate call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using WPFSetup.Util;
using Welronia.Fpsico.Data;
using Welronia.Fpsico.ViewModels;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Welronia.Fpsico.Helpers
{
    public class ComparativeReportToPdf : ReportClasses.FPSICOReport
    {
        /// <summary>
        /// Layout constants in PDF points, measured from the page edges. The side margins work out
        /// to 50 + 33 = 83, so full-width tables on an A4 page (595 wide) are 595 - 2 * 83 = 429
        /// points wide. ContentSpacingAfterTable is the gap InsertTable leaves below every table it
        /// writes.
        /// </summary>
        public const float ContentMarginTop = 80f;
        public const float ContentMarginBottom = 50f;
        public const float ContentMarginLeft = ContentMarginBottom + 33f;
        public const float ContentMarginRight = ContentMarginBottom + 33f;
        public const float ContentSpacingAfterTable = 5f;

        #region Properties

        #region Public

        /// <summary>
        /// Set by the constructor and only changed through App.Current.Dispatcher.Invoke, because
        /// the report is produced away from the UI thread that owns the bound progress display.
        /// </summary>
        public IProgressProperties ProgressProperties { get; set; }
        /// <summary>
        /// Language and ResourceDictionary are filled at the start of Generate from the languageId
        /// argument. The dictionary supplies the template file name and the paging format string,
        /// and Language selects which literal texts are read for answer labels.
        /// </summary>
        public Language Language { get; set; }
        public ResourceDictionary ResourceDictionary { get; set; }

        #endregion


        #endregion

        #region Fields

        #region Private

        /// <summary>
        /// Comparative data for the current run. Generate creates it and fills it in three steps
        /// (Load, LoadComparativoResumen, LoadPreguntasPorFactor) before any section is written,
        /// because the section writers read ComparativoResumen(), PreguntasPorFactor(), AUList and
        /// SelectedAnalysisUnitId from it.
        /// </summary>
        ReportClasses.ReportInfoComparativo rInfo;

        #endregion

        #endregion

        //=================================================================================================================
        // FIELDS
        //=================================================================================================================
        #region Fields
        ReportClasses rc;
        /// <summary>
        /// Database context opened at the start of Generate and disposed in its finally block.
        /// GenerateSectionResultados and WriteDatosPreguntas query answers and literals through it,
        /// so they must not run outside Generate.
        /// </summary>
        private FpsicoModel _database;
        #endregion

        //=================================================================================================================
        // CONSTRUCTORS 
        //=================================================================================================================
        #region Constructors
        public ComparativeReportToPdf(IProgressProperties progressProperties)
        {
            // Builds the shared font set on rc once per instance; every cell, paragraph and
            // stamped text in the report takes its font from these fields. The BaseFont variants
            // use Helvetica with the CP1252 encoding and no embedding, and the others are
            // requested from FontFactory by the name Arial.
            rc = new ReportClasses();
            rc.BaseFont = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, false);
            rc.FontNormal = new iTextSharp.text.Font(FontFactory.GetFont("Arial", 10, iTextSharp.text.Font.NORMAL, BaseColor.Black));
            rc.FontUnderline = new iTextSharp.text.Font(FontFactory.GetFont("Arial", 10, iTextSharp.text.Font.UNDERLINE, BaseColor.Black));
            rc.FontBold = new iTextSharp.text.Font(FontFactory.GetFont("Arial", 10, iTextSharp.text.Font.BOLD, BaseColor.Black));
            rc.FontSmall = new iTextSharp.text.Font(rc.BaseFont, 10, iTextSharp.text.Font.NORMAL, BaseColor.Black);
            rc.FontXSmall = new iTextSharp.text.Font(rc.BaseFont, 8, iTextSharp.text.Font.NORMAL, BaseColor.Black);
            rc.FontBig = new iTextSharp.text.Font(rc.BaseFont, 16, iTextSharp.text.Font.NORMAL, BaseColor.Black);
            rc.FontBigBold = new iTextSharp.text.Font(rc.BaseFont, 18, iTextSharp.text.Font.BOLD, BaseColor.Black);
            rc.FontXtraSmall = new iTextSharp.text.Font(FontFactory.GetFont("Arial", 4, iTextSharp.text.Font.NORMAL, BaseColor.Black));
            rc.FontCursive = new iTextSharp.text.Font(rc.BaseFont, 16, iTextSharp.text.Font.ITALIC, BaseColor.Black);
            this.ProgressProperties = progressProperties;
        }
        #endregion

        //=================================================================================================================
        // METHODS 
        //=================================================================================================================
        public override async Task Generate(Study study, string path, int languageId, ObservableCollection<AdminGeneralReportParam> parameters, ReportClasses.ReportInfoAgrupado rInfo2N, string sUaName, int SelectedAnalysisUnitId)
        {
            // First throws if no language has this id. That happens before the try block, so the
            // error message box and the finally cleanup do not run in that case.
            Language = App.Current.DB.Languages.First(x => x.LanguageId == languageId);
            ResourceDictionary = new ResourceDictionary();
            ResourceDictionary.Source = App.GetLanguageUri(Language.Code);

            _database = new FpsicoModel();

            //---------------------------------------
            //- CÁLCULO DE LA INFORMACIÓN A REPORTAR
            //---------------------------------------

            try
            {
                // Invoke with DispatcherPriority.Send runs synchronously on the UI thread, so the
                // progress text is set before the next calculation step starts.
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ProgressProperties.IsIndeterminated = true;
                    ProgressProperties.ShowProgress = true;
                    ProgressProperties.ProgressMessage = "Paso 1 de 5 - Calculando datos para generar el informe ...";
                }
                ), DispatcherPriority.Send);

                // The three loading calls must run in this order and before
                // GenerateSectionResultados. The analysis unit id is set first because the loaded
                // data and later queries are keyed on it.
                rInfo = new ReportClasses.ReportInfoComparativo();
                rInfo.SelectedAnalysisUnitId = SelectedAnalysisUnitId;
                rInfo.Load(study, parameters);

                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ProgressProperties.IsIndeterminated = true;
                    ProgressProperties.ShowProgress = true;
                    ProgressProperties.ProgressMessage = "Paso 2 de 5 - Calculando resumen comparativo ...";
                }
                ), DispatcherPriority.Send);

                rInfo.LoadComparativoResumen();
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ProgressProperties.IsIndeterminated = true;
                    ProgressProperties.ShowProgress = true;
                    ProgressProperties.ProgressMessage = "Paso 3 de 5 - Calculando datos preguntas por factor ...";
                }
                ), DispatcherPriority.Send);

                rInfo.LoadPreguntasPorFactor();

                string sTitleUA = sUaName;
                // The filter text describes the parameter answers that were selected, or reads
                // General. It is shown next to the analysis unit title in section 4.1 and used as
                // the cursive subtitle on the template's cover page.
                string sFiltro = ObtenerTextoFiltro(languageId, parameters);

                //-- Get absolute PDF path in ouput
                String localTemplatepathFile = AppDomain.CurrentDomain.BaseDirectory + "\\" + ResourceDictionary["PdfReportComparativoTemplate"];
                //--  create a file for the content
                String tempPDF = Path.GetTempFileName();
                //--  -create a file for the bookmark
                String tempPDFBookmark = Path.GetTempFileName();
                // Running page total for the merged document: it starts with the template's page
                // count and later adds the pages of the generated content, giving the "of N"
                // figure that UpdateTemplate stamps.
                int totalPages = 0;

                #region STAGE1 -- CONTENT (input: Datatable and output contentfile)
                // FileMode.Append on the empty file that GetTempFileName just created writes from
                // the start of it. FileShare.None keeps the file locked until the document is
                // closed at the end of this block.
                using (FileStream fs = new FileStream(tempPDF, FileMode.Append, FileAccess.Write, FileShare.None))
                {
                    Document documentContent = new Document(new iTextSharp.text.Rectangle(PageSize.A4));
                    PdfWriter pdfWriterContent = PdfWriter.GetInstance(documentContent, fs);

                    //read template to catch number of pages
                    PdfReader reader = new PdfReader(localTemplatepathFile);
                    totalPages = reader.NumberOfPages;

                    // The page event object receives the template's page count and the titles, and
                    // is attached to the writer before documentContent.Open so that it is in place
                    // when the first content page starts.
                    PageEvents3 pageEvents = new PageEvents3(this);
                    pageEvents.numPagesPart1 = reader.NumberOfPages;

                    pageEvents.sTitle = sTitleUA;
                    pageEvents.sSubTitle = sTitleUA;
                    pageEvents.sFileName = Path.GetFileNameWithoutExtension(path);

                    reader.Close();
                    //Write PageNumbers and Header/Footer
                    pdfWriterContent.PageEvent = pageEvents;

                    documentContent.Open();

                    float currentY;

                    // Content starts 80 points below the top edge; on A4 (842 high) the first
                    // table is written at y = 762.
                    currentY = documentContent.PageSize.Height - ContentMarginTop;

                    //- Information About UA. Title
                    GenerateSectionResultados(documentContent, pdfWriterContent, sTitleUA, sFiltro, study, parameters, ref currentY);

                    // PageNumber is read before documentContent.Close, while the writer still
                    // reports the last content page. With a 3-page template and 12 content pages,
                    // totalPages becomes 15.
                    totalPages += pdfWriterContent.PageNumber;

                    documentContent.Close();
                }

                #endregion

                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ProgressProperties.IsIndeterminated = true;
                    ProgressProperties.ShowProgress = true;
                    ProgressProperties.ProgressMessage = "Paso 5 de 5 - Generando documento .pdf ...";
                }
                ), DispatcherPriority.Send);

                // Stamps the cover page and the footers of the template copy into tempPDFBookmark.
                // This must run after the content stage because it needs the final totalPages.
                UpdateTemplate(localTemplatepathFile, tempPDFBookmark, sTitleUA, sFiltro, totalPages, Path.GetFileNameWithoutExtension(path));

                //--- final document
                rc.MergeAndEncrypt(tempPDFBookmark, tempPDF, path, "ERP Informe comparativo");
                //-- cleanup, delete the work files:
                try
                {
                    // Each temporary file is deleted in its own try block, so a failure on one
                    // still lets the other be removed, and neither failure reaches the caller once
                    // the final file has been written.
                    File.Delete(tempPDFBookmark);
                }
                catch (Exception)
                {

                }

                try
                {
                    File.Delete(tempPDF);
                }
                catch (Exception)
                {

                }
            }
            catch (Exception)
            {
                // Generate runs away from the UI thread, where the message box belongs.
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                    // The texts come from App.Current resources, not from the report's
                    // ResourceDictionary, so the error box follows the application's language
                    // rather than the report language.
                    MessageBox.Show((string)App.Current.FindResource("GeneratePDFError"), (string)App.Current.FindResource("MBoxTitleGeneratePDF"), MessageBoxButton.OK, MessageBoxImage.Error);
                }));
                // The exception is rethrown after the message box is shown, so the caller still
                // sees the failure with its original stack.
                throw;
            }
            finally
            {
                // Runs on success and on failure alike: the progress display is hidden and the
                // per-run database context is released.
                App.Current.Dispatcher.Invoke(new Action(() => { ProgressProperties.ShowProgress = false; }), DispatcherPriority.Send);
                _database.Dispose();
            }
        }

        /// <summary>
        /// Copies the template to filePath through a PdfStamper and draws on it. Page 1 receives
        /// the study name and the title block; every page from 2 to the end receives two footer
        /// lines and the "page X of TotalPages" text. Only the template's own pages are stamped
        /// here; the content pages are handled by the page event object during the content stage.
        /// </summary>
        private void UpdateTemplate(string localTemplatepathFile, string filePath, string TitleFooter, string subTitleFooter, int TotalPages, string sFileName)
        {
            //- Read Template
            PdfReader pdfReader = new PdfReader(localTemplatepathFile);

            //- Open Template to edit
            // The iTextSharp port leaves the stream open when the stamper closes.
            var stream = new FileStream(filePath, FileMode.Create);
            // The stamper writes its output into stream when it is closed, so pdfStamper.Close
            // must come before stream.Close at the end of this method.
            PdfStamper pdfStamper = new PdfStamper(pdfReader, stream);
            pdfStamper.RotateContents = false;
            //Run and edit pages
            PdfContentByte pdfPageContents = pdfStamper.GetOverContent(1);
            //-- FOOTER  
            //--BoxFooter 
            //Fill TitleFooter
            Phrase p = new Phrase(TitleFooter, rc.FontBigBold);


            // Single-column table, 400 points wide and centred, holding the "ESTUDIO:" line in
            // bold 18-point type.
            PdfPTable footerTbl = new PdfPTable(1);
            float[] hwidths = { 400f };
            footerTbl.SetWidths(hwidths);
            footerTbl.TotalWidth = 400f;
            footerTbl.DefaultCell.Border = PdfPCell.BOTTOM_BORDER;
            footerTbl.HorizontalAlignment = Element.ALIGN_CENTER;
            PdfPCell cellu = new PdfPCell(new Paragraph("ESTUDIO: " + sFileName, rc.FontBigBold));
            cellu.BorderWidth = 0;
            cellu.Padding = 4;
            cellu.Colspan = 4;
            cellu.HorizontalAlignment = Element.ALIGN_CENTER;
            footerTbl.AddCell(cellu);
            ColumnText ctu = new ColumnText(pdfStamper.GetOverContent(1));
            ctu.AddElement(footerTbl);
            // ColumnText fills the rectangle from its upper edge down, so this line starts at y =
            // 440 between x = 50 and x = 530, above the title block placed at y = 340 below.
            ctu.SetSimpleColumn(ContentMarginBottom, ContentMarginBottom, 530, 440);
            ctu.Go();

            // Second cover block: the analysis unit title in bold, an empty spacer cell, then the
            // filter text in the 16-point italic font.
            footerTbl = new PdfPTable(1);
            hwidths = new float[] { 400f };
            footerTbl.SetWidths(hwidths);
            footerTbl.TotalWidth = 400f;
            footerTbl.DefaultCell.Border = PdfPCell.BOTTOM_BORDER;
            footerTbl.HorizontalAlignment = Element.ALIGN_CENTER;
            cellu = new PdfPCell(new Paragraph(p));
            cellu.BorderWidth = 0;
            cellu.Padding = 4;
            cellu.Colspan = 4;
            cellu.HorizontalAlignment = Element.ALIGN_CENTER;
            footerTbl.AddCell(cellu);

            cellu = new PdfPCell(new Paragraph(""));
            cellu.BorderWidth = 0;
            cellu.Padding = 4;
            cellu.Colspan = 4;
            footerTbl.AddCell(cellu);
            
            cellu = new PdfPCell(new Paragraph(new Phrase(subTitleFooter, rc.FontCursive)));
            cellu.BorderWidth = 0;
            cellu.Padding = 4;
            cellu.Colspan = 4;
            cellu.HorizontalAlignment = Element.ALIGN_CENTER;
            footerTbl.AddCell(cellu);

            ColumnText ct = new ColumnText(pdfStamper.GetOverContent(1));
            ct.AddElement(footerTbl);
            ct.SetSimpleColumn(ContentMarginBottom, ContentMarginBottom, 530, 340);
            ct.Go();

            //Change TotalPages in Page -> getPage/ TotalPages
            for (int ipa = 2; ipa <= pdfReader.NumberOfPages; ipa++)
            {
                pdfPageContents = pdfStamper.GetOverContent(ipa);
                //Titulo del informe
                ColumnText.ShowTextAligned(pdfPageContents, Element.ALIGN_LEFT,
                     new Phrase("INFORME COMPARATIVO POR UNIDAD DE ANÁLISIS. ESTUDIO: " + sFileName, rc.FontXSmall), ContentMarginLeft, 37, 0);

                ColumnText.ShowTextAligned(pdfPageContents, Element.ALIGN_LEFT,
                     new Phrase("Unidad de análisis: " + TitleFooter, rc.FontXSmall), ContentMarginLeft, 27, 0);

                // The resource string is formatted with the current page number and the total is
                // appended after it. With TotalPages = 15, page 2 receives the formatted text for
                // 2 followed by "15".
                string sPaging = string.Format((string)ResourceDictionary["PrintedSurveyPaging"], ipa) + TotalPages.ToString();
                ColumnText.ShowTextAligned(pdfPageContents, Element.ALIGN_LEFT,
                     new Phrase(sPaging, rc.FontNormal), 440, 783, 0);
            }

            pdfStamper.Close();
            stream.Close();
        }

        /// <summary>
        /// Writes the whole results section (4.x) into doc at absolute positions. It covers the
        /// population identification, the participation and per-variable charts, the factor summary
        /// charts, the coloured risk map, and then for each factor a chart, a zone-count table, a
        /// statistics table and per-question tables. currentY is passed by ref so Generate sees
        /// where the content ended.
        /// </summary>
        public void GenerateSectionResultados(Document doc, PdfWriter writer, string sTitleUA, string sFiltro, Study study, ObservableCollection<AdminGeneralReportParam> Parameters, ref float currentY)
        {
            // 595 - (83 * 2 + 120) = 309. CreateTextTable sets the real width to 429, so this
            // array only gives the single column its relative share.
            float TableWidth = doc.PageSize.Width - (ContentMarginLeft * 2 + 120f);
            float[] Widths = new float[] { TableWidth };

            
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ProgressProperties.ProgressMessage = "Generando el texto inicial...";
                }
                ), DispatcherPriority.Send);

            
            #region Texto inicial             
            PdfPTable table = CreateTextTable(doc, Widths);
            // Cell padding shared by the risk map header, the zone tables and the per-question
            // tables further down.
            int cellPadding = 2;
            table.SetWidths(Widths);
            table.TotalWidth = doc.PageSize.Width - ContentMarginLeft * 2;
            
                      
            table.AddCell(rc.AddParagraph(doc, "4. RESULTADOS", rc.FontBold));
            
            table.AddCell(rc.AddParagraph(doc, "4.1 Identificación del colectivo", rc.FontBold));            
            table.AddCell(rc.AddParagraph(doc, sTitleUA.ToUpper() + " (" + sFiltro + ")", rc.FontNormal));
           
            table.AddCell(rc.AddParagraph(doc, "4.2 Datos sociodemográficos de la población", rc.FontBold));            
            table.AddCell(rc.AddParagraph(doc, "Se muestran los gráficos de distribución de la población por las diferentes unidades de análisis o variables independientes que se hayan definido. Asímismo, se incluyen los gráficos en los que se refleja la tasa de participación. ", rc.FontNormal));
            
            

            // Each InsertTable call returns the new currentY, which must be fed into the next
            // call; skipping the assignment would make the next table overwrite this one.
            currentY = InsertTable(doc, writer, currentY, table);
            #endregion

            #region Tasa de participación                                                         

            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgressProperties.ProgressMessage = "Generando el gráfico \"Tasa de participación\"...";
            }
           ), DispatcherPriority.Send);  


            PdfPTable tableGrf = CreateTextTable(doc, Widths);
           // The participation chart is requested at 430 pixels wide, about the width of a full
           // text table, while the per-variable charts below use 210 so that two fit side by side.
           Bitmap bmTasaDeParticipacion = GraphicsMaker.Agrupado.GetParticipationRate(study, Language, 430, rInfo);
           tableGrf.AddCell(rc.AddImage(doc, bmTasaDeParticipacion));
            currentY = InsertTable(doc, writer, currentY, tableGrf);
            #endregion

            #region Otros graficos preguntas variables


            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgressProperties.ProgressMessage = "Generando los gráficos de preguntas variables...";
            }
           ), DispatcherPriority.Send);  

            //-- PREGUNTAS VARIABLE            
            IQueryable<Question> queryVariables = from x in App.Current.DB.Questions
                                                  where x.StudyId == study.StudyId &&
                                                        x.IsVariable == true
                                                  orderby x.QuestionId
                                                  select x;

            // Two-column grid for the per-variable charts. Images are added one at a time, and the
            // table is written and replaced every two images, so each table holds one row. With 5
            // variable questions, tables are written at qSeq 2 and 4 and the fifth image goes into
            // the last table together with a blank cell.
            PdfPTable tableImgPregs = new PdfPTable(2);
            float[] hwidths = new float[] { 270f,270 };
            tableImgPregs.SetWidths(hwidths);
            tableImgPregs.TotalWidth = doc.PageSize.Width - ContentMarginLeft * 2;

            int qSeq = 0;
            foreach (var question in queryVariables)
            {
                if (qSeq % 2 == 0 && qSeq > 0)
                {
                    currentY = InsertTable(doc, writer, currentY, tableImgPregs);

                    tableImgPregs = new PdfPTable(2);
                    tableImgPregs.SetWidths(hwidths);
                    tableImgPregs.TotalWidth = doc.PageSize.Width - ContentMarginLeft * 2;
                }
                Bitmap bmQuestionDetail = GraphicsMaker.Agrupado.GetParticipationRate_byVariable(study, Language, 210, rInfo, question);
                tableImgPregs.AddCell(rc.AddImage(doc, bmQuestionDetail));

                qSeq++;
            }
            if (qSeq > 0)
            {
                if (qSeq % 2 != 0)// si es impar añadimos una celda en blanco para que el renderizado no se descuadre
                {
                    PdfPCell emptyCell = new PdfPCell();
                    emptyCell.BorderWidth = 0;
                    tableImgPregs.AddCell(emptyCell);
                }
                currentY = InsertTable(doc, writer, currentY, tableImgPregs);
            }
            #endregion

            // Section 4.3 always starts on a new page, and currentY is reset to the top content
            // position to match.
            doc.NewPage();
            currentY = doc.PageSize.Height - ContentMarginTop;

            #region Grafico General, comparativas Factores

            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgressProperties.ProgressMessage = "Generando el gráfico \"Valoración de la exposición a los factores de riesgo psicosocial\"...";
            }
           ), DispatcherPriority.Send);  
                
            PdfPTable tableexposicion = CreateTextTable(doc, Widths);
            tableexposicion.AddCell(rc.AddParagraph(doc, "4.3.\tValoración de la exposición a los factores de riesgo psicosocial por unidad de análisis", rc.FontBold));
            tableexposicion.AddCell(rc.AddParagraph(doc, "Se muestra la tabla resumen de la prevalencia de la exposición para cada una de las distintas opciones de respuesta de la unidad de análisis " + sTitleUA.ToUpper() + " en los nueve factores que analiza el método FPSICO 3.1 (resultado de sumar Situación adecuada con Riesgo moderado y Riesgo elevado con Riesgo muy elevado).", rc.FontNormal));

            // The extra subtraction doubles the usual gap below the introduction text, to 10
            // points.
            currentY = InsertTable(doc, writer, currentY, tableexposicion) - ContentSpacingAfterTable;

            #endregion

            #region Grafico principal

            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgressProperties.ProgressMessage = "Generando el gráfico principal...";
            }
           ), DispatcherPriority.Send);  

            // Same two-per-row layout as the variable charts, here for the factor summary images
            // returned by GetComparativoResumenImage.
            PdfPTable tableImgFactors = new PdfPTable(2);
            float[] hwidthsFactor = new float[] { 270f, 270f };
            tableImgFactors.SetWidths(hwidthsFactor);
            tableImgFactors.TotalWidth = doc.PageSize.Width - ContentMarginLeft * 2;


            List<Factor> lFactors = (from x in App.Current.DB.Factors
                                     orderby x.FactorId
                                     select x).ToList();

            // The options of the analysis unit question, ordered by AnswerId. Their literal texts
            // in the report language become lAUText, which sets the order of rows and columns in
            // every later table. That text is also matched against the AU field of the loaded
            // records, so an option whose literal differs from the stored AU text gets no counts.
            // SingleOrDefault yields null when an answer has no literal in this language.
            IOrderedQueryable<Answer> answersQuery = from x in _database.Answers
                                                     where x.QuestionId == rInfo.SelectedAnalysisUnitId
                                                     orderby x.AnswerId
                                                     select x;
            List<string> lAUText = new List<string>();

            foreach (var item in answersQuery)
            {
                string sAUText = _database.Literals.Where(x => x.AnswerId == item.AnswerId && x.LanguageId == this.Language.LanguageId).Select(x => x.LiteralText).SingleOrDefault();
                lAUText.Add(sAUText);
            }

            List<Bitmap> lstFileImagesFactors = GraphicsMaker.Comparativo.GetComparativoResumenImage(study, Language, 210, rInfo, lFactors, true, true, lAUText);

            int i = 0;
            foreach (var item in lstFileImagesFactors)
            {
                if (i % 2 == 0 && i > 0)
                {
                    currentY = InsertTable(doc, writer, currentY, tableImgFactors);

                    tableImgFactors = new PdfPTable(2);
                    tableImgFactors.SetWidths(hwidthsFactor);
                    tableImgFactors.TotalWidth = doc.PageSize.Width - ContentMarginLeft * 2;
                }

                tableImgFactors.AddCell(rc.AddImage(doc, item));
                i++;
            }
            if (i > 0)
            {
                if (i % 2 != 0)// si es impar añadimos una celda en blanco para que el renderizado no se descuadre
                {
                    PdfPCell emptyCell = new PdfPCell();
                    emptyCell.BorderWidth = 0;
                    tableImgFactors.AddCell(emptyCell);
                }
                currentY = InsertTable(doc, writer, currentY, tableImgFactors);
            }
            #endregion

            #region Tabla comparativa
            // Risk map: one label column of 80 and nine factor columns of 37. The header rows are
            // a blank cell plus a title spanning 9 columns, then a blank cell plus one code cell
            // per factor, so the rows line up when the Factors table holds nine rows.
            PdfPTable mainTable = new PdfPTable(10);
            mainTable.SetWidths(new float[] { 80f, 37f, 37f, 37f, 37f, 37f, 37f, 37f, 37f, 37f });
            mainTable.TotalWidth = doc.PageSize.Width - ContentMarginLeft * 2;

            PdfPCell cell = new PdfPCell(new Phrase("", rc.FontNormal));
            cell.BorderWidth = 0;
            mainTable.AddCell(cell);

            PdfPCell cell2 = new PdfPCell(new Phrase("Mapa de riesgos psicosociales: " + sTitleUA.ToUpper() + " / factor de riesgo", rc.FontBold));
            cell2.BorderWidth = 0;
            cell2.Padding = cellPadding;
            cell2.Colspan = 9;
            cell2.HorizontalAlignment = Element.ALIGN_CENTER;
            mainTable.AddCell(cell2);

            mainTable.AddCell(cell);

            List<Factor> orderedFactors = (from x in App.Current.DB.Factors
                                           orderby x.FactorId
                                           select x).ToList();

            foreach (var item in orderedFactors)
            {
                PdfPCell cell3 = new PdfPCell(new Phrase(item.Code, rc.FontNormal));
                cell3.BorderWidth = 1;
                cell3.HorizontalAlignment = Element.ALIGN_CENTER;
                mainTable.AddCell(cell3);
            }

            OleDbOperations_Reports oleDbReports = new OleDbOperations_Reports();
            List<ComparativoResumen> lComparativoResumen = rInfo.ComparativoResumen();
            // The factor codes are taken in FactorId order, the same order as the header cells, so
            // each percentage lands under its own code.
            List<string> factorCodes = (from x in lFactors orderby x.FactorId select x.Code).ToList();
            foreach (var AU in lAUText)
            {
                PdfPCell cell5 = new PdfPCell(new Phrase(AU, rc.FontNormal));
                cell5.BorderWidth = 1;
                cell5.HorizontalAlignment = Element.ALIGN_CENTER;
                mainTable.AddCell(cell5);

                foreach (var factor in factorCodes)
                {
                    // Records in zones 1 and 2 count as positive and those in zones 3 and 4 as
                    // negative, each as a share of all records for this factor and option, rounded
                    // to one decimal. Example: 3 records, 2 in zone 1 and 1 in zone 4, give pos =
                    // 66.7 and neg = 33.3. The cell then shows 66.7%.
                    int iTotal = lComparativoResumen.Where(x => x.Code == factor && x.AU == AU).Count();
                    int negative = lComparativoResumen.Where(x => x.Code == factor && x.AU == AU && (x.ZoneId == 3 || x.ZoneId == 4)).Count();
                    int positive = lComparativoResumen.Where(x => x.Code == factor && x.AU == AU && (x.ZoneId == 1 || x.ZoneId == 2)).Count();
                    double pos = iTotal > 0 ? (double.Parse(decimal.Round(decimal.Divide((positive * 100), iTotal), 1).ToString())) : 0;
                    double neg = iTotal > 0 ? (double.Parse(decimal.Round(decimal.Divide((negative * 100), iTotal), 1).ToString())) : 0;
                    double total = Math.Max(pos, neg);

                    PdfPCell cell4 = new PdfPCell(new Phrase(total.ToString() + "%", rc.FontNormal));
                    // Uses the same colour as the Verde zone cells when pos >= neg, and the Rojo
                    // colour otherwise; ties, including the 0/0 case with no records, take the
                    // first colour.
                    cell4.BackgroundColor = (pos >= neg) ? new BaseColor(ColorTranslator.FromHtml("#00b04f")) : new BaseColor(ColorTranslator.FromHtml("#ff0000"));
                    cell4.BorderWidth = 1;
                    cell4.HorizontalAlignment = Element.ALIGN_CENTER;
                    mainTable.AddCell(cell4);
                }
            }
            currentY = InsertTable(doc, writer, currentY, mainTable);

            #endregion

            #region Comparativa detalle
            PdfPTable table_confor = CreateTextTable(doc, Widths);
            table_confor.AddCell(rc.AddParagraph(doc, "Se expone detalladamente la comparativa de las distintas opciones de respuesta de la Unidad de análisis " + sTitleUA.ToUpper() + " en los nueve factores distintos.", rc.FontNormal));

            currentY = InsertTable(doc, writer, currentY, table_confor);

            // Numbers the factor subsections 4.3.1, 4.3.2 … by loop position. The same counter
            // also filters the per-question data below.
            int iFactor = 0;
            foreach (var factor in orderedFactors)
            {

                iFactor += 1;
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ProgressProperties.IsIndeterminated = true;
                    ProgressProperties.ShowProgress = true;
                    // The step 4 progress message is refreshed once per factor, with the factor
                    // code.
                    ProgressProperties.ProgressMessage = string.Format("Paso 4 de 5 - Calculando datos Factor ({0}) ...", factor.Code);
                }
                ), DispatcherPriority.Send);

                //---------------------------------
                // Descripción Factor y gráfico
                //---------------------------------

                PdfPTable tableFactor = CreateTextTable(doc, Widths);
                tableFactor.AddCell(rc.AddParagraph(doc, "4.3." + iFactor + " " + factor.Description, rc.FontBold));
                currentY = InsertTable(doc, writer, currentY, tableFactor);

                PdfPTable tableFactorDetail = CreateTextTable(doc, Widths);
                // The detail chart for one factor is built from the single matching Factor in
                // lFactors and spans the full text width (430).
                Bitmap bmFactor = GraphicsMaker.Comparativo.GetComparativoFactorsImage(study, Language, 430, rInfo, lFactors.Where(x => x.FactorId == factor.FactorId).SingleOrDefault(), true, true, lAUText);
                tableFactorDetail.AddCell(rc.AddImage(doc, bmFactor));
                currentY = InsertTable(doc, writer, currentY, tableFactorDetail);

                #region Tabla Factor                
                //---------------------------------
                // 1. Tabla nivel de riesgo por AU
                //---------------------------------

                PdfPTable tableFactorNivelRiesgo = new PdfPTable(5);
                tableFactorNivelRiesgo.SetWidths(new float[] { 120f, 78f, 78f, 78f, 78f });
                tableFactorNivelRiesgo.TotalWidth = doc.PageSize.Width - ContentMarginLeft * 2;

                cell = new PdfPCell(new Phrase("", rc.FontNormal));
                cell.BorderWidth = 0;
                tableFactorNivelRiesgo.AddCell(cell);

                cell2 = new PdfPCell(new Phrase("Nº de trabajadores en cada nivel de riesgo", rc.FontNormal));
                cell2.BorderWidth = 1;
                cell2.Padding = cellPadding;
                cell2.Colspan = 4;
                cell2.HorizontalAlignment = Element.ALIGN_CENTER;
                tableFactorNivelRiesgo.AddCell(cell2);

                // The label cell above the option names takes the question text of the first entry
                // in rInfo.AUList.
                cell2 = new PdfPCell(new Phrase(rInfo.AUList.Select(X => X.QuestionText).First(), rc.FontNormal));
                cell2.BorderWidth = 1;
                cell2.HorizontalAlignment = Element.ALIGN_CENTER;
                tableFactorNivelRiesgo.AddCell(cell2);

                foreach (var zone in App.Current.DB.Zones)
                {
                    cell2 = new PdfPCell(new Phrase(zone.Description, rc.FontNormal));
                    cell2.BorderWidth = 1;
                    cell2.HorizontalAlignment = Element.ALIGN_CENTER;
                    tableFactorNivelRiesgo.AddCell(cell2);
                }

                foreach (var AU in lAUText)
                {
                    cell2 = new PdfPCell(new Phrase(AU, rc.FontNormal));
                    tableFactorNivelRiesgo.AddCell(cell2);

                    foreach (var Zone in App.Current.DB.Zones)
                    {
                        // Number of records for this factor, option and zone. Zones whose Colour
                        // is none of the four handled names keep the default background.
                        int zoneTotal = lComparativoResumen.Where(x => x.Code == factor.Code && x.AU == AU && x.ZoneId == Zone.ZoneId).Count();
                        cell2 = new PdfPCell(new Phrase(zoneTotal.ToString(), rc.FontNormal));
                        cell2.BorderWidth = 1;
                        cell2.Padding = cellPadding;
                        if (Zone.Colour == "Verde")
                        {
                            cell2.BackgroundColor = new BaseColor(ColorTranslator.FromHtml("#00b04f"));
                        }
                        if (Zone.Colour == "Amarillo")
                        {
                            cell2.BackgroundColor = new BaseColor(ColorTranslator.FromHtml("#ffff00"));
                        }
                        if (Zone.Colour == "Naranja")
                        {
                            cell2.BackgroundColor = new BaseColor(ColorTranslator.FromHtml("#ffbf00"));
                        }
                        if (Zone.Colour == "Rojo")
                        {
                            cell2.BackgroundColor = new BaseColor(ColorTranslator.FromHtml("#ff0000"));
                        }
                        cell2.HorizontalAlignment = Element.ALIGN_CENTER;
                        tableFactorNivelRiesgo.AddCell(cell2);
                    }
                }
                currentY = InsertTable(doc, writer, currentY, tableFactorNivelRiesgo);
                #endregion

                #region Tabla general comparativa


                //---------------------------------
                // 3. Tabla general comparativa
                //---------------------------------

                PdfPTable tableComparativaGeneral = new PdfPTable(5);
                // The statistics table is 80 points narrower than the full width, 349 on A4, and
                // is written with a leftShift of 40, so it starts at x = 123.
                tableComparativaGeneral.SetWidths(new float[] { 120f, 78f, 78f, 78f, 78f });
                tableComparativaGeneral.TotalWidth = doc.PageSize.Width - ContentMarginLeft * 2 - ContentMarginTop;
                rc.SetCell(ref tableComparativaGeneral, "");
                rc.SetCell(ref tableComparativaGeneral, "Rango");
                rc.SetCell(ref tableComparativaGeneral, "Media");
                rc.SetCell(ref tableComparativaGeneral, "Desv. típica");
                rc.SetCell(ref tableComparativaGeneral, "Mediana");


                foreach (var AU in lAUText)
                {
                    // Rank, mean, standard deviation and median for one option of the analysis
                    // unit on this factor, computed from the already loaded summary list. NaN
                    // values are printed as 0.00.
                    StatisticData statistics = oleDbReports.GetComparativoDatosPorFactor(study.StudyId, factor.FactorId, lComparativoResumen, AU);

                    rc.SetCell(ref tableComparativaGeneral, AU);
                    rc.SetCell(ref tableComparativaGeneral, statistics.Rank);
                    rc.SetCell(ref tableComparativaGeneral, String.Format("{0:0.00}", (statistics.Mean.ToString() == "NaN" ? 0 : statistics.Mean)));
                    rc.SetCell(ref tableComparativaGeneral, String.Format("{0:0.00}", (statistics.StandardDeviation.ToString() == "NaN" ? 0 : statistics.StandardDeviation)));
                    rc.SetCell(ref tableComparativaGeneral, String.Format("{0:0.00}", (statistics.Median.ToString() == "NaN" ? 0 : statistics.Median)));
                }
                currentY = InsertTable(doc, writer, currentY, tableComparativaGeneral, 40);



                #endregion


                // The filter matches on the loop position iFactor, not on factor.FactorId. It
                // picks the right questions only when FactorIds run 1, 2, 3 … in the same order as
                // orderedFactors.
                List<PreguntasPorFactor> Preguntas = rInfo.PreguntasPorFactor().Where(x => x.FactorId == iFactor).ToList();

                PdfPTable tableFactorDesc;
                // AU, CT and DP split their questions into titled blocks by fixed question codes.
                // Each block is filtered from Preguntas, its question texts are taken in
                // QuestionId order without duplicates, and WriteDatosPreguntas renders them. Any
                // other factor code renders all of its questions under one introduction.
                switch (factor.Code)
                {

                    #region AU
                    case "AU":
                        tableFactorDesc = CreateTextTable(doc, Widths);
                        tableFactorDesc.AddCell(rc.AddParagraph(doc, string.Format("La evaluación de {0} se recoge en dos grandes bloques partir de los siguientes 12 ítems de los que se adjuntan el porcentaje de respuestas dadas a cada pregunta y el gráfico que lo representa:", factor.Description), rc.FontNormal));
                        tableFactorDesc.AddCell(rc.AddParagraph(doc, " ", rc.FontNormal));

                        tableFactorDesc.AddCell(rc.AddParagraph(doc, "Autonomía temporal", rc.FontUnderline));
                        currentY = InsertTable(doc, writer, currentY, tableFactorDesc);

                        List<string> lCodesAU = new List<string> { "3", "7", "8", "9" };
                        List<PreguntasPorFactor> tmpPreguntas = Preguntas.OrderBy(x => x.Code).Where(x => lCodesAU.Contains(x.Code)).ToList();
                        List<string> lstPreguntas = tmpPreguntas.OrderBy(x => x.QuestionId).Select(x => x.Pregunta).Distinct().ToList();
                        currentY = WriteDatosPreguntas(doc, writer, currentY, Widths, cellPadding, lAUText, tmpPreguntas, lstPreguntas);

                        tableFactorDesc = CreateTextTable(doc, Widths);
                        tableFactorDesc.AddCell(rc.AddParagraph(doc, "Autonomía decisional", rc.FontUnderline));
                        currentY = InsertTable(doc, writer, currentY, tableFactorDesc);

                        lCodesAU = new List<string> { "10a", "10b", "10c", "10d", "10e", "10f", "10g", "10h" };
                        tmpPreguntas = Preguntas.OrderBy(x => x.Code).Where(x => lCodesAU.Contains(x.Code)).ToList();
                        lstPreguntas = tmpPreguntas.OrderBy(x => x.QuestionId).Select(x => x.Pregunta).Distinct().ToList();
                        currentY = WriteDatosPreguntas(doc, writer, currentY, Widths, cellPadding, lAUText, tmpPreguntas, lstPreguntas);

                        break;
                    #endregion

                    #region CT
                    case "CT":

                        tableFactorDesc = CreateTextTable(doc, Widths);
                        tableFactorDesc.AddCell(rc.AddParagraph(doc, string.Format("La evaluación de {0} se recoge en tres grandes bloques a partir de los siguientes 13 ítems de los que se adjuntan el porcentaje de respuestas dadas a cada pregunta y el gráfico que lo representa:", factor.Description), rc.FontNormal));
                        tableFactorDesc.AddCell(rc.AddParagraph(doc, " ", rc.FontNormal));

                        tableFactorDesc.AddCell(rc.AddParagraph(doc, "Presiones de tiempos", rc.FontUnderline));                        
                        currentY = InsertTable(doc, writer, currentY, tableFactorDesc);

                        List<string> lCodesCT = new List<string> { "23", "24", "25" };
                        List<PreguntasPorFactor> tmpPreguntasCT = Preguntas.OrderBy(x => x.Code).Where(x => lCodesCT.Contains(x.Code)).ToList();
                        List<string> lstPreguntasCT = tmpPreguntasCT.OrderBy(x => x.QuestionId).Select(x => x.Pregunta).Distinct().ToList();
                        currentY = WriteDatosPreguntas(doc, writer, currentY, Widths, cellPadding, lAUText, tmpPreguntasCT, lstPreguntasCT);


                        tableFactorDesc = CreateTextTable(doc, Widths);
                        tableFactorDesc.AddCell(rc.AddParagraph(doc, "Esfuerzo de atención", rc.FontUnderline));
                        currentY = InsertTable(doc, writer, currentY, tableFactorDesc);

                        lCodesCT = new List<string> { "21", "22", "27", "30", "31", "32"};
                        tmpPreguntasCT = Preguntas.OrderBy(x => x.Code).Where(x => lCodesCT.Contains(x.Code)).ToList();
                        lstPreguntasCT = tmpPreguntasCT.OrderBy(x => x.QuestionId).Select(x => x.Pregunta).Distinct().ToList();
                        currentY = WriteDatosPreguntas(doc, writer, currentY, Widths, cellPadding, lAUText, tmpPreguntasCT, lstPreguntasCT);

                        tableFactorDesc = CreateTextTable(doc, Widths);
                        tableFactorDesc.AddCell(rc.AddParagraph(doc, "Cantidad y dificultad de la tarea", rc.FontUnderline));
                        currentY = InsertTable(doc, writer, currentY, tableFactorDesc);

                        lCodesCT = new List<string> { "26", "28", "29","4" };
                        tmpPreguntasCT = Preguntas.OrderBy(x => x.Code).Where(x => lCodesCT.Contains(x.Code)).ToList();
                        lstPreguntasCT = tmpPreguntasCT.OrderBy(x => x.QuestionId).Select(x => x.Pregunta).Distinct().ToList();
                        currentY = WriteDatosPreguntas(doc, writer, currentY, Widths, cellPadding, lAUText, tmpPreguntasCT, lstPreguntasCT);

                        break;
                    #endregion

                    #region DP
                    case "DP":

                        tableFactorDesc = CreateTextTable(doc, Widths);
                        tableFactorDesc.AddCell(rc.AddParagraph(doc, string.Format("La evaluación de {0} se recoge en dos grandes bloques a partir de los siguientes 9 ítems de los que se adjuntan el porcentaje de respuestas dadas a cada pregunta y el gráfico que lo representa:", factor.Description), rc.FontNormal));
                        tableFactorDesc.AddCell(rc.AddParagraph(doc, " ", rc.FontNormal));

                        tableFactorDesc.AddCell(rc.AddParagraph(doc, "Exigencias cognitivas", rc.FontUnderline));
                        currentY = InsertTable(doc, writer, currentY, tableFactorDesc);

                        List<string> lCodesDP = new List<string> { "33a", "33b", "33c", "33d", "33e" };
                        List<PreguntasPorFactor> tmpPreguntasDP = Preguntas.OrderBy(x => x.Code).Where(x => lCodesDP.Contains(x.Code)).ToList();
                        List<string> lstPreguntasDP = tmpPreguntasDP.OrderBy(x => x.QuestionId).Select(x => x.Pregunta).Distinct().ToList();
                        currentY = WriteDatosPreguntas(doc, writer, currentY, Widths, cellPadding, lAUText, tmpPreguntasDP, lstPreguntasDP);


                        tableFactorDesc = CreateTextTable(doc, Widths);
                        tableFactorDesc.AddCell(rc.AddParagraph(doc, "Exigencias emocionales", rc.FontUnderline));
                        currentY = InsertTable(doc, writer, currentY, tableFactorDesc);

                        lCodesDP = new List<string> { "33f", "34a", "34b", "34c", "34d", "35", "36" };
                        tmpPreguntasDP = Preguntas.OrderBy(x => x.Code).Where(x => lCodesDP.Contains(x.Code)).ToList();
                        lstPreguntasDP = tmpPreguntasDP.OrderBy(x => x.QuestionId).Select(x => x.Pregunta).Distinct().ToList();
                        currentY = WriteDatosPreguntas(doc, writer, currentY, Widths, cellPadding, lAUText, tmpPreguntasDP, lstPreguntasDP);
                        break;

                    #endregion

                    #region A.SDependiente - AD.SIndependiente
                    default:
                        List<string> lstPreguntasGeneral = Preguntas.OrderBy(x => x.QuestionId).Select(x => x.Pregunta).Distinct().ToList();
                        tableFactorDesc = CreateTextTable(doc,Widths);
                        tableFactorDesc.AddCell(rc.AddParagraph(doc, string.Format("La evaluación de la adecuación y de la calidad del {0} se hace a partir de los siguientes ítems de los que se adjuntan el porcentaje de respuestas dadas a cada pregunta y el gráfico que lo representa:", factor.Description), rc.FontNormal));
                        currentY = InsertTable(doc, writer, currentY, tableFactorDesc);
                        currentY = WriteDatosPreguntas(doc, writer, currentY, Widths, cellPadding, lAUText, Preguntas, lstPreguntasGeneral);
                        break;
                        #endregion
                }
            }
            // The statistics helper is released only after the last factor, because the statistics
            // table inside the loop uses it for every option.
            oleDbReports.Dispose();
            #endregion
        }
        /// <summary>
        /// Renders each question text in Preguntas, in list order. For each one it writes a heading
        /// with the question code, a table of answer percentages per analysis unit option, and a
        /// bar chart of the same figures. lPreguntas holds the count rows (option, answer, Count)
        /// for those questions. The method returns the currentY below the last chart.
        /// </summary>
        private float WriteDatosPreguntas(Document doc, PdfWriter writer, float currentY, float[] widths, int cellPadding, List<string> lAU, List<PreguntasPorFactor> lPreguntas, List<string> Preguntas )
        {
            foreach (var question in Preguntas)
            {
                // Every text in Preguntas was taken from lPreguntas at the call sites, so First
                // always finds a match.
                PreguntasPorFactor firstItem = lPreguntas.Where(x => x.Pregunta == question).First();
                
                string questionText = firstItem.Pregunta;
                // Questions coded 19, 21 or 22 get the "(Sólo a título descriptivo)" suffix on
                // their heading.
                if (new List<string> { "19", "21", "22" }.Contains(firstItem.Code))
                {
                    questionText = firstItem.Pregunta + " (Sólo a título descriptivo)";
                }
                // Reads the Code of the same first matching row as firstItem.
                string code = lPreguntas.Where(x => x.Pregunta == question).Select(x => x.Code).First();
                List<PreguntasPorFactor> rawData = lPreguntas.OrderBy(x => x.AnswerId).Where(x => x.Pregunta == question).ToList();

                PdfPTable tablePreg = CreateTextTable(doc, widths);
                tablePreg.AddCell(rc.AddParagraph(doc, code + " - " + questionText, rc.FontNormal));
                currentY = InsertTable(doc, writer, currentY, tablePreg);

                // One label column of 100 plus equal integer columns sharing 310. With three
                // options each gets 310 / 3 = 103, and widths {100, 103, 103, 103} are scaled to
                // the 410-point total.
                PdfPTable table = new PdfPTable(lAU.Count + 1);
                float[] widthsResults = new float[lAU.Count + 1];
                widthsResults[0] = 100;
                int widthResults = 310 / lAU.Count;
                for (int iRe = 1; iRe <= lAU.Count; iRe++)
                {
                    widthsResults[iRe] = widthResults;
                }
                table.SetWidths(widthsResults);
                table.TotalWidth = 410;
                rc.SetCell2(ref table, "", 0, cellPadding, rc.FontXSmall);
                foreach (var item in lAU)
                {
                    rc.SetCell2(ref table, item, 1, cellPadding, rc.FontXSmall);
                }



                // Distinct answer texts in AnswerId order; each one becomes a table row and a
                // chart series.
                List<string> lstResp = rawData.OrderBy(x => x.AnswerId).Select(x => x.Respuesta).Distinct().ToList();
                List<List<double>> values = new List<List<double>>();
                List<string> lParametersBar = new List<string>();

                // Chart legend labels: the analysis unit options in AnswerId order and in the
                // report language, the same list that GenerateSectionResultados builds as lAUText.
                foreach (var answer in _database.Answers.Where(x => x.QuestionId == rInfo.SelectedAnalysisUnitId).OrderBy(x => x.AnswerId))
                {
                    string sLiteral = _database.Literals.Where(x => x.AnswerId == answer.AnswerId && x.LanguageId == Language.LanguageId).Select(x => x.LiteralText).SingleOrDefault();
                    lParametersBar.Add(sLiteral);
                }
                                                
                foreach (string sResp in lstResp)
                {
                    List<double> tmpValues = new List<double>();
                    foreach (var AU in lAU)
                    {
                        // Count for one option and one answer, or 0 when the answer has no row for
                        // that option. It is divided by that option's total over all answers and
                        // rounded to one decimal. With counts 1, 1 and 1, each becomes 33.3.
                        int itmpValues = rawData.Where(x => x.AU == AU && x.Respuesta == sResp).Select(x => x.Count).SingleOrDefault();
                                               
                        int iTotalAU = rawData.Where(x => x.AU == AU).Select(x => x.Count).Sum();
                        tmpValues.Add((iTotalAU > 0) ? (double.Parse(decimal.Round((decimal.Divide(itmpValues, iTotalAU) * 100), 1).ToString())) : 0);  
                    }
                    values.Add(tmpValues);
                }
                // values is indexed [answer][option]. This transposes it to [option][answer], so
                // each inner list holds one option's percentages, which should add up to 100.
                List<List<double>> resultsToShow = new List<List<double>>();
                
                for (int p = 0; p < lAU.Count(); p++)
                {
                    List<double> tmpColumn = new List<double>();
                    foreach (var item in values)
                    {
                        tmpColumn.Add(item[p]);// Values nos llega en la forma que= columnas= numDeRespuestasTotales = filas = numeroResposableparaUAParticular;
                    }
                    resultsToShow.Add(tmpColumn);
                }


                // Rounding can make an option's percentages add up to 99.9 or 100.1. In that case
                // the last nonzero percentage is moved by 0.1. For 33.3 + 33.3 + 33.3 = 99.9 the
                // third becomes 33.4, so the column adds up to 100.0.
                foreach (var item in resultsToShow)
                {
                    bool percentEntregado = false;
                    double total = double.Parse(decimal.Round((decimal)item.Sum(), 1).ToString());

                    if (total == 99.9)
                    {
                        for (int iRSnCount = item.Count - 1; iRSnCount < item.Count; iRSnCount--)
                        {
                            if (item[iRSnCount] != 0 && !percentEntregado)
                            {
                                item[iRSnCount] = item[iRSnCount] + 0.1;
                                percentEntregado = true;
                                break;//obtenemos el último valor que no sea 0
                            }
                        }
                    }
                    else if (total == 100.1)
                    {
                        for (int iRSnCount = item.Count - 1; iRSnCount < item.Count; iRSnCount--)
                        {
                            if (item[iRSnCount] != 0 && !percentEntregado)
                            {
                                item[iRSnCount] = item[iRSnCount] - 0.1;
                                percentEntregado = true;
                                break;//obtenemos el último valor que no sea 0
                            }
                        }
                    }
                }

                // Rows follow lstResp (index j) and columns follow lAU (index i), which reads
                // resultsToShow back in its [option][answer] order.
                int j = 0;
                foreach (var resp in lstResp)
                {
                    rc.SetCell2(ref table, resp, 1, cellPadding, rc.FontXSmall);
                    int i = 0;
                    foreach (var item in lAU)
                    {
                        rc.SetCell2(ref table, resultsToShow[i][j].ToString() + " %", 1, cellPadding, rc.FontXSmall);
                        i += 1;

                    }
                    j += 1;
                }
                currentY = InsertTable(doc, writer, currentY, table);

                PdfPTable tableGraphs = CreateTextTable(doc, widths);
                // Leaves 10 extra points between the percentage table and its chart.
                currentY -= 10;

                // The chart gets the answer texts, the per-option percentages after the 0.1
                // adjustment, and the option labels, so it shows the same numbers as the table
                // above it.
                Bitmap bmQuestionDetail = GraphicsMaker.Comparativo.GetComparativeQuestionDetailImage(lstResp, resultsToShow, lParametersBar, "", 410, false, true);
                tableGraphs.AddCell(rc.AddImage(doc, bmQuestionDetail));
                currentY = InsertTable(doc, writer, currentY, tableGraphs);
            }
            return currentY;
        }
        /// <summary>
        /// Insert table and, if doesn't fit, add new page, 
        /// update currentY position
        /// </summary>
        private static float InsertTable(Document doc, PdfWriter writer, float currentY, PdfPTable table, int leftShift = 0)
        {
            //- Insert Table
            if (currentY - table.TotalHeight <= ContentMarginBottom)
            {
                // Example on A4: with currentY = 140 and a table 100 high, 140 - 100 = 40 falls
                // within the 50-point bottom margin, so a new page starts and currentY = 842 - 80
                // = 762.
                doc.NewPage();
                currentY = doc.PageSize.Height - ContentMarginTop;
            }
            float x = ContentMarginLeft + leftShift;

            float y = currentY;
            // Rows 0 to the end (-1) are drawn with the table's top-left corner at (x, y) on the
            // writer's direct content, outside the document's own text flow.
            table.WriteSelectedRows(0, -1, x, y, writer.DirectContent);
            // Returns the position for the next table: in the example above, 762 - 100 - 5 = 657.
            currentY -= table.TotalHeight + ContentSpacingAfterTable;
            return currentY;
        }
        /// <summary>
        /// One-column table set to the full text width of 429. The widths array only sets relative
        /// proportions, so a single entry of any size gives one column spanning the table.
        /// </summary>
        private static PdfPTable CreateTextTable(Document doc, float[] widths)
        {
            PdfPTable tableText = new PdfPTable(1);
            tableText.SetWidths(widths);
            tableText.TotalWidth = doc.PageSize.Width - ContentMarginLeft * 2;
            return tableText;
        }
        /// <summary>
        /// Builds the filter description as "question answer" pairs for each parameter with a
        /// selected answer, in the given language, joined by ", ". Two selected parameters give "Q1
        /// A1, Q2 A2". When none is selected the result is "General".
        /// </summary>
        public string ObtenerTextoFiltro(int languageId, ObservableCollection<AdminGeneralReportParam> parameters)
        {
            string sFiltro = "";
            using FpsicoModel db = new FpsicoModel();
            foreach (var item in parameters)
            {
                if (item.SelectedAnswerId != 0)
                {
                    string sFiltroPregunta = db.Literals.Where(x => x.QuestionId == item.QuestionId && x.LanguageId == languageId).Select(x => x.LiteralText).SingleOrDefault();
                    string sFiltroRespuesta = db.Literals.Where(x => x.AnswerId == item.SelectedAnswerId && x.LanguageId == languageId).Select(x => x.LiteralText).SingleOrDefault();
                    sFiltro = sFiltro + string.Format("{0} {1}, ", sFiltroPregunta, sFiltroRespuesta);
                }
            }
            if (sFiltro != "")
            {
                // Removes the trailing ", " that the loop appends after the last pair.
                sFiltro = sFiltro.Substring(0, sFiltro.Length - 2);
            }
            else
            {
                sFiltro = "General";
            }

            return sFiltro;
        }



    }
}
