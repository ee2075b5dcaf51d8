using System.Collections.Generic;
using System.Drawing;
using Welronia.Fpsico.Helpers;
using Xunit;

namespace Welronia.Fpsico.Tests
{
    /// <summary>
    /// The comparative report charts drawn from the data they are given.
    /// </summary>
    public class GraphicsMakerTests
    {
        private static void AssertColour(string expected, Bitmap image, int x, int y)
        {
            Assert.Equal(ColorTranslator.FromHtml(expected).ToArgb(), image.GetPixel(x, y).ToArgb());
        }

        [Fact]
        public void HorizontalBarsAreScaledToAHundredPercentAndColouredByTheirSign()
        {
            var bars = new List<GraphicsMaker.ListBar2> { new GraphicsMaker.ListBar2("AU", 100, "green"), new GraphicsMaker.ListBar2("CT", 50, "red") };

            using (var image = GraphicsMaker.Comparativo.createGraphic_HrzBar2(bars, "Unidad", 200, true, true))
            {
                // Three times the width asked for; title, scale and one 60 pixel row a bar.
                Assert.Equal(new Size(600, 75 + 60 + 2 * 60), image.Size);
                // The plot runs from x 90 to 525: 100 fills it, 50 stops at its middle.
                AssertColour("#00b04f", image, 480, 95);
                AssertColour("#ff0000", image, 120, 155);
                AssertColour("#ffffff", image, 450, 165);
            }
        }

        [Fact]
        public void QuestionDetailStacksEachRowsPercentagesInLegendColours()
        {
            var values = new List<List<double>> { new List<double> { 25, 75 }, new List<double> { 100, 0 } };

            using (var image = GraphicsMaker.Comparativo.GetComparativeQuestionDetailImage(new List<string> { "Sí", "No" }, values, new List<string> { "Oficina", "Taller" }, "", 410, false, true))
            {
                int alt = GraphicsMaker.iIncreaseResolutionFactor;
                Assert.Equal(new Size(410 * alt, 90 * alt), image.Size);
                // The bars run from 150 to 400 (times alt), one 20 high band a row.
                AssertColour("#c7d9f0", image, 160 * alt, 20 * alt);
                AssertColour("#8fb5e3", image, 320 * alt, 20 * alt);
                AssertColour("#c7d9f0", image, 390 * alt, 40 * alt);
                AssertColour("#ffffff", image, 405 * alt, 40 * alt);
            }
        }
    }
}
