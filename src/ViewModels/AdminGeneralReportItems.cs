/*
 * Plain Prism bindable holders: a report type as an id and a name, and one selectable answer as an
 * id and its text.
 */
using Welronia.Fpsico.Helpers;
using Welronia.Fpsico.Models;
using Prism.Mvvm;

namespace Welronia.Fpsico.ViewModels
{
    public class AdminGeneralReportReportType : BindableBase
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
    public class AdminGeneralReportParamAnswer : BindableBase
    {
        public int AnswerId { get; set; }
        public string Text { get; set; }
    }

}
