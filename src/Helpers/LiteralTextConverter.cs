using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Welronia.Fpsico.Data;

namespace Welronia.Fpsico.Helpers
{
    /// <summary>
    /// Shows the text of a question or answer in a language: the values are its Literals and the
    /// Language.
    /// </summary>
    public class LiteralTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var language = values[1] as Language;
            return (values[0] as IEnumerable<Literal>)?.FirstOrDefault(x => x.LanguageId == language?.LanguageId)?.LiteralText;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
