/*
 * Writes the questionnaire of one study to a PDF file that the user picks. OnNavigatedTo reads the
 * study by the StudyId parameter, lists its languages and selects the first. Generate asks for a
 * path in a save dialog, offering Cuestionario_ plus the study id in the Personal folder. It
 * passes the study id, the path and the selected language id to StudyToPdf. Back returns to the
 * study list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Welronia.Fpsico.Data;
using Welronia.Fpsico.Helpers;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace Welronia.Fpsico.ViewModels
{
    /// <summary>
    /// Prints the questionnaire of a study to a PDF file, in one of the study's languages.
    /// </summary>
    public class AdminPdfReportViewModel : BindableBase, INavigationAware
    {
        private readonly RegionManager _regionManager;

        public AdminPdfReportViewModel(RegionManager regionManager)
        {
            _regionManager = regionManager;

            GenerateCommand = new DelegateCommand(ExecuteGenerateCommand);
            BackCommand = new DelegateCommand(ExecuteBackCommand);
        }

        public DelegateCommand GenerateCommand { get; }
        public DelegateCommand BackCommand { get; }

        public Study Study { get; private set; }
        public List<Language> Languages { get; private set; }
        public Language SelectedLanguage { get; set; }

        private void ExecuteGenerateCommand()
        {
            // A Windows Forms dialog, disposed by the using block. Cancelling it writes nothing.
            using (var dialog = new System.Windows.Forms.SaveFileDialog() { FileName = $"Cuestionario_{Study.StudyId}", InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal), Filter = (string)Application.Current.FindResource("PdfFormat") })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        // The wait cursor covers only the generation, after the dialog has closed,
                        // and finally restores it even if generation throws.
                        Mouse.OverrideCursor = Cursors.Wait;
                        new StudyToPdf().Generate(Study.StudyId, dialog.FileName, SelectedLanguage.LanguageId);
                    }
                    finally { Mouse.OverrideCursor = null; }
                }
            }
        }

        private void ExecuteBackCommand()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _regionManager.RequestNavigate("ContentRegion", "AdminList");
            }
            finally { Mouse.OverrideCursor = null; }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            int studyId = (int)navigationContext.Parameters["StudyId"];
            Study = App.Current.DB.Studies.First(x => x.StudyId == studyId);
            Languages = Study.Languages.ToList();
            // FirstOrDefault leaves SelectedLanguage null for a study with no languages.
            SelectedLanguage = Languages.FirstOrDefault();
            // An empty property name tells bindings that every property changed, so Study,
            // Languages and SelectedLanguage refresh together.
            RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// False gives each navigation a new view and view model.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => false;

        public void OnNavigatedFrom(NavigationContext navigationContext) { }
    }
}
