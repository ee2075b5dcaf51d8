/*
 * Draws the report charts of grouped (Agrupado) and comparative (Comparativo) processing as GDI+
 * bitmaps. Public methods gather counts or percentages from the report info objects and from
 * FpsicoModel queries. They shape the data into rows of zone or answer percentages, or into
 * label/value bars, and pass it to private renderers. The renderers draw stacked 100% bars, scaled
 * horizontal bars and colour legends. Each renderer scales the requested width and its fixed pixel
 * and font sizes by iIncreaseResolutionFactor, so a bitmap is three times the width asked for.
 * Each call builds a new Bitmap and disposes its Graphics before returning it.
 */
using Welronia.Fpsico.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Welronia.Fpsico.Helpers
{
    /// <summary>
    /// Holds the shared resolution factor, the bar row types and the two chart families. It has no
    /// instance state, and every chart method is static.
    /// </summary>
    public class GraphicsMaker
    {
        /// <summary>
        /// Multiplier for bitmap width, margins, bar sizes and font sizes in every renderer. With
        /// 3, an imageWidth of 500 yields a 1500-pixel-wide bitmap and a 10-point font is drawn at
        /// 30 points. Changing it rescales all charts but not the numbers or labels drawn on them.
        /// </summary>
        public const int iIncreaseResolutionFactor = 3;

        /// <summary>
        /// One bar of createGraphic_HrzBar: a label shown in the left column and an integer value
        /// whose bar length is measured against a scale derived from the largest value.
        /// GetFactorCorreccionHeight reads label.Length, so label must not be null.
        /// </summary>
        private class ListBar1
        {
            public string label { get; set; }

            public int value { get; set; }

            public ListBar1(string sLabel, int iValue)
            {
                label = sLabel;
                value = iValue;
            }
        }

        /// <summary>
        /// One bar of createGraphic_HrzBar2: a label, a percentage value drawn against a fixed 0 to
        /// 100 scale, and a colour key. It is public because createGraphic_HrzBar2 is public and
        /// takes a list of it.
        /// </summary>
        public class ListBar2
        {
            public string label { get; set; }

            public int value { get; set; }

            /// <summary>
            /// Only the exact string "green" selects the green brush in createGraphic_HrzBar2; any
            /// other value, including null, draws the bar with the red brush.
            /// </summary>
            public string color { get; set; }

            public ListBar2(string sLabel, int iValue, string sColor)
            {
                label = sLabel;
                value = iValue;
                color = sColor;
            }
        }

        /// <summary>
        /// Gráficos del procesado agrupado
        /// </summary>
        public class Agrupado
        {
            /// <summary>
            /// Gráfico resumen del estudio
            /// </summary>
            /// <param name="Study"></param>
            /// <param name="Language"></param>
            /// <param name="width"></param>
            /// <param name="rInfo"></param>
            /// <param name="lFactors"></param>
            /// <param name="bTitle">Indica si el título debe mostrarse negro o blanco</param>
            /// <param name="bBorder"></param>
            /// <returns></returns>
            public static Bitmap GetMainFactorsImage(Study Study, Language Language, int width, ReportClasses.ReportInfoAgrupado rInfo, List<Factor> lFactors, bool bTitle, bool bBorder)
            {
                using FpsicoModel _database = new FpsicoModel();
                OleDbOperations_Reports oleOps_Reports = new OleDbOperations_Reports();

                // GetOneFactorImage passes a factor id here instead of 0. Each returned row is
                // matched below by Code and ZoneId, and its Percent becomes the width of one bar
                // segment.
                var ValorsFactor = rInfo.ValoracionesFactorsList(0); // principals
                // Factor codes in lFactors order set both the order of the bar rows and their
                // labels, which createGraphic_Bar100 receives as listRowDescriptions.
                var stringNomsFactors = lFactors.Select(x => x.Code).ToList();

                // Zone descriptions of the study's template, ordered by ZoneId, become the legend.
                // Legend entry i takes colour i, and each row holds zones 1 to 4 in positions 0 to
                // 3. The legend therefore matches the bars while the template's zones sort in the
                // order of ZoneId 1 to 4.
                var stringZones = _database.Zones.Where(x => x.StudyTemplateId == Study.StudyTemplateId).OrderBy(x => x.ZoneId).Select(x => x.Description).ToList();

                var listFactorValors = new List<List<double>>();

                // Builds one row per factor with exactly four percentages, so every row is a
                // stacked bar whose segments are zones 1 to 4 from left to right.
                foreach (var item in stringNomsFactors) // Factors
                {
                    List<double> listZoneValors = new List<double>();
                    // ValorsFactor may hold rows of several factors; filtering by code keeps only
                    // those of the current one.
                    var resultValorsFactor = ValorsFactor.Where(x => x.Code == item).ToList();
                    // if there is no data, we have to put 0
                    listZoneValors.Add(resultValorsFactor.Find(x => x.ZoneId == 1) != null ? resultValorsFactor.Find(x => x.ZoneId == 1).Percent : 0);
                    // Zones 1 to 4 are read the same way. List.Find returns the first match, so if
                    // a code has two rows for one zone only the first Percent counts, and rows
                    // with any other ZoneId are ignored. A factor with no rows gets four zeros,
                    // drawn as an empty bar with no labels.
                    listZoneValors.Add(resultValorsFactor.Find(x => x.ZoneId == 2) != null ? resultValorsFactor.Find(x => x.ZoneId == 2).Percent : 0);
                    listZoneValors.Add(resultValorsFactor.Find(x => x.ZoneId == 3) != null ? resultValorsFactor.Find(x => x.ZoneId == 3).Percent : 0);
                    listZoneValors.Add(resultValorsFactor.Find(x => x.ZoneId == 4) != null ? resultValorsFactor.Find(x => x.ZoneId == 4).Percent : 0);
                    listFactorValors.Add(listZoneValors);
                }


                // Description of the first factor, used as the title only when lFactors has a
                // single entry. lFactors must not be empty, since stringNomsFactors[0] is read,
                // and SingleOrDefault throws if two factors share that code.
                string strMainFactor = lFactors.Where(x => x.Code == stringNomsFactors[0].ToString()).Select(x => x.Description).SingleOrDefault();

                // With several factors the title is the fixed summary text; with exactly one it is
                // that factor's description. Zone descriptions are the legend and factor codes the
                // row labels.
                return createGraphic_Bar100(stringZones, listFactorValors, stringNomsFactors, lFactors.Count() > 1 ? "Valoración resumen de la exposición" : strMainFactor, width, bTitle, bBorder);
            }

            /// <summary>
            /// Resumen de la exposición por cada factor
            /// </summary>
            /// <param name="Study"></param>
            /// <param name="Language"></param>
            /// <param name="width"></param>
            /// <param name="iFactorId"></param>
            /// <param name="bTitle">Indica si el título debe mostrarse negro o blanco</param>
            /// <param name="bBorder"></param>
            /// <returns></returns>
            public static Bitmap GetOneFactorImage(Study Study, Language Language, int width, ReportClasses.ReportInfoAgrupado rInfo, List<string> lZonas, short iFactorId, string sFactorCode, string sFactorDescription, bool bTitle, bool bBorder)
            {
                OleDbOperations_Reports oleOps_Reports = new OleDbOperations_Reports();
                // The list is requested for iFactorId, so, unlike GetMainFactorsImage, no filter
                // by code is applied and every row of the result is a candidate for the zone
                // lookups below.
                var ValorsFactor = rInfo.ValoracionesFactorsList(iFactorId);

                var stringNomsFactors = new List<string>();
                var listFactorValors = new List<List<double>>();

                List<double> listZoneValors = new List<double>();

                // if there is no data, we have to put 0
                listZoneValors.Add(ValorsFactor.Find(x => x.ZoneId == 1) != null ? ValorsFactor.Find(x => x.ZoneId == 1).Percent : 0);
                // Same lookup as in GetMainFactorsImage: the first row per zone wins, a missing
                // zone gives 0, and the four values fill positions 0 to 3 of the single row.
                listZoneValors.Add(ValorsFactor.Find(x => x.ZoneId == 2) != null ? ValorsFactor.Find(x => x.ZoneId == 2).Percent : 0);
                listZoneValors.Add(ValorsFactor.Find(x => x.ZoneId == 3) != null ? ValorsFactor.Find(x => x.ZoneId == 3).Percent : 0);
                listZoneValors.Add(ValorsFactor.Find(x => x.ZoneId == 4) != null ? ValorsFactor.Find(x => x.ZoneId == 4).Percent : 0);
                listFactorValors.Add(listZoneValors);

                // The factor code is the only row label. sFactorDescription is the title, and
                // lZonas, supplied by the caller rather than queried, is the legend.
                stringNomsFactors.Add(sFactorCode);
                return createGraphic_Bar100(lZonas, listFactorValors, stringNomsFactors, sFactorDescription, width, bTitle, bBorder);
            }

            /// <summary>
            /// Mostrar el detalle de las respuestas a una pregunta
            /// </summary>
            /// <param name="Study"></param>
            /// <param name="Language"></param>
            /// <param name="width"></param>
            /// <param name="iSurveys">Número de cuestionarios que han respondido a la pregunta</param>
            /// <param name="lRespuestas"></param>
            /// <param name="bTitle">Indica si el título debe mostrarse negro o blanco</param>
            /// <param name="bBorder"></param>
            /// <returns></returns>
            public static Bitmap GetQuestionDetailImage(Study Study, Language Language, int width, int iSurveys, List<PreguntasPorFactor> lRespuestas, bool bTitle, bool bBorder)
            {
                // Answer texts sorted by AnswerId form the legend, but the values below are taken
                // in the list's own order. Legend entry i therefore matches segment i only when
                // lRespuestas is already sorted by AnswerId.
                var stringAnswers = lRespuestas.OrderBy(x => x.AnswerId).Select(x => x.Respuesta).ToList();

                var listFactorValors = new List<List<double>>();
                var valors = new List<double>();

                // sumValues accumulates the rounded percentages, and bAdjusted limits the rounding
                // correction to one answer at most.
                double sumValues = 0;
                bool bAdjusted = false;
                foreach (var item in lRespuestas)
                {
                    // Share of surveys that gave this answer, computed in decimal and rounded to
                    // one place with decimal.Round, which rounds midpoints to even. For example, 1
                    // of 3 gives 33.3 and 1 of 16 gives 6.2. With no surveys every share is 0 and
                    // the chart shows an empty bar.
                    double valor = iSurveys > 0 ? (double)decimal.Round(decimal.Divide(item.Count * 100, iSurveys), 1) : 0;
                    sumValues += valor;
                    // The check runs after each answer, so the correction goes to the first answer
                    // at which the running total rounds to 99.9 or 100.1. Example: counts 1, 1 and
                    // 1 of 3 give 33.3 each. The total reaches 99.9 on the third answer, which is
                    // stored as 33.4, so the bar fills 100%.
                    if (Math.Round(sumValues, 1) == 99.9 && !bAdjusted)
                    {
                        valors.Add(double.Parse(iSurveys > 0 ? (valor + 0.1).ToString() : "0"));
                        bAdjusted = true;
                    }
                    else if (Math.Round(sumValues, 1) == 100.1 && !bAdjusted)
                    {
                        // Overshoot case: counts 1, 1 and 4 of 6 round to 16.7, 16.7 and 66.7,
                        // totalling 100.1, so the third answer is stored as 66.6.
                        valors.Add(double.Parse(iSurveys > 0 ? (valor - 0.1).ToString() : "0"));
                        bAdjusted = true;
                    }
                    else
                    {
                        // Running totals that never round to 99.9 or 100.1 leave every value as
                        // computed.
                        valors.Add(double.Parse(iSurveys > 0 ? valor.ToString() : "0"));
                    }
                }
                // A single row: the chart draws one stacked bar whose segments are the answers.
                listFactorValors.Add(valors);

                // One empty row label makes the renderer size the chart for exactly one row, since
                // its height is computed from listRowDescriptions.Count.
                var stringRows = new List<string>();
                stringRows.Add("");

                // The question text of the first entry becomes the title. First throws if
                // lRespuestas is empty, and the renderer also reads listLeyenda[0].
                return createGraphic_Bar100_SingleQuestion(stringAnswers, listFactorValors, stringRows, lRespuestas.Select(x => x.Pregunta).First(), width, bTitle, bBorder);
            }

            /// <summary>
            /// Imagen con la tasa de participacion
            /// </summary>
            /// <param name="Study"></param>
            /// <param name="Language"></param>
            /// <param name="width"></param>
            /// <returns></returns>
            public static Bitmap GetParticipationRate(Study study, Language Language, int width, ReportClasses.ReportInfo rInfo)
            {
                using FpsicoModel _database = new FpsicoModel();

                // Number of surveys included in the report, counted from the ids held by rInfo.
                int iCountSurveys = rInfo.SurveyListToListId().Count();
                // The study must exist and have a Population, otherwise .Value throws; the value
                // is cast to short.
                short population = (short)_database.Studies.Where(x => x.StudyId == study.StudyId).Select(x => x.Population).SingleOrDefault().Value;

                // Two bars: people who did not answer and people who did. For example, a
                // population of 120 with 90 surveys gives bars of 30 and 90. createGraphic_HrzBar
                // then picks a scale step of 18, so 90 reaches the last gridline.
                List<ListBar1> data = new List<ListBar1>
                {
                    new ListBar1("No contestan", population - iCountSurveys),
                    new ListBar1("Contestan", iCountSurveys)
                };

                return createGraphic_HrzBar(data, "Tasa de participación", width, true, true);
            }

            /// <summary>
            /// Imagen que muestra la tasa de participación de un determinado departamento
            /// </summary>
            /// <param name="study"></param>
            /// <param name="language"></param>
            /// <param name="width"></param>
            /// <param name="q"></param>
            /// <returns></returns>
            public static Bitmap GetParticipationRate_byVariable(Study study, Language language, int width, ReportClasses.ReportInfo rInfo, Question q)
            {
                using FpsicoModel _database = new FpsicoModel();

                // Survey ids covered by the report; they restrict the answer counts below unless
                // the report covers the whole study.
                List<int> lSurveyId = rInfo.SurveyListToListId();
                // True when the report has as many surveys as the study has; only the counts are
                // compared, not the ids.
                bool bAllSurveys = lSurveyId.Count == _database.Surveys.Where(x => x.StudyId == study.StudyId).Count();

                List<ListBar1> data = new List<ListBar1>();
                // One bar per answer of question q, in AnswerId order, so the bars appear in
                // answer-id order.
                foreach (var answer in _database.Answers.OrderBy(x => x.AnswerId).Where(x => x.QuestionId == q.QuestionId).OrderBy(x => x.AnswerId))
                {
                    // Answer text in the requested language. With no literal the label is null and
                    // GetFactorCorreccionHeight throws on label.Length. With more than one
                    // literal, SingleOrDefault throws.
                    string strAnswerText = _database.Literals.Where(x => x.AnswerId == answer.AnswerId && x.LanguageId == language.LanguageId).Select(x => x.LiteralText).SingleOrDefault();
                    int count;
                    // For a subset the count is limited to the report's survey ids. Otherwise it
                    // counts every answer given in any survey of this study, without using the id
                    // list.
                    if (!bAllSurveys)
                    {
                        count = _database.SurveyAnswers.Where(x => x.AnswerId == answer.AnswerId && lSurveyId.Contains(x.SurveyId)).Count();
                    }
                    else
                    {
                        count = _database.SurveyAnswers.Where(x => x.AnswerId == answer.AnswerId && x.Survey.StudyId == study.StudyId).Count();
                    }
                    data.Add(new ListBar1(strAnswerText, count));


                }

                // Title is the literal of question q in the requested language. SingleOrDefault
                // returns null if none matches and throws if several do.
                string title = _database.Literals.OrderBy(x => x.AnswerId).Where(x => x.QuestionId == q.QuestionId && x.LanguageId == language.LanguageId).Select(x => x.LiteralText).SingleOrDefault();
                return createGraphic_HrzBar(data, title, width, true, true);
            }

            #region Métodos privados
            /// <summary>
            /// Generación del gráfico qué muestra los valores de las diferentes situaciones posibles.
            /// </summary>
            /// <param name="listLeyenda">Lista de descripciones de la leyenda (mínimo 2)</param>
            /// <param name="llistaValorsSituacions">Lista de valores en función de las situaciones (zonas)</param>
            /// <param name="listRowDescriptions">Lista de descripciones de las filas</param>
            /// <param name="titolGrafic">Título del gráfico</param>
            /// <param name="imageWidth">Ancho del gráfico</param>
            /// <param name="bTitle">Indica si el título debe mostrarse negro o blanco</param>
            /// <returns></returns>
            private static Bitmap createGraphic_Bar100(List<string> listLeyenda, List<List<double>> llistaValorsSituacions, List<string> listRowDescriptions, string titolGrafic, int imageWidth, bool bTitle, bool bBorder)
            {
                // Stacked 100% bar chart. Each inner list of llistaValorsSituacions is one row,
                // and each value is a percentage drawn as a segment value / 100 of the plot wide,
                // placed after the previous segments. A 0% to 100% scale in five steps sits under
                // the plot. The legend pairs a colour square with each listLeyenda entry. The
                // image is imageWidth * alt wide and title band + 60 * alt + 40 * alt per row
                // description tall.
                int alt = GraphicsMaker.iIncreaseResolutionFactor;
                int width = imageWidth * alt;

                // Segment j of a row and legend entry j share colour j; with more than four
                // entries the colours repeat through the modulo.
                List<Color> listColores = new List<Color>();
                listColores.Add(ColorTranslator.FromHtml("#00b04f"));
                listColores.Add(ColorTranslator.FromHtml("#ffff00"));
                listColores.Add(ColorTranslator.FromHtml("#ffbf00"));
                listColores.Add(ColorTranslator.FromHtml("#ff0000"));

                Font fontRows, fontLeyenda;
                Font fontTitol;

                // bTitle also picks the font sizes. Without a title the fonts are one point larger
                // (10, 7 and 10 times alt) than with one (9, 6 and 9 times alt).
                if (bTitle == false)
                {
                    fontRows = new Font(new FontFamily("Arial"), 10 * alt, FontStyle.Regular); // 11
                    fontLeyenda = new Font(new FontFamily("Arial"), 7 * alt, FontStyle.Regular); // column chart labels
                    fontTitol = new Font(new FontFamily("Arial"), 10 * alt, FontStyle.Regular);
                }
                else
                {
                    fontRows = new Font(new FontFamily("Arial"), 9 * alt, FontStyle.Regular); // 11
                    fontLeyenda = new Font(new FontFamily("Arial"), 6 * alt, FontStyle.Regular); // column chart labels
                    fontTitol = new Font(new FontFamily("Arial"), 9 * alt, FontStyle.Regular);
                }


                // Centres text horizontally and vertically; it is used for the scale labels, the
                // title, the percentages inside segments and the legend texts.
                StringFormat drawFormatLeftVerticalCenter = new StringFormat();
                drawFormatLeftVerticalCenter.LineAlignment = StringAlignment.Center;
                drawFormatLeftVerticalCenter.Alignment = StringAlignment.Center;

                // Right-aligns and vertically centres the row labels, so they end next to the
                // plot.
                StringFormat drawFormatCenterVerticalCenter = new StringFormat();
                drawFormatCenterVerticalCenter.LineAlignment = StringAlignment.Center;
                drawFormatCenterVerticalCenter.Alignment = StringAlignment.Far;

                StringFormat drawFormatCenterVerticalCenterNear = new StringFormat();
                drawFormatCenterVerticalCenterNear.LineAlignment = StringAlignment.Center;
                drawFormatCenterVerticalCenterNear.Alignment = StringAlignment.Near;

                Brush bBgndGlobal = new SolidBrush(Color.FromArgb(255, 255, 255));
                Brush bTexto = new SolidBrush(Color.FromArgb(0, 0, 0));

                Brush bBorderGrafic = new SolidBrush(Color.FromArgb(189, 189, 189));

                // Each row takes a 40 * alt slot, and its bar is 25 * alt tall. The bar is centred
                // by an offset of (40 - 25) / 2 * alt, which is 22.5 pixels at alt 3.
                double filaHeight = 25 * alt;
                double leyendaHeightMax = 40 * alt;
                // Without a title the title band has zero height, and the plot starts at the top
                // of the bitmap.
                double titoloHeight = 0;
                if (bTitle)
                {
                    titoloHeight = 30 * alt;
                }
                // Band at the bottom that holds the scale labels in its upper part and the legend
                // in its lower part.
                double leyendaHeight = 60 * alt;

                // Right margin (20 * alt) and left margin (40 * alt). The plot width is width
                // minus both, which is 1320 pixels for an imageWidth of 500.
                double linearScaleTrozo = 20 * alt;
                double linearaScaleAltura = 40 * alt;

                // Example: bTitle true and three rows at alt 3 give 90 + 180 + 3 * 120 = 630
                // pixels. Rows are counted from listRowDescriptions, so there must be one
                // description per inner list for the bars to fit the image.
                int height = (int)(titoloHeight + leyendaHeight + listRowDescriptions.Count() * leyendaHeightMax);

                Bitmap b = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                using (Graphics g = Graphics.FromImage(b))
                {
                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(231, 231, 231)))
                    {
                        // With bBorder, the grey fill is covered by a white fill inset by alt,
                        // leaving a frame alt pixels wide. Without it, the whole image is white.
                        if (bBorder)
                        {
                            g.FillRectangle(bBorderGrafic, new Rectangle(0, 0, width, height));
                            g.FillRectangle(bBgndGlobal, new Rectangle(alt, alt, width - (2 * alt), height - (2 * alt)));
                        }
                        else
                        {
                            g.FillRectangle(bBgndGlobal, new Rectangle(0, 0, width, height));
                        }

                        Pen penGraffic = new Pen(Color.FromArgb(189, 189, 189));
                        // Six vertical gridlines at 0, 20, 40, 60, 80 and 100% of the plot width.
                        int scaleSteps = 5;
                        for (float i = 0; i <= scaleSteps; i++)
                        {
                            // Integer arithmetic: at width 1500 the plot spans 1320 pixels, so the
                            // lines sit at 120, 384, 648, 912, 1176 and 1440.
                            int start = (int)linearaScaleAltura + (int)i * (width - ((int)linearScaleTrozo + (int)linearaScaleAltura)) / (int)scaleSteps;
                            int bottom = (int)titoloHeight;
                            int end = start;
                            // Lines run from the bottom of the title band to 5 * alt below the top
                            // of the legend band, reaching down to the scale labels.
                            int top = height - (int)leyendaHeight + (5 * alt);
                            g.DrawLine(penGraffic, start, bottom, end, top);

                            //Etiqueta de las líneas de referencia
                            float labelWidth = start - start / 2;
                            // The label rectangle starts at start - start / 2 and is start wide,
                            // so its centre falls on the gridline: for start 384 it spans 192 to
                            // 576. Its height is half the title band height.
                            float labelTop = (float)(height - leyendaHeight + (8 * alt));
                            float labelHeight = start;
                            float labelBottom = (float)titoloHeight / 2; //Separación de la última línea de referencia
                            RectangleF percentLabel = new RectangleF(labelWidth, labelTop, labelHeight, labelBottom);
                            // Label text is i / scaleSteps * 100, computed in float, followed by a
                            // percent sign.
                            g.DrawString((i / scaleSteps * 100) + "%", fontLeyenda, bTexto, percentLabel, drawFormatLeftVerticalCenter);
                        }
                        if (bTitle)
                        {
                            // Títol del grafico
                            RectangleF rectTitol = new RectangleF(0, 0, width, 40 * alt);
                            g.DrawString(titolGrafic, fontTitol, bTexto, rectTitol, drawFormatLeftVerticalCenter);
                        }
                        for (int x = 0; x < llistaValorsSituacions.Count(); x++) // Mesurem les situacions
                        {
                            float left = 0;
                            // Label slots split the area between the title and legend bands evenly
                            // among the rows. With one description per row, that area is rows * 40
                            // * alt, so each slot is 40 * alt and lines up with its bar.
                            float top = (float)titoloHeight + (float)((height - (titoloHeight + leyendaHeight)) / llistaValorsSituacions.Count()) * x;
                            float rectHeight = (float)linearaScaleAltura - 10 * alt;
                            float rectWidth = (float)(height - (titoloHeight + leyendaHeight)) / llistaValorsSituacions.Count();
                            // rectHeight is passed as the rectangle width (30 * alt, ending 10 *
                            // alt before the plot), and rectWidth as its height.
                            RectangleF nameLabel = new RectangleF(left, top, rectHeight, rectWidth);

                            // Rows beyond the description list are drawn without a label.
                            if (listRowDescriptions != null && listRowDescriptions.Count() > x)
                            {
                                g.DrawString(listRowDescriptions.ElementAt(x), fontLeyenda, bTexto, nameLabel, drawFormatCenterVerticalCenter);
                            }

                            //Imprimir las barras del gráfico
                            float start = (float)linearaScaleAltura;
                            for (int j = 0; j < llistaValorsSituacions.ElementAt(x).Count(); j++) // Factors de la situació
                            {
                                Brush cAreaGrafic = new SolidBrush(listColores.ElementAt(j % listColores.Count));
                                // Segments stack, each starting where the previous one ended. Row
                                // [40, 30, 20, 10] on a 1320-pixel plot gives widths 528, 396, 264
                                // and 132. They start at 120, 648, 1044 and 1308 and end at 1440,
                                // the 100% gridline.
                                if (j > 0)
                                {
                                    start = start + (float)(llistaValorsSituacions.ElementAt(x).ElementAt(j - 1) * (width - (linearScaleTrozo + linearaScaleAltura)) / 100);
                                }

                                // Row x occupies the slot starting at titoloHeight + x * 40 * alt,
                                // and the bar is centred in it.
                                float barTop = (float)(titoloHeight + ((leyendaHeightMax * x) + ((leyendaHeightMax - filaHeight) / 2)));
                                float barWidth = (float)((llistaValorsSituacions.ElementAt(x).ElementAt(j)) * (width - (linearScaleTrozo + linearaScaleAltura)) / 100);
                                float barHeight = (float)filaHeight;
                                RectangleF barData = new RectangleF(start, barTop, barWidth, barHeight);

                                g.FillRectangle(cAreaGrafic, barData);
                                // Zero-width segments get no label. Positive values are printed
                                // with default double formatting and centred in their segment.
                                if (llistaValorsSituacions.ElementAt(x).ElementAt(j) > 0)
                                {
                                    g.DrawString(llistaValorsSituacions.ElementAt(x).ElementAt(j) + "%", fontLeyenda, bTexto, barData, drawFormatLeftVerticalCenter);
                                }
                            }
                        }
                    }
                    // Legend entries are laid out left to right from the left margin in
                    // alternating slots. An even j draws the colour square for entry i, and an odd
                    // j draws its text and moves on to the next entry, so n entries use 2n slots.
                    if (listLeyenda != null)
                    {
                        int posLegend = (int)linearaScaleAltura;
                        int i = 0;
                        int j = 0;
                        while (i < listLeyenda.Count())
                        {
                            Brush cAreaGraffic = new SolidBrush(listColores.ElementAt(i % listColores.Count));

                            bool bColorSquare = j % 2 == 0;
                            int labelLeft; int labelWidth;

                            // The legend occupies the last 25 * alt pixels of the image: its top
                            // is height - 60 * alt + 30 * alt + 5 * alt, and its height is 60 *
                            // alt - 35 * alt.
                            int leyendaTop = (int)(height - leyendaHeight + leyendaHeight / 2 + 5 * alt);
                            int leyendaHeightNew = (int)leyendaHeight - (int)(leyendaHeight / 2 + 5 * alt); // 60 - posInici

                            if (bColorSquare)
                            {
                                labelLeft = posLegend;
                                // A square slot is a quarter of the plot width divided by n + 1.
                                // With four entries and a 1320-pixel plot it is 66 pixels.
                                labelWidth = (int)((width - (linearScaleTrozo + linearaScaleAltura)) / (listLeyenda.Count() + 1) / 4);
                                posLegend = posLegend + labelWidth;
                            }
                            else
                            {
                                labelLeft = posLegend;
                                // The text slot fills the rest of the entry's share: 1320 / 4 - 66
                                // = 264 pixels. Each square and text pair then spans 330 pixels,
                                // and the legend spans the plot width.
                                labelWidth = (int)((width - (linearScaleTrozo + linearaScaleAltura)) / listLeyenda.Count() - (width - (linearScaleTrozo + linearaScaleAltura)) / (listLeyenda.Count() + 1) / 4);
                                posLegend = posLegend + labelWidth;
                            }

                            RectangleF leyendaTxt = new RectangleF(labelLeft, leyendaTop, labelWidth, leyendaHeightNew);
                            if (!bColorSquare)
                            {
                                g.DrawString(listLeyenda.ElementAt(i), fontLeyenda, bTexto, leyendaTxt, drawFormatLeftVerticalCenter); // 48
                                i++;
                            }
                            else
                            {
                                int boxSize = 10 * alt;
                                // The middle term is zero, so the square's top is leyendaTop +
                                // boxSize and its bottom is 5 * alt above the image bottom.
                                int boxTop = leyendaTop + (int)(leyendaHeight / 2 - (leyendaHeight / 2)) + boxSize;
                                RectangleF leyendaCaixa = new RectangleF(labelLeft, boxTop, boxSize, boxSize);
                                g.FillRectangle(cAreaGraffic, leyendaCaixa);
                            }
                            j++;
                        }
                    }
                    // Returned from inside the using block, so the Graphics is disposed while the
                    // bitmap stays valid for the caller.
                    return b;
                }
            }

            /// <summary>
            /// Generación del gráfico qué muestra las evaluaciones por cada una de las preguntas
            /// </summary>
            /// <param name="listLeyenda">Lista de descripciones de la leyenda (mínimo 2)</param>
            /// <param name="llistaValorsSituacions">Lista de valores en función de las situaciones (zonas)</param>
            /// <param name="listRowDescriptions">Lista de descripciones de las filas</param>
            /// <param name="titolGrafic">Título del gráfico</param>
            /// <param name="imageWidth">Ancho del gráfico</param>
            /// <param name="bTitle">Indica si el título debe mostrarse negro o blanco</param>
            /// <returns></returns>
            private static Bitmap createGraphic_Bar100_SingleQuestion(List<string> listLeyenda, List<List<double>> llistaValorsSituacions, List<string> listRowDescriptions, string titolGrafic, int imageWidth, bool bTitle, bool bBorder)
            {
                // Same layout as createGraphic_Bar100 with these changes: a five-colour answer
                // palette and thinner rows (a 20 * alt bar in a 30 * alt slot). It also has a 20 *
                // alt left margin, fixed font sizes and smaller legend text. The legend band grows
                // to 100 * alt when the first legend text is longer than 40 characters.
                int alt = GraphicsMaker.iIncreaseResolutionFactor;
                int width = imageWidth * alt;

                // Bar segment j and legend entry j share colour j; a sixth answer reuses the first
                // colour.
                List<Color> listColores = new List<Color>();
                listColores.Add(ColorTranslator.FromHtml("#c7d9f0"));
                listColores.Add(ColorTranslator.FromHtml("#8fb5e3"));
                listColores.Add(ColorTranslator.FromHtml("#558ed4"));
                listColores.Add(ColorTranslator.FromHtml("#264569"));
                listColores.Add(ColorTranslator.FromHtml("#17375c"));

                Font fontRows = new Font(new FontFamily("Arial"), 9 * alt, FontStyle.Regular); // 11
                Font fontLeyenda = new Font(new FontFamily("Arial"), 6 * alt, FontStyle.Regular); // 5
                // Legend texts use this 4 * alt font, smaller than the percentage labels on the
                // bar.
                Font fontLeyenda2 = new Font(new FontFamily("Arial"), 4 * alt, FontStyle.Regular); // 5
                Font fontTitol = new Font(new FontFamily("Arial"), 9 * alt, FontStyle.Regular); // 13

                StringFormat drawFormatLeftVerticalCenter = new StringFormat();
                drawFormatLeftVerticalCenter.LineAlignment = StringAlignment.Center;
                drawFormatLeftVerticalCenter.Alignment = StringAlignment.Center;

                StringFormat drawFormatCenterVerticalCenter = new StringFormat();
                drawFormatCenterVerticalCenter.LineAlignment = StringAlignment.Center;
                drawFormatCenterVerticalCenter.Alignment = StringAlignment.Far;

                StringFormat drawFormatCenterVerticalCenterNear = new StringFormat();
                drawFormatCenterVerticalCenterNear.LineAlignment = StringAlignment.Center;
                drawFormatCenterVerticalCenterNear.Alignment = StringAlignment.Near;

                Brush bBgndGlobal = new SolidBrush(Color.FromArgb(255, 255, 255));
                Brush bTexto = new SolidBrush(Color.FromArgb(0, 0, 0));

                Brush bBorderGrafic = new SolidBrush(Color.FromArgb(189, 189, 189));

                double filaHeight = 20 * alt;
                double leyendaHeightMax = 30 * alt;
                double titoloHeight = 0;
                if (bTitle)
                {
                    titoloHeight = 30 * alt;
                }
                // Only the first legend entry is measured: over 40 characters gives a 100 * alt
                // band, otherwise 60 * alt. listLeyenda must not be null or empty here.
                double leyendaHeight = (listLeyenda[0].Length > 40 ? 100 : 60) * alt;
                double linearScaleTrozo = 20 * alt;
                double linearaScaleAltura = 20 * alt;

                // With a title and the single row passed by GetQuestionDetailImage, alt 3 gives 90
                // + 180 + 90 = 360 pixels, or 480 with a long first answer.
                int height = (int)(titoloHeight + leyendaHeight + listRowDescriptions.Count() * leyendaHeightMax);

                Bitmap b = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                using (Graphics g = Graphics.FromImage(b))
                {
                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(231, 231, 231)))
                    {
                        if (bBorder)
                        {
                            g.FillRectangle(bBorderGrafic, new Rectangle(0, 0, width, height));
                            g.FillRectangle(bBgndGlobal, new Rectangle(alt, alt, width - (2 * alt), height - (2 * alt)));
                        }
                        else
                        {
                            g.FillRectangle(bBgndGlobal, new Rectangle(0, 0, width, height));
                        }

                        Pen penGraffic = new Pen(Color.FromArgb(189, 189, 189));
                        int scaleSteps = 5;
                        for (float i = 0; i <= scaleSteps; i++)
                        {
                            // Gridlines sit at 60 + i * (width - 120) / 5; at width 1500 that is
                            // 60, 336, 612, 888, 1164 and 1440.
                            int start = (int)linearaScaleAltura + (int)i * (width - ((int)linearScaleTrozo + (int)linearaScaleAltura)) / (int)scaleSteps;
                            int bottom = (int)titoloHeight;
                            int end = start;
                            int top = height - (int)leyendaHeight + (5 * alt);
                            g.DrawLine(penGraffic, start, bottom, end, top);

                            float labelWidth = start - start / 2;
                            float labelTop = (float)(height - leyendaHeight + (8 * alt));
                            float labelHeight = start;
                            float labelBottom = (float)titoloHeight / 2;
                            RectangleF percentLabel = new RectangleF(labelWidth, labelTop, labelHeight, labelBottom);
                            g.DrawString((i / scaleSteps * 100) + "%", fontLeyenda, bTexto, percentLabel, drawFormatLeftVerticalCenter);
                        }
                        if (bTitle)
                        {
                            RectangleF rectTitol = new RectangleF(0, 0, width, 40 * alt);
                            g.DrawString(titolGrafic, fontTitol, bTexto, rectTitol, drawFormatLeftVerticalCenter);
                        }
                        for (int x = 0; x < llistaValorsSituacions.Count(); x++)
                        {
                            float left = 0;
                            // Label slot for row x. When called from GetQuestionDetailImage, the
                            // row label is an empty string, so nothing visible is drawn in the 10
                            // * alt wide rectangle.
                            float top = (float)titoloHeight + (float)((height - (titoloHeight + leyendaHeight)) / llistaValorsSituacions.Count()) * x;
                            float rectHeight = (float)linearaScaleAltura - 10 * alt;
                            float rectWidth = (float)(height - (titoloHeight + leyendaHeight)) / llistaValorsSituacions.Count();
                            RectangleF nameLabel = new RectangleF(left, top, rectHeight, rectWidth);

                            if (listRowDescriptions != null && listRowDescriptions.Count() > x)
                            {
                                g.DrawString(listRowDescriptions.ElementAt(x), fontLeyenda, bTexto, nameLabel, drawFormatCenterVerticalCenter);
                            }

                            float start = (float)linearaScaleAltura;
                            for (int j = 0; j < llistaValorsSituacions.ElementAt(x).Count(); j++)
                            {
                                Brush cAreaGrafic = new SolidBrush(listColores.ElementAt(j % listColores.Count));
                                if (j > 0)
                                {
                                    // Stacking as in createGraphic_Bar100: each segment starts at
                                    // the end of the previous one, on a plot width - 40 * alt
                                    // pixels wide.
                                    start = start + (float)(llistaValorsSituacions.ElementAt(x).ElementAt(j - 1) * (width - (linearScaleTrozo + linearaScaleAltura)) / 100);
                                }

                                // The bar is centred in its 30 * alt slot with an offset of (30 -
                                // 20) / 2 * alt, which is 15 pixels at alt 3.
                                float barTop = (float)(titoloHeight + ((leyendaHeightMax * x) + ((leyendaHeightMax - filaHeight) / 2)));
                                float barWidth = (float)((llistaValorsSituacions.ElementAt(x).ElementAt(j)) * (width - (linearScaleTrozo + linearaScaleAltura)) / 100);
                                float barHeight = (float)filaHeight;
                                RectangleF barData = new RectangleF(start, barTop, barWidth, barHeight);

                                g.FillRectangle(cAreaGrafic, barData);
                                if (llistaValorsSituacions.ElementAt(x).ElementAt(j) > 0)
                                {
                                    g.DrawString(llistaValorsSituacions.ElementAt(x).ElementAt(j) + "%", fontLeyenda, bTexto, barData, drawFormatLeftVerticalCenter);
                                }
                            }
                        }
                    }
                    // The legend pairs a square and a text per answer, as in createGraphic_Bar100.
                    // With five answers on a 1380-pixel plot, the square slot is 57 pixels and the
                    // text slot 218, both truncated to int.
                    if (listLeyenda != null)
                    {
                        int posLegend = (int)linearaScaleAltura;
                        int i = 0;
                        int j = 0;
                        while (i < listLeyenda.Count())
                        {
                            Brush cAreaGraffic = new SolidBrush(listColores.ElementAt(i % listColores.Count));

                            bool bColorSquare = j % 2 == 0;
                            int labelLeft; int labelWidth;

                            // The legend area is the lower half of the band minus 5 * alt. It is
                            // 25 * alt tall with the short band and 45 * alt with the long one,
                            // which gives long answer texts room to wrap.
                            int leyendaTop = height - (int)leyendaHeight + (int)(leyendaHeight / 2 + 5 * alt);
                            int leyendaHeightNew = (int)leyendaHeight - (int)(leyendaHeight / 2 + 5 * alt);

                            if (bColorSquare)
                            {
                                labelLeft = posLegend;
                                labelWidth = (int)((width - (linearScaleTrozo + linearaScaleAltura)) / (listLeyenda.Count() + 1) / 4);
                                posLegend = posLegend + labelWidth;
                            }
                            else
                            {
                                labelLeft = posLegend;
                                labelWidth = (int)((width - (linearScaleTrozo + linearaScaleAltura)) / listLeyenda.Count() - (width - (linearScaleTrozo + linearaScaleAltura)) / (listLeyenda.Count() + 1) / 4);
                                posLegend = posLegend + labelWidth;
                            }

                            RectangleF leyendaTxt = new RectangleF(labelLeft, leyendaTop, labelWidth, leyendaHeightNew);
                            if (!bColorSquare)
                            {
                                g.DrawString(listLeyenda.ElementAt(i), fontLeyenda2, bTexto, leyendaTxt, drawFormatLeftVerticalCenter);
                                i++;
                            }
                            else
                            {
                                int boxSize = 10 * alt;
                                // The middle term is zero, so the square sits boxSize below the
                                // top of the legend area.
                                int boxTop = leyendaTop + (int)(leyendaHeight / 2 - (leyendaHeight / 2)) + boxSize;
                                RectangleF leyendaCaixa = new RectangleF(labelLeft, boxTop, boxSize, boxSize);
                                g.FillRectangle(cAreaGraffic, leyendaCaixa);
                            }
                            j++;
                        }
                    }
                    return b;
                }
            }

            /// <summary>
            /// Generación del gráfico de barras horizontales
            /// </summary>
            /// <param name="llistaValors">Lista de valores con sus etiquetas</param>
            /// <param name="titolGrafic">Título del gráfico</param>
            /// <param name="imageWidth">Ancho del gráfico</param>
            /// <param name="bTitle"></param>
            /// <returns></returns>
            private static Bitmap createGraphic_HrzBar(List<ListBar1> llistaValors, string titolGrafic, int imageWidth, bool bTitle, bool bBorder)
            {
                // Horizontal bar chart of integer counts. Each ListBar1 is one row, with its label
                // in an 80 * alt column on the left and a bar running rightwards from that column
                // over a grey plot area. A scale of five equal steps sits below. Row height grows
                // with the longest label through GetFactorCorreccionHeight, and the step is chosen
                // so the largest value fits. llistaValors must not be empty.
                int alt = GraphicsMaker.iIncreaseResolutionFactor;
                int imgWidth = imageWidth * alt;

                Font fontRows = new Font(new FontFamily("Arial"), 10 * alt, FontStyle.Regular);
                Font fontVals = new Font(new FontFamily("Arial"), 6 * alt, FontStyle.Regular);
                Font fontTitolGrafic = new Font(new FontFamily("Arial"), 10 * alt, FontStyle.Regular);

                StringFormat drawFormatLeftVerticalCenter = new StringFormat();
                drawFormatLeftVerticalCenter.LineAlignment = StringAlignment.Center;
                drawFormatLeftVerticalCenter.Alignment = StringAlignment.Center;

                StringFormat drawFormatCenterVerticalCenter = new StringFormat();
                drawFormatCenterVerticalCenter.LineAlignment = StringAlignment.Center;
                drawFormatCenterVerticalCenter.Alignment = StringAlignment.Far;

                StringFormat drawFormatCenterVerticalCenterNear = new StringFormat();
                drawFormatCenterVerticalCenterNear.LineAlignment = StringAlignment.Center;
                drawFormatCenterVerticalCenterNear.Alignment = StringAlignment.Near;

                Brush bBgndGlobal = new SolidBrush(Color.FromArgb(255, 255, 255));
                Brush bTexto = new SolidBrush(Color.FromArgb(0, 0, 0));

                Brush bBorderGrafic = new SolidBrush(Color.FromArgb(189, 189, 189));
                // Single bar colour; every ListBar1 is drawn with this brush.
                Brush cAreaGraffic = new SolidBrush(Color.FromArgb(79, 129, 189));

                // Each row slot is rowHeight times the height factor, and the bar inside it is 15
                // * alt tall.
                int rowHeight = 25 * alt;

                int filaHeight = 15 * alt;

                int titoloHeight = 25 * alt;
                int linearaScaleAltura = 20 * alt;
                int linearScaleTrozo = 20 * alt;
                // Width of the row label column (80 * alt), and the x position where the bars and
                // the scale start.
                int rowDescriptionTop = 80 * alt;

                // 1 for labels under 30 characters, 2 under 60, and so on; every row uses the same
                // factor.
                int fCorrectAltura = GetFactorCorreccionHeight(llistaValors);

                // Example at alt 3 with two short labels: 75 + 60 + 2 * 75 = 285 pixels.
                int imgHeight = titoloHeight + linearaScaleAltura + llistaValors.Count() * rowHeight * fCorrectAltura;
                // Max throws if llistaValors is empty.
                int maxValue = llistaValors.Max(x => x.value);

                Bitmap b = new Bitmap(imgWidth, imgHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                using (Graphics g = Graphics.FromImage(b))
                {
                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(231, 231, 231)))
                    {
                        // Plot width: the image minus the label column and the right margin. At
                        // imageWidth 500 it is 1500 - 300 = 1200.
                        int width = imgWidth - (rowDescriptionTop + linearScaleTrozo);
                        // Plot height equals rows * rowHeight * factor, so each row slot below
                        // divides it exactly.
                        int height = imgHeight - (titoloHeight + linearaScaleAltura);

                        // A full grey fill followed by a white fill inset by alt leaves an alt-pixel
                        // grey frame; bBorder is ignored and the frame is always drawn.
                        g.FillRectangle(bBorderGrafic, new Rectangle(0, 0, imgWidth, imgHeight));
                        g.FillRectangle(bBgndGlobal, new Rectangle(alt, alt, imgWidth - (2 * alt), imgHeight - (2 * alt)));
                        // Grey plot area behind the gridlines and bars, from the label column to
                        // the right margin.
                        g.FillRectangle(brush, new Rectangle(rowDescriptionTop, titoloHeight, width, height));

                        Pen penGraffic = new Pen(Color.FromArgb(189, 189, 189));
                        int scaleSteps = 5;
                        int linealScaleVal = maxValue;

                        int resto;
                        resto = maxValue % scaleSteps;
                        int labelHeight;

                        // The scale step is maxValue / 5, rounded up, so the top gridline is the
                        // smallest multiple of 5 at or above the largest value. For example, a
                        // maximum of 23 gives steps of 5 and a top label of 25. When every value
                        // is 0, the steps are 1 and the top label 5.
                        labelHeight = resto != 0 || maxValue == 0 ? linealScaleVal / scaleSteps + 1 : linealScaleVal / scaleSteps;

                        // Value that maps to the full plot width. Bars are scaled against it
                        // rather than against maxValue, so the longest bar reaches the last
                        // gridline only when maxValue is a multiple of 5.
                        int maxLabel = (labelHeight * scaleSteps);
                        for (int i = 0; i <= scaleSteps; i++)
                        {
                            // Gridline i is at rowDescriptionTop + i * width / 5; on a 1200-pixel
                            // plot that is every 240 pixels from 240 to 1440.
                            int start = rowDescriptionTop + i * width / scaleSteps;
                            int bottom = titoloHeight;
                            int end = start;
                            int top = imgHeight - linearaScaleAltura + 5 * alt;
                            g.DrawLine(penGraffic, start, bottom, end, top);

                            // rowDescriptionTop cancels, leaving about one step of plot width (240
                            // on a 1200-pixel plot). The label rectangle is that wide, centred on
                            // its gridline, and 18 * alt tall below the plot.
                            int labelWidth = rowDescriptionTop + (i + 1) * width / scaleSteps - (rowDescriptionTop + i * (width / scaleSteps));
                            RectangleF percentLabel = new RectangleF(end - labelWidth / 2, top, labelWidth, 18 * alt);
                            // Labels are multiples of the step from 0 to maxLabel. With bars of 30
                            // and 90 they read 0, 18, 36, 54, 72 and 90.
                            g.DrawString((i * labelHeight).ToString(), fontVals, bTexto, percentLabel, drawFormatLeftVerticalCenter);
                        }
                        RectangleF rectTitol = new RectangleF(0, 0, imgWidth, titoloHeight);
                        g.DrawString(titolGrafic, fontTitolGrafic, bTexto, rectTitol, drawFormatLeftVerticalCenter);

                        for (int x = 0; x < llistaValors.Count(); x++)
                        {
                            int left = 0;
                            // Row slots are rowHeight * factor tall, stacked from the bottom of
                            // the title band in list order.
                            int top = titoloHeight + height / llistaValors.Count() * x;
                            int widthLabel = rowDescriptionTop;
                            int heightLabel = rowHeight * fCorrectAltura;
                            RectangleF nameLabel = new RectangleF(left, top, widthLabel, heightLabel);

                            // Right-aligned so labels end at the plot edge; long labels wrap
                            // within the 80 * alt column.
                            StringFormat drawFormatCenterVerticalCenter2 = new StringFormat();
                            drawFormatCenterVerticalCenter2.LineAlignment = StringAlignment.Center;
                            drawFormatCenterVerticalCenter2.Alignment = StringAlignment.Far;

                            string rowDescription = "";
                            if (llistaValors != null && llistaValors.Count() > x)
                            {
                                rowDescription = llistaValors.ElementAt(x).label;
                            }
                            g.DrawString(rowDescription, fontVals, bTexto, nameLabel, drawFormatCenterVerticalCenter2);

                            float start = rowDescriptionTop;
                            float barHeight = filaHeight;
                            // Centres the bar in its slot. The top terms cancel to top +
                            // (heightLabel - barHeight) / 2, which is 15 pixels for a 75-pixel
                            // slot and a 45-pixel bar.
                            float barTop = top + (top + (heightLabel) - top - barHeight) / 2;
                            double barLenghtMax = llistaValors.ElementAt(x).value;

                            // Bar length is value / maxLabel of the plot width. With maxLabel 90
                            // on a 1200-pixel plot, 90 fills it and 30 gives 400 pixels.
                            float barWidth = (float)(barLenghtMax * width) / (maxLabel);
                            RectangleF barData = new RectangleF(start, barTop, barWidth, barHeight);

                            g.FillRectangle(cAreaGraffic, barData);
                            // A zero value draws a zero-width bar and no number; positive values
                            // are printed centred on the bar.
                            if (barLenghtMax > 0)
                            {
                                g.DrawString(barLenghtMax.ToString(), fontVals, bTexto, barData, drawFormatLeftVerticalCenter);
                            }
                        }
                    }
                    return b;
                }
            }

            /// <summary>
            /// Row height multiplier shared by every bar: longest label length / 30 + 1 in integer
            /// division. Labels up to 29 characters give 1, 30 to 59 give 2, and a 65-character
            /// label gives 3. An empty list gives 1, and a null label throws.
            /// </summary>
            private static int GetFactorCorreccionHeight(List<ListBar1> llistaValors)
            {
                int iLongLabel = 0;
                foreach (ListBar1 data in llistaValors)
                {
                    iLongLabel = iLongLabel < data.label.Length ? data.label.Length : iLongLabel;
                }
                int iCorrectHeight = iLongLabel / 30 + 1;
                return iCorrectHeight;
            }
            #endregion
        }

        /// <summary>
        /// Gráficos del procesado comparativo
        /// </summary>
        public class Comparativo
        {
            /// <summary>
            /// Pregunta detallada en el tratamiento comparativo
            /// </summary>
            /// <param name="listLeyenda"></param>
            /// <param name="llistaValors"></param>
            /// <param name="listRowDescriptions"></param>
            /// <param name="titolGrafic"></param>
            /// <param name="imageWidth"></param>
            /// <param name="bTitle"></param>
            /// <param name="bBorder"></param>
            /// <returns></returns>
            public static Bitmap GetComparativeQuestionDetailImage(List<string> listLeyenda, List<List<double>> llistaValors, List<string> listRowDescriptions, string titolGrafic, int imageWidth, bool bTitle, bool bBorder)
            {
                // Thin wrapper: the caller supplies the legend, value rows, row labels and title,
                // already shaped for the comparative single-question renderer.
                return createGraphic_Bar100_SingleQuestion_Comparativo(listLeyenda, llistaValors, listRowDescriptions, titolGrafic, imageWidth, bTitle, bBorder);
            }

            /// <summary>
            /// Resumen de la exposición taul. dels factors de cada AU
            /// </summary>
            /// <param name="Study"></param>
            /// <param name="Language"></param>
            /// <param name="width"></param>
            /// <returns></returns>
            public static List<Bitmap> GetComparativoResumenImage(Study Study, Language language, int width, ReportClasses.ReportInfoComparativo rInfo, List<Factor> lFactors, bool bTitle, bool bBorder, List<string> lAU)
            {
                // One bitmap per unit in lAU, in lAU order, each titled with the unit's name.
                List<Bitmap> listGraficos = new List<Bitmap>();

                OleDbOperations_Reports oleOps_Reports = new OleDbOperations_Reports();
                // Rows carrying Code, AU and ZoneId. Each matching row counts once toward its
                // factor and unit, and the percentages below are shares of those counts.
                var lComparativoResumen = rInfo.ComparativoResumen();

                // Factor codes sorted by FactorId set the order of the bars in every unit's chart.
                var ZonesFactorsList = lFactors.OrderBy(x => x.FactorId).Select(x => x.Code).ToList();

                foreach (string AU in lAU)
                {
                    List<ListBar2> listBar2 = new List<ListBar2>();
                    foreach (string factor in ZonesFactorsList)
                    {
                        // Total rows for this factor and unit. A row with a ZoneId outside 1 to 4
                        // counts here but in neither share.
                        int totPreguntes = lComparativoResumen.Where(x => x.Code == factor && x.AU == AU).Count();
                        // Zones 1 and 2 form the green share, and zones 3 and 4 the red share.
                        int verde = lComparativoResumen.Where(x => x.Code == factor && x.AU == AU && (x.ZoneId == 1 || x.ZoneId == 2)).Count();
                        int rojo = lComparativoResumen.Where(x => x.Code == factor && x.AU == AU && (x.ZoneId == 3 || x.ZoneId == 4)).Count();
                        // Shares as whole percentages, rounded in decimal with midpoints going to
                        // the even integer. For example, 5 of 7 rows give 71, 2 of 7 give 29, and
                        // 1 of 8 gives 12.5, which rounds to 12. With no rows both shares are 0.
                        int iVerde = int.Parse(totPreguntes > 0 ? decimal.Round(decimal.Divide((verde * 100), totPreguntes), 0).ToString() : "0");
                        int iRojo = int.Parse(totPreguntes > 0 ? decimal.Round(decimal.Divide((rojo * 100), totPreguntes), 0).ToString() : "0");
                        // Each bar shows the larger share in its colour, with ties going to green.
                        // With 71 and 29 the bar reads 71% in green. A factor with no rows for the
                        // unit gives 0 in green, drawn with no bar width and no number.
                        listBar2.Add(new ListBar2(factor, iVerde >= iRojo ? iVerde : iRojo, iVerde >= iRojo ? "green" : "red"));
                    }
                    listGraficos.Add(createGraphic_HrzBar2(listBar2, AU, width, bTitle, bBorder));
                }
                return listGraficos;
            }

            /// <summary>
            /// Generación del gráfico de Factores
            /// </summary>
            /// <param name="llistaValors"></param>
            /// <param name="titolGrafic"></param>
            /// <param name="imageWidth"></param>
            /// <param name="bTitle">Indica si el título debe mostrarse negro o blanco</param>
            /// <param name="bBorder"></param>
            /// <returns></returns>
            public static Bitmap createGraphic_HrzBar2(List<ListBar2> llistaValors, string titolGrafic, int imageWidth, bool bTitle, bool bBorder)
            {
                // Horizontal percentage bars on a fixed 0% to 100% scale, each filled green or red
                // from its color key. Factor labels sit in a 30 * alt column on the left, beside a
                // white plot area. Row height grows with the longest label. llistaValors must not
                // be empty.
                int alt = GraphicsMaker.iIncreaseResolutionFactor;
                int imgWidth = imageWidth * alt;

                Font fontRows = new Font(new FontFamily("Arial"), 6 * alt, FontStyle.Regular);
                Font fontTitolGrafic = new Font(new FontFamily("Arial"), 8 * alt, FontStyle.Regular);

                StringFormat drawFormatLeftVerticalCenter = new StringFormat();
                drawFormatLeftVerticalCenter.LineAlignment = StringAlignment.Center;
                drawFormatLeftVerticalCenter.Alignment = StringAlignment.Center;

                StringFormat drawFormatCenterVerticalCenter = new StringFormat();
                drawFormatCenterVerticalCenter.LineAlignment = StringAlignment.Center;
                drawFormatCenterVerticalCenter.Alignment = StringAlignment.Far;

                StringFormat drawFormatCenterVerticalCenterNear = new StringFormat();
                drawFormatCenterVerticalCenterNear.LineAlignment = StringAlignment.Center;
                drawFormatCenterVerticalCenterNear.Alignment = StringAlignment.Near;

                List<Color> listColores = new List<Color>();
                listColores.Add(ColorTranslator.FromHtml("#00b04f"));
                listColores.Add(ColorTranslator.FromHtml("#ffff00"));
                listColores.Add(ColorTranslator.FromHtml("#ffbf00"));
                listColores.Add(ColorTranslator.FromHtml("#ff0000"));

                Brush bBgndGlobal = new SolidBrush(Color.FromArgb(255, 255, 255));
                Brush bTexto = new SolidBrush(Color.FromArgb(0, 0, 0));

                Brush bBorderGrafic = new SolidBrush(Color.FromArgb(189, 189, 189));
                Brush cAreaGraffic = new SolidBrush(Color.FromArgb(79, 129, 189));
                // The two bar brushes; each row picks one from ListBar2.color.
                Brush cAreaRojo = new SolidBrush(ColorTranslator.FromHtml("#ff0000"));
                Brush cAreaVerde = new SolidBrush(ColorTranslator.FromHtml("#00b04f"));

                // Row slots are 20 * alt multiplied by the label height factor, and the bars
                // inside them are 10 * alt tall.
                int filaHeight = 20 * alt;
                int barraHeight = 10 * alt;

                int titoloHeight = 25 * alt;
                int linearaScaleAltura = 20 * alt;
                int linearScaleTrozo = 25 * alt;
                // Width of the factor label column, and the x position where bars start.
                int rowDescriptionTop = 30 * alt;

                int iLongLabel = 0;
                foreach (ListBar2 data in llistaValors)
                {
                    iLongLabel = iLongLabel < data.label.Length ? data.label.Length : iLongLabel;
                }
                // Same height factor as GetFactorCorreccionHeight: longest label length / 30 + 1,
                // applied to every row.
                int iCorrectHeight = iLongLabel / 30 + 1;

                // Example at alt 3 with ten short labels: 75 + 60 + 10 * 60 = 735 pixels.
                int imgHeight = titoloHeight + linearaScaleAltura + llistaValors.Count() * filaHeight * iCorrectHeight;
                // Max throws on an empty list, so at least one bar is required.
                int maxValue = llistaValors.Max(x => x.value);

                Bitmap b = new Bitmap(imgWidth, imgHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                using (Graphics g = Graphics.FromImage(b))
                {
                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(255, 255, 255)))
                    {
                        int width = imgWidth - (rowDescriptionTop + linearScaleTrozo);
                        int height = imgHeight - (titoloHeight + linearaScaleAltura);

                        // Grey frame alt pixels wide around a white background; the plot area
                        // filled next is also white, so only the gridlines mark it.
                        g.FillRectangle(bBorderGrafic, new Rectangle(0, 0, imgWidth, imgHeight));
                        g.FillRectangle(bBgndGlobal, new Rectangle(alt, alt, imgWidth - (2 * alt), imgHeight - (2 * alt)));
                        g.FillRectangle(brush, new Rectangle(rowDescriptionTop, titoloHeight, width, height));

                        Pen penGraffic = new Pen(Color.FromArgb(189, 189, 189));
                        int scaleSteps = 5;
                        // A fixed step of 20 makes the axis end at 100, so bar lengths are read
                        // directly as percentages.
                        int labelHeight = 100 / scaleSteps;
                        int maxLabel = labelHeight * scaleSteps;
                        for (int i = 0; i <= scaleSteps; i++)
                        {
                            int start = rowDescriptionTop + i * width / scaleSteps;
                            int bottom = titoloHeight;
                            int end = start;
                            int top = imgHeight - linearaScaleAltura + 5 * alt;
                            g.DrawLine(penGraffic, start, bottom, end, top);

                            int labelWidth = rowDescriptionTop + (i + 1) * width / scaleSteps - (rowDescriptionTop + i * (width / scaleSteps));
                            RectangleF percentLabel = new RectangleF(end - labelWidth / 2, top, labelWidth, 18 * alt);
                            // Labels read 0% to 100% in steps of 20, each centred on its gridline.
                            g.DrawString((i * labelHeight) + "%", fontRows, bTexto, percentLabel, drawFormatLeftVerticalCenter);
                        }
                        RectangleF rectTitol = new RectangleF(0, 0, imgWidth, titoloHeight);
                        g.DrawString(titolGrafic, fontTitolGrafic, bTexto, rectTitol, drawFormatLeftVerticalCenter);

                        for (int x = 0; x < llistaValors.Count(); x++)
                        {
                            int left = 0;
                            // Row slots stack below the title band in list order, each 20 * alt
                            // times the height factor.
                            int top = titoloHeight + height / llistaValors.Count() * x;
                            int widthLabel = rowDescriptionTop;
                            int heightLabel = filaHeight * iCorrectHeight;
                            RectangleF nameLabel = new RectangleF(left, top, widthLabel, heightLabel);

                            StringFormat drawFormatCenterVerticalCenter2 = new StringFormat();
                            drawFormatCenterVerticalCenter2.LineAlignment = StringAlignment.Center;
                            drawFormatCenterVerticalCenter2.Alignment = StringAlignment.Far;

                            string rowDescription = "";
                            if (llistaValors != null && llistaValors.Count() > x)
                            {
                                rowDescription = llistaValors.ElementAt(x).label;
                            }
                            g.DrawString(rowDescription, fontRows, bTexto, nameLabel, drawFormatCenterVerticalCenter2);

                            float start = rowDescriptionTop;
                            float barHeight = barraHeight;
                            // Centred in the slot: the top terms cancel to top + (heightLabel -
                            // barHeight) / 2.
                            float barTop = top + (top + (heightLabel) - top - barHeight) / 2;
                            double barLenghtMax = llistaValors.ElementAt(x).value;
                            string color = llistaValors.ElementAt(x).color;
                            // Width is value percent of the plot. At imageWidth 300 the plot is
                            // 900 - 165 = 735 pixels, so 71 gives about 522 pixels.
                            float barWidth = (float)(barLenghtMax * width) / maxLabel;
                            RectangleF barData = new RectangleF(start, barTop, barWidth, barHeight);

                            g.FillRectangle(color == "green" ? cAreaVerde : cAreaRojo, barData);
                            if (barLenghtMax > 0)
                            {
                                // Positive values print as the integer with a percent sign,
                                // centred on the bar.
                                g.DrawString(barLenghtMax + "%", fontRows, bTexto, barData, drawFormatLeftVerticalCenter);
                            }
                        }
                    }
                    return b;
                }
            }

            /// <summary>
            /// Generación de un gráfico para Factor AU
            /// </summary>
            /// <param name="Study"></param>
            /// <param name="Language"></param>
            /// <param name="width"></param>
            /// <param name="iFactorId"></param>
            /// <param name="bTitle">Indica si el título debe mostrarse negro o blanco</param>
            /// <param name="bBorder"></param>
            /// <returns></returns>
            public static Bitmap GetComparativoFactorsImage(Study Study, Language Language, int width, ReportClasses.ReportInfoComparativo rInfo, Factor factor, bool bTitle, bool bBorder, List<string> lAU)
            {
                using FpsicoModel _database = new FpsicoModel();
                OleDbOperations_Reports oleOps_Reports = new OleDbOperations_Reports();

                // Comparative rows with Code, AU and ZoneId; only rows of this factor are counted
                // below.
                var lComparativoResumen = rInfo.ComparativoResumen();
                var listFactorValors = new List<List<double>>();
                // Zone descriptions of the template in ZoneId order form the legend, matching
                // value positions 0 to 3 when the template's zones sort as ZoneId 1 to 4.
                var stringZones = _database.Zones.Where(x => x.StudyTemplateId == Study.StudyTemplateId).OrderBy(x => x.ZoneId).Select(x => x.Description).ToList();
                // One row of four zone percentages per unit, in lAU order; lAU also provides the
                // row labels.
                foreach (string AU in lAU)
                {
                    List<ListBar2> listBar2 = new List<ListBar2>();
                    // Rows of this factor in this unit; each zone share below is a fraction of
                    // this total.
                    int totPreguntes = lComparativoResumen.Where(x => x.Code == factor.Code && x.AU == AU).Count();
                    int zone1 = lComparativoResumen.Where(x => x.Code == factor.Code && x.AU == AU && x.ZoneId == 1).Count();
                    int zone2 = lComparativoResumen.Where(x => x.Code == factor.Code && x.AU == AU && x.ZoneId == 2).Count();
                    int zone3 = lComparativoResumen.Where(x => x.Code == factor.Code && x.AU == AU && x.ZoneId == 3).Count();
                    int zone4 = lComparativoResumen.Where(x => x.Code == factor.Code && x.AU == AU && x.ZoneId == 4).Count();
                    // One-decimal percentages via decimal rounding with midpoints to even: 2 of 3
                    // gives 66.7, and 1 of 16 gives 6.2.
                    double valorZone1 = double.Parse(totPreguntes > 0 ? decimal.Round(decimal.Divide((zone1 * 100), totPreguntes), 1).ToString() : "0");
                    double valorZone2 = double.Parse(totPreguntes > 0 ? decimal.Round(decimal.Divide((zone2 * 100), totPreguntes), 1).ToString() : "0");
                    double valorZone3 = double.Parse(totPreguntes > 0 ? decimal.Round(decimal.Divide((zone3 * 100), totPreguntes), 1).ToString() : "0");
                    double valorZone4 = double.Parse(totPreguntes > 0 ? decimal.Round(decimal.Divide((zone4 * 100), totPreguntes), 1).ToString() : "0");

                    double sumValues = valorZone1 + valorZone2 + valorZone3 + valorZone4;
                    // Each zone share is rounded to one decimal, so the four shares can sum to
                    // something other than 100. The remainder goes to the highest non-zero zone,
                    // from 4 down to 1. For example, 1/3, 1/3, 1/3 and 0 round to 33.3 + 33.3 +
                    // 33.3 + 0 = 99.9, so zone 3 becomes 33.4. A unit with no rows keeps four
                    // empty zones.
                    double valorFix = Math.Round(100 - sumValues, 1);
                    // Overshoot works the same way with a negative fix. For example, 1, 1 and 4
                    // rows of 6 give 16.7, 16.7, 66.7 and 0, totalling 100.1, so zone 3 becomes
                    // 66.6.
                    if(valorFix != 0)
                    {
                        if (valorZone4 != 0)
                        {
                            valorZone4 = valorZone4 + valorFix;
                        }
                        else if (valorZone3 != 0)
                        {
                            valorZone3 = valorZone3 + valorFix;
                        }
                        else if (valorZone2 != 0)
                        {
                            valorZone2 = valorZone2 + valorFix;
                        }
                        else if (valorZone1 != 0)
                        {
                            valorZone1 = valorZone1 + valorFix;
                        }
                    }

                    // Zone order 1 to 4 matches the colour order in
                    // createGraphic_Bar100_Comparativo.
                    var valors = new List<double>();
                    valors.Add(valorZone1);
                    valors.Add(valorZone2);
                    valors.Add(valorZone3);
                    valors.Add(valorZone4);

                    listFactorValors.Add(valors);
                }

                // Units become the row labels and the factor description the title.
                return createGraphic_Bar100_Comparativo(stringZones, listFactorValors, lAU, factor.Description, width, bTitle, bBorder);
            }

            #region Métodos privados
            /// <summary>
            /// Generación del gráfico qué muestra las evaluaciones por cada una de las preguntas
            /// </summary>
            /// <param name="listLeyenda">Lista de descripciones de la leyenda (mínimo 2)</param>
            /// <param name="listRowDescriptions">Lista de descripciones de las filas</param>
            /// <param name="llistaValorsSituacions">Lista de valores en función de las situaciones (zonas)</param>
            /// <param name="titolGrafic">Título del gráfico</param>
            /// <param name="imageWidth">Ancho del gráfico</param>
            /// <param name="bTitle">Indica si el título debe mostrarse negro o blanco</param>
            /// <param name="bBorder"></param>
            /// <returns></returns>
            private static Bitmap createGraphic_Bar100_Comparativo(List<string> listLeyenda, List<List<double>> llistaValorsSituacions, List<string> listRowDescriptions, string titolGrafic, int imageWidth, bool bTitle, bool bBorder)
            {
                // Stacked 100% bars per unit, drawn as in createGraphic_Bar100. Differences: a
                // wider left margin (80 * alt) for unit names, 15 * alt bars in 30 * alt slots,
                // one 6 * alt font for all small texts and a 10 * alt title font. Height is title
                // band + 60 * alt + 30 * alt per row description.
                int alt = GraphicsMaker.iIncreaseResolutionFactor;
                int width = imageWidth * alt;

                // colores para las zonas-factores
                List<Color> listColores = new List<Color>();
                listColores.Add(ColorTranslator.FromHtml("#00b04f"));
                listColores.Add(ColorTranslator.FromHtml("#ffff00"));
                listColores.Add(ColorTranslator.FromHtml("#ffbf00"));
                listColores.Add(ColorTranslator.FromHtml("#ff0000"));

                // This single font serves the row labels, scale labels, segment percentages and
                // legend texts.
                Font fontRows = new Font(new FontFamily("Arial"), 6 * alt, FontStyle.Regular); // 7
                Font fontTitol = new Font(new FontFamily("Arial"), 10 * alt, FontStyle.Regular);

                StringFormat drawFormatLeftVerticalCenter = new StringFormat();
                drawFormatLeftVerticalCenter.LineAlignment = StringAlignment.Center;
                drawFormatLeftVerticalCenter.Alignment = StringAlignment.Center;

                StringFormat drawFormatCenterVerticalCenter = new StringFormat();
                drawFormatCenterVerticalCenter.LineAlignment = StringAlignment.Center;
                drawFormatCenterVerticalCenter.Alignment = StringAlignment.Far;

                StringFormat drawFormatCenterVerticalCenterNear = new StringFormat();
                drawFormatCenterVerticalCenterNear.LineAlignment = StringAlignment.Center;
                drawFormatCenterVerticalCenterNear.Alignment = StringAlignment.Near;

                Brush bBgndGlobal = new SolidBrush(Color.FromArgb(255, 255, 255));
                Brush bTexto = new SolidBrush(Color.FromArgb(0, 0, 0));

                Brush bBorderGrafic = new SolidBrush(Color.FromArgb(189, 189, 189));
                
                // The bar is 15 * alt and centred in a 30 * alt slot, offset by 7.5 * alt.
                double filaHeight = 15 * alt;
                double leyendaHeightMax = 30 * alt;
                double titoloHeight = 0;
                if (bTitle)
                {
                    titoloHeight = 30 * alt;
                }
                double leyendaHeight = 60 * alt;

                double linearScaleTrozo = 20 * alt;
                // Left margin of 80 * alt; row labels get 70 * alt of it, right-aligned, and the
                // plot spans width - 100 * alt.
                double linearaScaleAltura = 80 * alt;

                // Example at alt 3 with a title and four units: 90 + 180 + 4 * 90 = 630 pixels.
                int height = (int)(titoloHeight + leyendaHeight + listRowDescriptions.Count() * leyendaHeightMax);

                Bitmap b = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                using (Graphics g = Graphics.FromImage(b))
                {
                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(231, 231, 231)))
                    {
                        if (bBorder)
                        {
                            g.FillRectangle(bBorderGrafic, new Rectangle(0, 0, width, height));
                            g.FillRectangle(bBgndGlobal, new Rectangle(alt, alt, width - (2 * alt), height - (2 * alt)));
                        }
                        else
                        {
                            g.FillRectangle(bBgndGlobal, new Rectangle(0, 0, width, height));
                        }

                        Pen penGraffic = new Pen(Color.FromArgb(189, 189, 189));
                        int scaleSteps = 5;
                        for (float i = 0; i <= scaleSteps; i++)
                        {
                            // At width 1500 the plot is 1200 pixels, and the gridlines fall at
                            // 240, 480, 720, 960, 1200 and 1440.
                            int start = (int)linearaScaleAltura + (int)i * (width - ((int)linearScaleTrozo + (int)linearaScaleAltura)) / (int)scaleSteps;
                            int bottom = (int)titoloHeight;
                            int end = start;
                            int top = height - (int)leyendaHeight + (5 * alt);
                            g.DrawLine(penGraffic, start, bottom, end, top);

                            float labelWidth = start - start / 2;
                            float labelTop = (float)(height - leyendaHeight + (8 * alt));
                            float labelHeight = start;
                            float labelBottom = (float)titoloHeight / 2;
                            RectangleF percentLabel = new RectangleF(labelWidth, labelTop, labelHeight, labelBottom);
                            g.DrawString((i / scaleSteps * 100) + "%", fontRows, bTexto, percentLabel, drawFormatLeftVerticalCenter);
                        }
                        if (bTitle)
                        {
                            // Títol del grafico
                            RectangleF rectTitol = new RectangleF(0, 0, width, 40 * alt);
                            g.DrawString(titolGrafic, fontTitol, bTexto, rectTitol, drawFormatLeftVerticalCenter);
                        }
                        for (int x = 0; x < llistaValorsSituacions.Count(); x++)
                        {
                            float left = 0;
                            float top = (float)titoloHeight + (float)((height - (titoloHeight + leyendaHeight)) / llistaValorsSituacions.Count()) * x;
                            float rectHeight = (float)linearaScaleAltura - 10 * alt;
                            float rectWidth = (float)(height - (titoloHeight + leyendaHeight)) / llistaValorsSituacions.Count();
                            RectangleF nameLabel = new RectangleF(left, top, rectHeight, rectWidth);

                            if (listRowDescriptions != null && listRowDescriptions.Count() > x)
                            {
                                g.DrawString(listRowDescriptions.ElementAt(x), fontRows, bTexto, nameLabel, drawFormatCenterVerticalCenter);
                            }

                            float start = (float)linearaScaleAltura;

                            for (int j = 0; j < llistaValorsSituacions.ElementAt(x).Count(); j++)
                            {
                                Brush cAreaGrafic = new SolidBrush(listColores.ElementAt(j % listColores.Count));
                                if (j > 0)
                                {
                                    start = start + (float)(llistaValorsSituacions.ElementAt(x).ElementAt(j - 1) * (width - (linearScaleTrozo + linearaScaleAltura)) / 100);
                                }

                                float barTop = (float)(titoloHeight + ((leyendaHeightMax * x) + ((leyendaHeightMax - filaHeight) / 2)));
                                float barWidth = (float)((llistaValorsSituacions.ElementAt(x).ElementAt(j)) * (width - (linearScaleTrozo + linearaScaleAltura)) / 100);
                                float barHeight = (float)filaHeight;
                                RectangleF barData = new RectangleF(start, barTop, barWidth, barHeight);

                                g.FillRectangle(cAreaGrafic, barData);
                                if (llistaValorsSituacions.ElementAt(x).ElementAt(j) > 0)
                                {
                                    g.DrawString(llistaValorsSituacions.ElementAt(x).ElementAt(j) + "%", fontRows, bTexto, barData, drawFormatLeftVerticalCenter);
                                }
                            }
                        }
                    }
                    // The legend works as in createGraphic_Bar100, starting at the 80 * alt
                    // margin. With four zones and a 1200-pixel plot, each square slot is 60 pixels
                    // and each text slot 240.
                    if (listLeyenda != null)
                    {
                        int posLegend = (int)linearaScaleAltura;
                        int i = 0;
                        int j = 0;
                        while (i < listLeyenda.Count())
                        {
                            Brush cAreaGraffic = new SolidBrush(listColores.ElementAt(i % listColores.Count));

                            bool bColorSquare = j % 2 == 0;
                            int labelLeft; int labelWidth;

                            int leyendaTop = (int)(height - leyendaHeight + leyendaHeight / 2 + 5 * alt);
                            int leyendaHeightNew = (int)leyendaHeight - (int)(leyendaHeight / 2 + 5 * alt); // 60 - posInici

                            if (bColorSquare)
                            {
                                labelLeft = posLegend;
                                labelWidth = (int)((width - (linearScaleTrozo + linearaScaleAltura)) / (listLeyenda.Count() + 1) / 4);
                                posLegend = posLegend + labelWidth;
                            }
                            else
                            {
                                labelLeft = posLegend;
                                labelWidth = (int)((width - (linearScaleTrozo + linearaScaleAltura)) / listLeyenda.Count() - (width - (linearScaleTrozo + linearaScaleAltura)) / (listLeyenda.Count() + 1) / 4);
                                posLegend = posLegend + labelWidth;
                            }

                            RectangleF leyendaTxt = new RectangleF(labelLeft, leyendaTop, labelWidth, leyendaHeightNew);
                            if (!bColorSquare)
                            {
                                g.DrawString(listLeyenda.ElementAt(i), fontRows, bTexto, leyendaTxt, drawFormatLeftVerticalCenter); // 48
                                i++;
                            }
                            else
                            {
                                int boxSize = 10 * alt;
                                int boxTop = leyendaTop + (int)(leyendaHeight / 2 - (leyendaHeight / 2)) + boxSize;
                                RectangleF leyendaCaixa = new RectangleF(labelLeft, boxTop, boxSize, boxSize);
                                g.FillRectangle(cAreaGraffic, leyendaCaixa);
                            }
                            j++;
                        }
                    }
                    return b;
                }
            }

            /// <summary>
            /// Generación del gráfico qué muestra las evaluaciones por cada una de las preguntas
            /// </summary>
            /// <param name="listLeyenda">Lista de descripciones de la leyenda (mínimo 2)</param>
            /// <param name="llistaValorsSituacions">Lista de valores en función de las situaciones (zonas)</param>
            /// <param name="listRowDescriptions">Lista de descripciones de las filas</param>
            /// <param name="titolGrafic">Título del gráfico</param>
            /// <param name="imageWidth">Ancho del gráfico</param>
            /// <param name="bTitle">Indica si el título debe mostrarse de color negro/blanco</param>
            /// <param name="bBorder">Indica si el gráfico debe ir enmarcado</param>
            /// <returns></returns>
            private static Bitmap createGraphic_Bar100_SingleQuestion_Comparativo(List<string> listLeyenda, List<List<double>> llistaValorsSituacions, List<string> listRowDescriptions, string titolGrafic, int imageWidth, bool bTitle, bool bBorder)
            {
                // Stacked 100% bars for one question compared across rows. It uses a 150 * alt
                // left margin for row labels, 10 * alt bars in 20 * alt slots and no numbers on
                // the segments. The title band is at least 10 * alt. The legend band is 40 * alt
                // or 80 * alt and spans nearly the full width, not just the plot.
                int alt = GraphicsMaker.iIncreaseResolutionFactor;
                int width = imageWidth * alt;

                List<Color> listColores = new List<Color>();
                listColores.Add(ColorTranslator.FromHtml("#c7d9f0"));
                listColores.Add(ColorTranslator.FromHtml("#8fb5e3"));
                listColores.Add(ColorTranslator.FromHtml("#558ed4"));
                listColores.Add(ColorTranslator.FromHtml("#264569"));
                listColores.Add(ColorTranslator.FromHtml("#17375c"));

                Font fontRows = new Font(new FontFamily("Arial"), 6 * alt, FontStyle.Regular);
                Font fontTitol = new Font(new FontFamily("Arial"), 10 * alt, FontStyle.Regular);

                StringFormat drawFormatLeftVerticalCenter = new StringFormat();
                drawFormatLeftVerticalCenter.LineAlignment = StringAlignment.Center;
                drawFormatLeftVerticalCenter.Alignment = StringAlignment.Center;

                StringFormat drawFormatCenterVerticalCenter = new StringFormat();
                drawFormatCenterVerticalCenter.LineAlignment = StringAlignment.Center;
                drawFormatCenterVerticalCenter.Alignment = StringAlignment.Far;

                Brush bBgndGlobal = new SolidBrush(Color.FromArgb(255, 255, 255));
                Brush bTexto = new SolidBrush(Color.FromArgb(0, 0, 0));

                Brush bBorderGrafic = new SolidBrush(Color.FromArgb(189, 189, 189));

                double filaHeight = 10 * alt;
                double leyendaHeightMax = 20 * alt;
                // A 10 * alt top band is kept even without a title, so the gridlines and first row
                // start below the top edge; bTitle raises it to 30 * alt.
                double titoloHeight = 10 * alt;
                if (bTitle)
                {
                    titoloHeight = 30 * alt;
                }
                // Only listLeyenda[0] is measured: over 40 characters gives an 80 * alt band,
                // otherwise 40 * alt. listLeyenda must hold at least one entry.
                double leyendaHeight = (listLeyenda[0].Length > 40 ? 80 : 40) * alt;
                double linearScaleTrozo = 10 * alt;
                // Left margin of 150 * alt; row labels get 140 * alt of it, and the plot spans
                // width - 160 * alt.
                double linearaScaleAltura = 150 * alt;

                // Example at alt 3 without a title, with a short legend and three rows: 30 + 120 +
                // 3 * 60 = 330 pixels.
                int height = (int)(titoloHeight + leyendaHeight + listRowDescriptions.Count() * leyendaHeightMax);

                Bitmap b = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                using (Graphics g = Graphics.FromImage(b))
                {
                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(231, 231, 231)))
                    {
                        if (bBorder)
                        {
                            g.FillRectangle(bBorderGrafic, new Rectangle(0, 0, width, height));
                            g.FillRectangle(bBgndGlobal, new Rectangle(alt, alt, width - (2 * alt), height - (2 * alt)));
                        }
                        else
                        {
                            // Without bBorder the whole image is filled with the grey border brush
                            // and no white fill follows, so the chart sits on grey; the legend
                            // slots are whitened below.
                            g.FillRectangle(bBorderGrafic, new Rectangle(0, 0, width, height));
                        }

                        Pen penGraffic = new Pen(Color.FromArgb(189, 189, 189));
                        int scaleSteps = 5;
                        for (float i = 0; i <= scaleSteps; i++)
                        {
                            // At width 1800 the plot is 1320 pixels, and the gridlines fall at
                            // 450, 714, 978, 1242, 1506 and 1770.
                            int start = (int)linearaScaleAltura + (int)i * (width - ((int)linearScaleTrozo + (int)linearaScaleAltura)) / (int)scaleSteps;
                            int bottom = (int)titoloHeight;
                            int end = start;
                            // Gridlines end exactly at the top of the legend band, where the scale
                            // labels start.
                            int top = height - (int)leyendaHeight;
                            g.DrawLine(penGraffic, start, bottom, end, top);

                            float labelWidth = start - start / 2;
                            // Scale labels sit in the first 10 * alt of the legend band, centred
                            // on their gridlines as in createGraphic_Bar100.
                            float labelTop = (float)(height - leyendaHeight + (0 * alt));
                            float labelHeight = start;
                            float labelBottom = 10 * alt; // separación de la última línea de medida
                            RectangleF percentLabel = new RectangleF(labelWidth, labelTop, labelHeight, labelBottom);
                            g.DrawString((i / scaleSteps * 100) + "%", fontRows, bTexto, percentLabel, drawFormatLeftVerticalCenter);
                        }
                        if (bTitle)
                        {
                            RectangleF rectTitol = new RectangleF(0, 0, width, 40 * alt);
                            g.DrawString(titolGrafic, fontTitol, bTexto, rectTitol, drawFormatLeftVerticalCenter);
                        }
                        for (int x = 0; x < llistaValorsSituacions.Count(); x++)
                        {
                            float left = 0;
                            float top = (float)titoloHeight + (float)((height - (titoloHeight + leyendaHeight)) / llistaValorsSituacions.Count()) * x;
                            float rectHeight = (float)linearaScaleAltura - 10 * alt;
                            float rectWidth = (float)(height - (titoloHeight + leyendaHeight)) / llistaValorsSituacions.Count();
                            RectangleF nameLabel = new RectangleF(left, top, rectHeight, rectWidth);

                            if (listRowDescriptions != null && listRowDescriptions.Count() > x)
                            {
                                g.DrawString(listRowDescriptions.ElementAt(x), fontRows, bTexto, nameLabel, drawFormatCenterVerticalCenter);
                            }

                            float start = (float)linearaScaleAltura;
                            for (int j = 0; j < llistaValorsSituacions.ElementAt(x).Count(); j++)
                            {
                                Brush cAreaGrafic = new SolidBrush(listColores.ElementAt(j % listColores.Count));
                                if (j > 0)
                                {
                                    // Segments stack as in the other 100% renderers; no percentage
                                    // is printed on them.
                                    start = start + (float)(llistaValorsSituacions.ElementAt(x).ElementAt(j - 1) * (width - (linearScaleTrozo + linearaScaleAltura)) / 100);
                                }

                                float barTop = (float)(titoloHeight + ((leyendaHeightMax * x) + ((leyendaHeightMax - filaHeight) / 2)));
                                float barWidth = (float)((llistaValorsSituacions.ElementAt(x).ElementAt(j)) * (width - (linearScaleTrozo + linearaScaleAltura)) / 100);
                                float barHeight = (float)filaHeight;
                                RectangleF barData = new RectangleF(start, barTop, barWidth, barHeight);

                                g.FillRectangle(cAreaGrafic, barData);
                            }
                        }
                    }
                    if (listLeyenda != null)
                    {
                        // This legend starts linearScaleTrozo from the left edge rather than at
                        // the plot, and its slots share width - 2 * linearScaleTrozo.
                        int posLegend = (int)linearScaleTrozo;
                        int i = 0;
                        int j = 0;
                        while (i < listLeyenda.Count())
                        {
                            Brush cAreaGraffic = new SolidBrush(listColores.ElementAt(i % listColores.Count));

                            bool bColorSquare = j % 2 == 0;
                            int labelLeft; int labelWidth;

                            // The legend area starts 10 * alt into the band, just below the scale
                            // labels. It is 28 * alt tall when the first entry is short and 48 *
                            // alt when it is long.
                            int leyendaTop = height - (int)leyendaHeight + 10 * alt;
                            int leyendaHeightNew = (listLeyenda[0].Length > 40 ? 48 : 28) * alt;

                            if (bColorSquare)
                            {
                                labelLeft = posLegend;
                                // With five answers at width 1800, the shared span is 1740. Square
                                // slots are (int)(1740 / 6 / 4) = 72 pixels and text slots
                                // (int)(348 - 72.5) = 275 pixels.
                                labelWidth = (int)((width - (linearScaleTrozo + linearScaleTrozo)) / (listLeyenda.Count() + 1) / 4);
                                posLegend = posLegend + labelWidth;
                            }
                            else
                            {
                                labelLeft = posLegend;
                                labelWidth = (int)((width - (linearScaleTrozo + linearScaleTrozo)) / listLeyenda.Count() - (width - (linearScaleTrozo + linearScaleTrozo)) / (listLeyenda.Count() + 1) / 4);
                                posLegend = posLegend + labelWidth;
                            }

                            RectangleF leyendaTxt = new RectangleF(labelLeft, leyendaTop, labelWidth, leyendaHeightNew);
                            // Each slot, square or text, is first filled white, giving the legend
                            // a white background even when the chart background is grey.
                            g.FillRectangle(bBgndGlobal, leyendaTxt);

                            if (!bColorSquare)
                            {
                                g.DrawString(listLeyenda.ElementAt(i), fontRows, bTexto, leyendaTxt, drawFormatLeftVerticalCenter); // 48
                                i++;
                            }
                            else
                            {
                                int boxSize = 10*alt;
                                // leyendaHeight is 40 * alt or 80 * alt, so its half is a whole
                                // number and the middle term is zero; the square sits boxSize
                                // below leyendaTop.
                                int boxTop = leyendaTop + (int)(leyendaHeight / 2 - (int)(leyendaHeight / 2)) + boxSize;
                                RectangleF leyendaCaixa = new RectangleF(labelLeft, boxTop, boxSize, boxSize);
                                g.FillRectangle(cAreaGraffic, leyendaCaixa);
                            }
                            j++;
                        }
                    }
                    return b;
                }
            }
            #endregion
        }
    }
}
