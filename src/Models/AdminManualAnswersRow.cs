/*
 * Holds one row of the answer grid as an observable list of cells; the list starts empty and
 * AdminManualAnswersModel.LoadStudy fills it.
 */
using System.Collections.ObjectModel;
using Prism.Mvvm;

namespace Welronia.Fpsico.Models
{
    public class AdminManualAnswersRow: BindableBase
    {
        private ObservableCollection<AdminManualAnswersCell> _cells;

        public ObservableCollection<AdminManualAnswersCell> Cells
        {
            get { return _cells; }
            set { SetProperty(ref _cells, value); }
        }

        public AdminManualAnswersRow()
        {
            Cells = new ObservableCollection<AdminManualAnswersCell>();
        }
    }
}
