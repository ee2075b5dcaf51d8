/*
 * Builds PDF report pieces with iTextSharp and loads the survey data that reports are filled from.
 * MergeAndEncrypt joins two PDFs page by page into a temporary file. It then stamps title, author
 * and XMP rights metadata into a second temporary file and passes that to EncryptPdf, which writes
 * the final print-only file under a free name. The cell and image helpers wrap text, bitmaps and
 * image URIs as iText cells or images for tables. ReportInfoAgrupado and ReportInfoComparativo
 * override Load to pick a study's completed surveys, narrow them by the chosen answer filters and
 * keep the IDs as a list and as a comma-separated string for the OleDbOperations_Reports queries;
 * Load must run before their other Load methods and getters, which read the state it sets.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.xml.xmp;
using Welronia.Fpsico.Data;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using Font = iTextSharp.text.Font;

namespace Welronia.Fpsico.Helpers
{
    public class ReportClasses
    {
        /// <summary>
        /// Nothing in this class assigns the font properties, so callers set them before using a
        /// helper that reads one, such as FontNormal for SetCell.
        /// </summary>
        public BaseFont BaseFont { get; set; }
        public Font FontNormal { get; set; }
        public Font FontUnderline { get; set; }
        public Font FontBold { get; set; }
        public Font FontSmall { get; set; }
        public Font FontXSmall { get; set; }
        public Font FontBig { get; set; }
        public Font FontBigBold { get; set; }
        public Font FontXtraSmall { get; set; }
        public Font FontCursive { get; set; }

        /// <summary>
        /// One answer option of the question chosen as analysis unit, built by
        /// ReportInfoComparativo.Load with texts read for LanguageId 1.
        /// </summary>
        public class AnalysisUnit
        {
            public int QuestionId { get; set; }
            public int AnswerId { get; set; }
            public string QuestionText { get; set; }
            public string AnswerText { get; set; }
        }

        #region SurveyInfo Class
        /// <summary>
        /// One question filter carried by a survey; an AnswerId of 0 means that parameter selected
        /// no answer and did not narrow the survey list.
        /// </summary>
        public class SurveyQuestionInfo
        {
            public int QuestionId { get; set; }
            public int AnswerId { get; set; }
        }

        public class SurveyInfo
        {
            private List<SurveyQuestionInfo> _lsurveyQuestions;

            public int SurveyId { get; set; }

            /// <summary>
            /// Answer the survey gave to the analysis-unit question, set only by
            /// ReportInfoComparativo.Load; it stays 0 when the survey has no such answer.
            /// </summary>
            public int AU { get; set; }
            public string AUText { get; set; }

            public List<SurveyQuestionInfo> SurveyQuestions
            {
                get { return _lsurveyQuestions; }
                // Null is ignored, so after the constructor the list is never null.
                set { if (value != null) { _lsurveyQuestions = value; } }
            }

            public SurveyInfo()
            {
                _lsurveyQuestions = new List<SurveyQuestionInfo>();
            }

        }
        #endregion

        #region ReportInfo Class

        /// <summary>
        /// path is given without extension because EncryptPdf appends ".pdf"; the returned string
        /// is the file actually written, which may carry a " (n)" suffix.
        /// </summary>
        public string MergeAndEncrypt(string pdf1, string pdf2, string path, string sTitle)
        {
            // GetTempFileName creates an empty file, which FileMode.Create then overwrites.
            string tempPath = Path.GetTempFileName();

            Document document = new Document();
            // The iTextSharp port leaves the stream open when the document closes.
            var tempStream = new FileStream(tempPath, FileMode.Create);
            PdfCopy writer = new PdfCopy(document, tempStream);
            document.Open();

            // Pages are numbered from 1, so the loop runs to NumberOfPages inclusive; every page
            // of pdf1 comes before every page of pdf2.
            PdfReader reader1 = new PdfReader(pdf1);
            for (int i = 1; i <= reader1.NumberOfPages; i++)
                writer.AddPage(writer.GetImportedPage(reader1, i));

            PdfReader reader2 = new PdfReader(pdf2);
            for (int i = 1; i <= reader2.NumberOfPages; i++)
                writer.AddPage(writer.GetImportedPage(reader2, i));

            // Closing the document writes the end of the merged PDF; the stream is closed right
            // after so the file is complete and released before it is reopened for stamping.
            document.Close();
            tempStream.Close();
            reader1.Close();
            reader2.Close();

            string tempPath2 = Path.GetTempFileName();

            PdfReader reader = new PdfReader(tempPath);
            using (FileStream stream = new FileStream(tempPath2, FileMode.Create, FileAccess.ReadWrite))
            {
                PdfStamper stamper = new PdfStamper(reader, stream);
                // Info is the existing info dictionary, so Title and Author are added or
                // overwritten while other entries are kept.
                var info = reader.Info;
                info["Title"] = sTitle;
                info["Author"] = "Example Occupational Safety Agency (EOSA)";

                string copyright = "Ⓒ Example Occupational Safety Agency (EOSA)";
                string webStatement = "";
                MemoryStream msXmp = new MemoryStream();

                //Implement XmpWriter class
                XmpWriter xmp = new XmpWriter(msXmp);
                xmp.AddRdfDescription("xmlns:dc=\"http://purl.org/dc/elements/1.1/\"", $"<dc:rights><rdf:Alt><rdf:li xml:lang=\"x-default\">{copyright}</rdf:li></rdf:Alt></dc:rights>");
                xmp.AddRdfDescription("xmlns:xmpRights=\"http://ns.adobe.com/xap/1.0/rights/\"", $"<xmpRights:Marked>True</xmpRights:Marked><xmpRights:WebStatement>{webStatement}</xmpRights:WebStatement>");
                xmp.Close();

                // MoreInfo and XmpMetadata must be set before stamper.Close, which is when they
                // are written to the output.
                stamper.MoreInfo = info;
                stamper.XmpMetadata = msXmp.ToArray();
                stamper.Close();
                reader.Close();

                stream.Close();
            }

            // The using block has closed the stamped file by now, so EncryptPdf can read it.
            string outpath = EncryptPdf(tempPath2, path);

            // A failed delete only leaves a temporary file behind; the result is already written,
            // so errors are ignored.
            try
            {
                File.Delete(tempPath);
            }
            catch (Exception) { }

            try
            {
                File.Delete(tempPath2);
            }
            catch (Exception) { }
            return outpath;
        }

        /// <summary>
        /// Encrypts sPdfSource into sPdfNew + ".pdf" and returns the path of the file actually
        /// written.
        /// </summary>
        public string EncryptPdf(string sPdfSource, string sPdfNew)
        {
            // Password de propietario. Se bloquea la mayoría de capacidades, sólo se permite ver e imprimir el documento.
            int i = 0;
            // Retries build from this base name, giving "report (0)", "report (1)" rather than
            // "report (0) (1)".
            string sPdfNewTemp = sPdfNew;

            bool bIsSaved = false;
            PdfReader reader = new PdfReader(sPdfSource);

            // On an IOException over a target file that exists, for example one open elsewhere,
            // the next name is tried: "name (0).pdf", then "name (1).pdf", and so on. Any other
            // IOException, such as a missing folder, is thrown.
            while (!bIsSaved)
            {
                try
                {
                    // FileMode.Create overwrites an existing file it can open, so only a target
                    // that cannot be opened, such as one in use, leads to a retry.
                    using (FileStream fs = new FileStream(sPdfNew + ".pdf", FileMode.Create, FileAccess.ReadWrite))
                    {
                        // No user password is passed, the owner password is given as UTF-8 bytes,
                        // printing is the only permission, and true selects 128-bit key strength.
                        PdfEncryptor.Encrypt(reader, fs, null, UTF8Encoding.UTF8.GetBytes("PDF_OWNER_PASSWORD_PLACEHOLDER"), PdfWriter.ALLOW_PRINTING, true);
                        bIsSaved = true;
                        fs.Close();
                    }
                }
                catch (IOException) when (File.Exists(sPdfNew + ".pdf"))
                {
                    sPdfNew = sPdfNewTemp + " (" + i + ")";
                    i++;
                }
            }
            // The same reader serves every attempt and is closed once, after the file is saved.
            reader.Close();
            return sPdfNew + ".pdf";
        }

        /// <summary>
        /// Wraps the text in a borderless cell with an 18-point leading; the replace is a single
        /// pass, so three spaces in a row become two.
        /// </summary>
        public PdfPCell AddParagraph(Document doc, string Text, Font font)
        {
            // Line breaks become spaces and double spaces single ones, so "a  b" becomes "a b".
            string text = Text.Replace(Environment.NewLine, " ").Replace("  ", " ");
            PdfPCell cell = new PdfPCell();
            Paragraph p = new Paragraph(18, text, font);

            cell.Border = PdfPCell.NO_BORDER;
            cell.ExtraParagraphSpace = 50;
            cell.AddElement(p);

            return cell;
        }

        /// <summary>
        /// The bitmap is encoded as PNG and drawn at a third of its pixel size in points, so a 900
        /// × 300 bitmap becomes a 300 × 100 image in a borderless, left-aligned cell.
        /// </summary>
        public PdfPCell AddImage(Document doc, Bitmap bmp, int font = 1)
        {
            var png = new MemoryStream();
            bmp.Save(png, ImageFormat.Png);
            iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(png.ToArray());
            // decimal.Divide keeps the fraction, so a width of 100 gives 33.33 rather than the 33
            // of integer division.
            img.ScaleAbsoluteWidth((float)decimal.Divide(bmp.Width, 3));
            img.ScaleAbsoluteHeight((float)decimal.Divide(bmp.Height, 3));
            return new PdfPCell(img) { BorderWidth = 0, HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT, };

        }

        /// <summary>
        /// Adds a centred, black-bordered cell with 4-point padding in FontNormal to the table.
        /// </summary>
        public void SetCell(ref PdfPTable table, string text)
        {
            PdfPCell cell = new PdfPCell(new Phrase(text, FontNormal));
            // BOX sets all four border flags, top, bottom, left and right, so the cell is boxed.
            cell.Border = PdfPCell.BOX;
            cell.BorderColor = iTextSharp.text.BaseColor.Black;
            cell.Padding = 4f;
            cell.HorizontalAlignment = iTextSharp.text.Element.ALIGN_CENTER;
            table.AddCell(cell);
        }

        /// <summary>
        /// BorderWidth sets all four sides at once, so a borderWidth of 0 draws no border; colSpan
        /// 2 makes the cell cover two columns.
        /// </summary>
        public void SetCell2(ref PdfPTable table, string text, int borderWidth, int padding, Font font, int colSpan = 1, int alignment = iTextSharp.text.Element.ALIGN_CENTER)
        {
            PdfPCell cell = new PdfPCell(new Phrase(text, font));
            cell.BorderWidth = borderWidth;
            cell.BorderColor = iTextSharp.text.BaseColor.Black;
            cell.Padding = padding;
            cell.Colspan = colSpan;
            cell.HorizontalAlignment = alignment;
            table.AddCell(cell);
        }

        /// <summary>
        /// Loads the image through WPF from an absolute URI, since new Uri throws
        /// UriFormatException on a relative one. It re-encodes the image as BMP through
        /// System.Drawing and returns an iText image built from those bytes.
        /// </summary>
        public iTextSharp.text.Image GetImage(string uriString)
        {
            var uri = new Uri(uriString);
            var image = new BitmapImage(uri);
            using (var outStream = new MemoryStream())
            {
                BmpBitmapEncoder encoder = new BmpBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(outStream);
                // A System.Drawing.Bitmap needs its source stream open while it is used, so this
                // one is disposed at the end of the outer block, before outStream.
                using var bitmap = new Bitmap(outStream);
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    bitmap.Save(memoryStream, ImageFormat.Bmp);
                    // ToArray copies the bytes, so the returned image does not depend on the
                    // streams that are disposed here.
                    return iTextSharp.text.Image.GetInstance(memoryStream.ToArray());
                }
            }
        }

        public class FPSICOReport
        {
            #region FPSICOReport

            /// <summary>
            /// The body is empty; since the method is async with no await, calling it on this type
            /// returns a completed task and writes nothing.
            /// </summary>
            public async virtual Task Generate(Study study, string sFileName, int languageId, System.Collections.ObjectModel.ObservableCollection<Fpsico.ViewModels.AdminGeneralReportParam> parameters, ReportInfoAgrupado rInfoAgrup, string sUaName = "", int SelectedAnalysisUnitId = 0)
            {

            }
            #endregion
        }

        /// <summary>
        /// Base type whose members return an empty string, an empty list or do nothing; SurveyList
        /// stays null unless set.
        /// </summary>
        public class ReportInfo
        {
            #region ReportInfo Class

            public virtual string SurveyListToString()
            {
                return "";
            }

            public virtual List<SurveyInfo> SurveyList { get; set; }

            public virtual List<int> SurveyListToListId()
            {
                return new List<int>();
            }

            public virtual void Load(Study study, System.Collections.ObjectModel.ObservableCollection<Fpsico.ViewModels.AdminGeneralReportParam> parameters)
            {
            }

            public virtual void Generate(Study study, string path, int languageId, System.Collections.ObjectModel.ObservableCollection<Fpsico.ViewModels.AdminGeneralReportParam> parameters, ReportInfo rInfo, string sUaName, int SelectedAnalysisUnitId)
            {
            }

            #endregion ReportInfo Class
        }

        public class ReportInfoAgrupado : ReportInfo
        {
            #region ReportInfo Class
            /// <summary>
            /// Null until Load runs, so SurveyListToListId returns null before that.
            /// </summary>
            private List<int> _lSurveyIdList;
            private List<SurveyInfo> _lSurveyList;
            private List<ValoracionResumenEstudio> _ValoracionesFactorsList;
            /// <summary>
            /// These two lists stay null until LoadTrabajadoresPorFactorYRiesgo and
            /// LoadEstadisticasPorFactor run, and their filtering getters call Where on them, which
            /// throws ArgumentNullException on null.
            /// </summary>
            private List<TrabajadoresFactorYRiesgo> _TrabajadoresPorFactorYRiesgoList;
            private List<StatisticData> _EstadisticasPorFactorList;
            private string _sSurveyListToString = "";
            private int iStudy;

            /// <summary>
            /// These count every survey of the study before the answer filters, unlike
            /// SurveyList.Count, which counts only the surveys kept after filtering.
            /// </summary>
            public int StudyUncompleteSurveys { get; set; }
            public int StudyCompleteSurveys { get; set; }

            public override List<SurveyInfo> SurveyList { get { return _lSurveyList; } set { if (value != null) { _lSurveyList = value; } } }

            /// <summary>
            /// Number of questions in the study marked IsVariable, set by Load.
            /// </summary>
            public int VariableQueries;

            public override string SurveyListToString()
            {
                return _sSurveyListToString;
            }

            public override List<int> SurveyListToListId()
            {
                return _lSurveyIdList;
            }

            /// <summary>
            /// Factor 0 returns the stored list itself, so a caller's changes reach it; any other
            /// value, for example 3, returns a new list of the entries with FactorId 3.
            /// </summary>
            public List<ValoracionResumenEstudio> ValoracionesFactorsList(short iFactor)
            {
                if (iFactor == 0)
                {
                    return _ValoracionesFactorsList;
                }
                else
                {
                    return _ValoracionesFactorsList.Where(x => x.FactorId == iFactor).ToList();
                }
            }

            /// <summary>
            /// Both factor and zone must match; LoadTrabajadoresPorFactorYRiesgo must have run
            /// first.
            /// </summary>
            public List<TrabajadoresFactorYRiesgo> TrabajadoresPorFactorYRiesgo(short iFactor, short ZoneId)
            {
                return _TrabajadoresPorFactorYRiesgoList.Where(x => x.FactorId == iFactor && x.ZoneId == ZoneId).ToList();
            }

            public void LoadTrabajadoresPorFactorYRiesgo()
            {
                OleDbOperations_Reports oleDbReports = new OleDbOperations_Reports();
                // Passes the study, the unfiltered completed count, the filtered count and the ID
                // string that Load built, so Load must come first.
                _TrabajadoresPorFactorYRiesgoList = oleDbReports.GetTrabajadoresPorRiesgo(iStudy, StudyCompleteSurveys, _lSurveyList.Count, SurveyListToString());
            }

            public List<StatisticData> EstadisticasPorFactor(short iFactor)
            {
                return _EstadisticasPorFactorList.Where(x => x.FactorId == iFactor).ToList();
            }

            public void LoadEstadisticasPorFactor()
            {
                OleDbOperations_Reports oleDbReports = new OleDbOperations_Reports();
                _EstadisticasPorFactorList = oleDbReports.GetAgrupadoDatosPorFactor(iStudy, StudyCompleteSurveys, _lSurveyList.Count, SurveyListToString());
            }

            /// <summary>
            /// Neither _lSurveyList nor _sSurveyListToString is reset here, so a second Load on the
            /// same instance appends to the first.
            /// </summary>
            public override void Load(Study study, System.Collections.ObjectModel.ObservableCollection<Fpsico.ViewModels.AdminGeneralReportParam> parameters)
            {
                iStudy = study.StudyId;
                _lSurveyIdList = App.Current.DB.Surveys.Where(x => x.StudyId == iStudy && x.IsCompleted == true).Select(x => x.SurveyId).ToList();
                StudyUncompleteSurveys = App.Current.DB.Surveys.Where(x => x.StudyId == iStudy && x.IsCompleted == false).Select(x => x.SurveyId).Count();
                StudyCompleteSurveys = App.Current.DB.Surveys.Where(x => x.StudyId == iStudy && x.IsCompleted == true).Select(x => x.SurveyId).Count();

                //Elimina los SurveyId que no cumplan los filtros de las preguntas
                foreach (var item in parameters)
                {
                    // Each filter runs on the result of the one before, so filters combine as AND:
                    // 100 completed surveys, 40 left after the first filter, then 15 of those
                    // after the second.
                    if (item.SelectedAnswerId != 0)
                    {
                        // Contains over the local list becomes an IN list in the query, and
                        // Distinct keeps each survey ID once.
                        var filteredSurveyIds = (from SA in App.Current.DB.SurveyAnswers
                                           where _lSurveyIdList.Contains(SA.SurveyId) &&
                                           SA.QuestionId == item.QuestionId &&
                                           SA.AnswerId == item.SelectedAnswerId
                                           select SA.SurveyId).Distinct().ToList();
                        _lSurveyIdList.Clear();
                        _lSurveyIdList = filteredSurveyIds;
                    }
                }

                foreach (var item in _lSurveyIdList)
                {
                    SurveyInfo si = new SurveyInfo();
                    si.SurveyId = item;
                    // Every parameter is copied into SurveyQuestions, including those with
                    // SelectedAnswerId 0 that did not filter.
                    foreach (var param in parameters)
                    {
                        SurveyQuestionInfo sqi = new SurveyQuestionInfo();
                        sqi.QuestionId = param.QuestionId;
                        sqi.AnswerId = param.SelectedAnswerId;
                        si.SurveyQuestions.Add(sqi);

                    }
                    _lSurveyList.Add(si);
                    _sSurveyListToString = _sSurveyListToString + ", " + item;
                }

                if (!string.IsNullOrEmpty(_sSurveyListToString))
                {
                    // Dropping the first character removes the leading comma only, so IDs 7 and 9
                    // give ", 7, 9" and then " 7, 9".
                    _sSurveyListToString = _sSurveyListToString.Substring(1, _sSurveyListToString.Length - 1);
                }

                // Para saber si en el estudio hay preguntas variables, que haya que mostrar en los resultados agrupados
                VariableQueries = (from q in App.Current.DB.Questions
                                   where q.StudyId == iStudy && q.IsVariable == true
                                   select q).Count();

                // Valores para cada factor, datos resultantes de cada tabla temporal de cada encuesta (seleccionada del estudio completo, como en los administrativos)
                OleDbOperations_Reports oleDbReports = new OleDbOperations_Reports();
                // Uses the filtered survey count and ID string built above.
                _ValoracionesFactorsList = oleDbReports.GetValoracionResumenEstudio("1", iStudy, 0, StudyCompleteSurveys, _lSurveyList.Count, SurveyListToString());
            }

            #region Constructor

            /// <summary>
            /// Only these two lists exist after construction; the ID list and the other result
            /// lists stay null until their Load methods run.
            /// </summary>
            public ReportInfoAgrupado()
            {
                _lSurveyList = new List<SurveyInfo>();
                _ValoracionesFactorsList = new List<ValoracionResumenEstudio>();
            }

            #endregion Constructor

            #endregion ReportInfo Class
        }

        /// <summary>
        /// Like ReportInfoAgrupado, but tags each kept survey with its answer to the analysis-unit
        /// question and loads comparison data per analysis unit.
        /// </summary>
        public class ReportInfoComparativo : ReportInfo
        {
            #region ReportInfo Class

            private List<int> _lSurveyIdList;
            private List<SurveyInfo> _lSurveyList;
            private List<AnalysisUnit> _lAUList;
            private List<ComparativoResumen> _ComparativoResumenList;
            private List<PreguntasPorFactor> _PreguntasPorFactorList;
            private int iStudy;
            private string _sSurveyListToString = "";

            public int StudyUncompleteSurveys { get; set; }
            public int StudyCompleteSurveys { get; set; }

            public override List<SurveyInfo> SurveyList { get { return _lSurveyList; } set { if (value != null) { _lSurveyList = value; } } }

            /// <summary>
            /// Null is ignored; Load appends to this list without clearing it.
            /// </summary>
            public List<AnalysisUnit> AUList { get { return _lAUList; } set { if (value != null) { _lAUList = value; } } }

            public int VariableQueries;

            /// <summary>
            /// ID of the question used as analysis unit; it must be set before Load, which reads it
            /// to build AUList and each survey's AU.
            /// </summary>
            public int SelectedAnalysisUnitId;

            public override string SurveyListToString()
            {
                return _sSurveyListToString;
            }

            public override List<int> SurveyListToListId()
            {
                return _lSurveyIdList;
            }

            /// <summary>
            /// Null until LoadComparativoResumen runs.
            /// </summary>
            public List<ComparativoResumen> ComparativoResumen()
            {
                return _ComparativoResumenList;
            }

            public void LoadComparativoResumen()
            {
                OleDbOperations_Reports oleDbReports = new OleDbOperations_Reports();
                // Reads SurveyList and AUList, so Load must run first.
                _ComparativoResumenList = oleDbReports.GetComparativoResumen(iStudy, StudyCompleteSurveys, _lSurveyList.Count, SurveyListToString(), SurveyList, AUList);
            }

            public List<PreguntasPorFactor> PreguntasPorFactor()
            {
                return _PreguntasPorFactorList;
            }

            public void LoadPreguntasPorFactor()
            {
                OleDbOperations_Reports oleDbReports = new OleDbOperations_Reports();
                // Needs AUList from Load; the result stays null until this runs.
                _PreguntasPorFactorList = oleDbReports.GetComparativo_DatosPreguntasPorFactor(iStudy, AUList);
            }

            public override void Load(Study study, System.Collections.ObjectModel.ObservableCollection<Fpsico.ViewModels.AdminGeneralReportParam> parameters)
            {
                iStudy = study.StudyId;
                _lSurveyIdList = App.Current.DB.Surveys.Where(x => x.StudyId == iStudy && x.IsCompleted == true).Select(x => x.SurveyId).ToList();
                StudyUncompleteSurveys = App.Current.DB.Surveys.Where(x => x.StudyId == iStudy && x.IsCompleted == false).Select(x => x.SurveyId).Count();
                StudyCompleteSurveys = App.Current.DB.Surveys.Where(x => x.StudyId == iStudy && x.IsCompleted == true).Select(x => x.SurveyId).Count();

                //Elimina los SurveyId que no cumplan los filtros de las preguntas
                foreach (var item in parameters)
                {
                    if (item.SelectedAnswerId != 0)
                    {
                        var filteredSurveyIds = (from SA in App.Current.DB.SurveyAnswers
                                           where _lSurveyIdList.Contains(SA.SurveyId) &&
                                           SA.QuestionId == item.QuestionId &&
                                           SA.AnswerId == item.SelectedAnswerId
                                           select SA.SurveyId).Distinct().ToList();
                        _lSurveyIdList.Clear();
                        _lSurveyIdList = filteredSurveyIds;
                    }
                }

                // Every answer option of the analysis-unit question becomes one AnalysisUnit.
                var listAUs = App.Current.DB.Answers.Where(x => x.QuestionId == SelectedAnalysisUnitId).ToList();
                // SingleOrDefault gives null when no literal exists for LanguageId 1 and throws
                // when more than one matches.
                string sLiteral = App.Current.DB.Literals.Where(x => x.QuestionId == SelectedAnalysisUnitId && x.LanguageId == 1).Select(x => x.LiteralText).SingleOrDefault();

                foreach (var item in listAUs)
                {
                    AnalysisUnit au = new AnalysisUnit();
                    au.QuestionId = SelectedAnalysisUnitId;
                    au.AnswerId = item.AnswerId;
                    au.QuestionText = sLiteral;
                    au.AnswerText = App.Current.DB.Literals.Where(x => x.AnswerId == item.AnswerId && x.LanguageId == 1).Select(x => x.LiteralText).SingleOrDefault();
                    AUList.Add(au);
                }

                // Integer division gives the index of the last chunk, so the loop below runs
                // iLastChunk + 1 times and the remainder is also fetched.
                var iLastChunk = _lSurveyIdList.Count() / 10000;
                var auSurveyAnswers = new List<SurveyAnswer>();
                // Distribuimos las encuestas en trozos de 10.000
                for (int i = 0; i <= iLastChunk; i++)
                {
                    // The count is 10,000 except for the last chunk, which takes what is left:
                    // Count − i × 10,000.
                    var sublist = _lSurveyIdList.GetRange(i * 10000, (((i + 1) * 10000) > _lSurveyIdList.Count()) ? _lSurveyIdList.Count() - i * 10000 : 10000);
                    // Each chunk becomes a separate query, so the IN list sent for Contains holds
                    // at most 10,000 IDs.
                    auSurveyAnswers = auSurveyAnswers.Concat(App.Current.DB.SurveyAnswers.Where(x => x.QuestionId == SelectedAnalysisUnitId && sublist.Contains(x.SurveyId)).ToList()).ToList();
                }

                foreach (var sId in _lSurveyIdList)
                {
                    SurveyInfo si = new SurveyInfo();
                    si.SurveyId = sId;
                    // SingleOrDefault gives 0 when the survey did not answer the analysis-unit
                    // question and throws when it has more than one answer row for it.
                    si.AU = auSurveyAnswers.Where(x => x.SurveyId == sId).Select(x => x.AnswerId).SingleOrDefault();
                    // AUText stays null when no AnalysisUnit has this AnswerId, for example when
                    // AU is 0.
                    si.AUText = AUList.Where(x => x.AnswerId == si.AU).Select(x => x.AnswerText).SingleOrDefault();
                    foreach (var param in parameters)
                    {
                        SurveyQuestionInfo sqi = new SurveyQuestionInfo();
                        sqi.QuestionId = param.QuestionId;
                        sqi.AnswerId = param.SelectedAnswerId;
                        si.SurveyQuestions.Add(sqi);
                    }
                    _lSurveyList.Add(si);
                    _sSurveyListToString = _sSurveyListToString + ", " + sId;
                }

                if (!string.IsNullOrEmpty(_sSurveyListToString))
                {
                    // Drops the leading comma only, so IDs 7 and 9 become " 7, 9".
                    _sSurveyListToString = _sSurveyListToString.Substring(1, _sSurveyListToString.Length - 1);
                }
                // Para saber si en el estudio hay preguntas variables, que haya que mostrar en los resultados agrupados
                VariableQueries = (from q in App.Current.DB.Questions
                                   where q.StudyId == iStudy && q.IsVariable == true
                                   select q).Count();
            }

            #region Constructor

            /// <summary>
            /// The survey ID list and both result lists stay null until Load and the matching Load
            /// methods run.
            /// </summary>
            public ReportInfoComparativo()
            {
                _lSurveyList = new List<SurveyInfo>();
                _lAUList = new List<AnalysisUnit>();
            }

            #endregion Constructor

            #endregion ReportInfo Class
        }

        #endregion ReportInfo Class
    }

}
