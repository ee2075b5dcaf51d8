using System.Collections.Generic;

namespace Welronia.Fpsico.Models
{
    /// <summary>
    /// The exported answers of a study, one row each, as the spreadsheet export takes them.
    /// </summary>
    public class ExportToXlsDataModelWrapper : List<ExportToXlsDataModel>
    {
        public ExportToXlsDataModelWrapper(short languageId, int studyId) : base(ExportToXlsDataModel.Get_ExportData(languageId, studyId)) { }
    }
}
