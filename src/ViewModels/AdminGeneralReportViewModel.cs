/*
 * Drives the general report screen for one study. OnNavigatedTo loads the study, builds one filter
 * per variable question in Parameters, and loads rInfo, a ReportInfoAgrupado, from both. For
 * report type 0, changing the type or applying a filter answer rebuilds rInfo and redraws the main
 * factors chart. GetMainImage caches that chart by a key of the applied answers. PDF export asks
 * for a path and runs a GeneralReportToPdf or ComparativeReportToPdf generator on a worker thread
 * with the study, filters and rInfo.
 */
using Welronia.Fpsico.Data;
using Welronia.Fpsico.Helpers;
using static Welronia.Fpsico.Helpers.ReportClasses;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using WPFSetup.Util;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System.Windows.Interop;
using System.Threading.Tasks;

namespace Welronia.Fpsico.ViewModels
{
    public class AdminGeneralReportParam : BindableBase
    {
        public int QuestionId { get; set; }
        public string Text { get; set; }
        public ObservableCollection<AdminGeneralReportParamAnswer> ParamAnswers { get; }
        private int _selectedAnswerId;
        public int SelectedAnswerId
        {
            get { return this._selectedAnswerId; }
            set { this.SetProperty(ref this._selectedAnswerId, value); }
        }
        private int _selectedParamAnswerId;
        public int SelectedParamAnswerId
        {
            get { return this._selectedParamAnswerId; }
            set { this.SetProperty(ref this._selectedParamAnswerId, value); }
        }
        /// <summary>
        /// Set by ResetParameters; the only filter turned off is the analysis unit question when
        /// the type is not 0.
        /// </summary>
        private bool _isEnabled;
        public bool IsEnabled
        {
            get { return this._isEnabled; }
            set { this.SetProperty(ref this._isEnabled, value); }
        }
        public AdminGeneralReportParam()
        {
            this.ParamAnswers = new ObservableCollection<AdminGeneralReportParamAnswer>();
        }
    }

    public class AdminGeneralReportViewModel : BindableBase, INavigationAware, IProgressProperties
    {
        private readonly RegionManager _regionManager;

        /// <summary>
        /// Report data for the study and filters, null until OnNavigatedTo sets it; RunReport
        /// replaces it, and GetMainImage and the PDF generators read it.
        /// </summary>
        private ReportInfoAgrupado rInfo;

        #region IProgressProperties
        private bool _showProgress;
        private bool _isIndeterminated;
        private int _startingValue;
        private int _endValue;
        private string _progressMessage;
        #endregion IProgressProperties

        public ResourceDictionary ResourceDictionary { get; set; }
        public DelegateCommand BackCommand { get; set; }
        public DelegateCommand<object> ExportPdfCommand { get; set; }
        public DelegateCommand<object> ExportExcelCommand { get; set; }

        public Study Study { get; set; }
        public ObservableCollection<AdminGeneralReportParam> Parameters { get; }
        public List<AdminGeneralReportReportType> ReportTypes { get; }
        private int _selectedReportType;
        /// <summary>
        /// SetProperty runs first so ResetParameters and RunReport see the new type through
        /// ReportTypeIsGrouped, which is raised by hand because it is computed from this field.
        /// Every switch clears all filters to 0; only type 0 then rebuilds the report.
        /// </summary>
        public int SelectedReportType {
            get { return _selectedReportType; }
            set
            {
                this.SetProperty(ref this._selectedReportType, value);
                RaisePropertyChanged("ReportTypeIsGrouped");
                ResetParameters(true);
                RunReport();
            }
        }
        public bool ReportTypeIsGrouped { get { return this._selectedReportType == 0; } }

        private int _selectedAnalysisUnitId;
        /// <summary>
        /// Holds the QuestionId of the analysis unit, 0 when none. A change resets just that
        /// question's filter, keeping the others' picks, and runs no report.
        /// </summary>
        public int SelectedAnalysisUnitId {
            get { return this._selectedAnalysisUnitId; }
            set { this.SetProperty(ref this._selectedAnalysisUnitId, value); ResetParameters(false); }
        }

        string _old_HashParameters;
        ImageSource _MainImage;

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Builds a cache key from each parameter's SelectedAnswerId in collection order, each
        /// followed by a comma, so ids 1 and 23 give "1,23," and 12 and 3 give "12,3,".
        /// </summary>
        string GetHashParameters(ObservableCollection<AdminGeneralReportParam> Parameters)
        {
            var key = "";
            foreach (var p in Parameters)
            {
                key += p.SelectedAnswerId + ",";
            }
            return key;
        }
        /// <summary>
        /// The getter reuses the cached chart while the applied answers are unchanged; otherwise it
        /// redraws from rInfo with every factor in the database and, only on that path, refreshes
        /// Poblacion and the response counts. The setter ignores null and raises change notice, so
        /// bound views read the getter again.
        /// </summary>
        public ImageSource GetMainImage
        {
            get
            {
                // A hit needs both a cached image and an equal key; e.g. a stored "0,0," against a
                // current "0,7," draws again.
                if (_MainImage != null)
                    if (_old_HashParameters == GetHashParameters(Parameters))
                        return this._MainImage;
                _old_HashParameters = GetHashParameters(Parameters);

                List<Factor> factors = App.Current.DB.Factors.ToList();

                using var image = GraphicsMaker.Agrupado.GetMainFactorsImage(Study, App.Current.CurrentLanguage, 495, rInfo, factors, false, false);

                this._MainImage = ToImageSource(image);

                // Read from the study row; the Poblacion setter skips null, so a study with no
                // population keeps the value shown before.
                Poblacion = App.Current.DB.Studies.Where(x => x.StudyId == Study.StudyId).Select(x => x.Population).SingleOrDefault();
                // E.g. 40 surveys in rInfo.SurveyList and 5 uncompleted give RespTotal 45,
                // RespAplicacion 40 and EstudiosIncomp 5.
                this.RespTotal = rInfo.SurveyList.Count() + rInfo.StudyUncompleteSurveys;
                this.RespAplicacion = rInfo.SurveyList.Count();
                EstudiosIncomp = rInfo.StudyUncompleteSurveys;
                return this._MainImage;
            }
            set
            {
                if (value == null)
                    return;
                this._MainImage = value;
                this.RaisePropertyChanged("GetMainImage");
            }
        }
        private int? _Poblacion;
        public int? Poblacion
        {
            get { return _Poblacion; }
            set
            {
                if (value == null)
                    return;
                _Poblacion = value;
                RaisePropertyChanged("Poblacion");
            }



        }
        private int _RespTotal;
        public int RespTotal
        {
            get { return this._RespTotal; }
            set { this._RespTotal = value; this.RaisePropertyChanged("RespTotal"); }
        }
        /// <summary>
        /// RespManuales here and the two EnBlanco counts below are plain properties with no change
        /// notice, and nothing in this class sets them.
        /// </summary>
        public int RespManuales { get; set; }
        private int _RespAplicacion;
        public int RespAplicacion
        {
            get { return this._RespAplicacion; }
            set { this._RespAplicacion = value; this.RaisePropertyChanged("RespAplicacion"); }
        }
        private int _EstudiosIncomp;
        public int EstudiosIncomp
        {
            get { return this._EstudiosIncomp; }
            set { this._EstudiosIncomp = value; this.RaisePropertyChanged("EstudiosIncomp"); }
        }
        public int VariablesEnBlanco { get; set; }
        public int FijasEnBlanco { get; set; }

        #region IProgressProperties Members
        public bool ShowProgress
        {
            get { return this._showProgress; }
            set { this.SetProperty(ref this._showProgress, value); }
        }
        public bool IsIndeterminated
        {
            get { return this._isIndeterminated; }
            set { this.SetProperty(ref this._isIndeterminated, value); }
        }
        public int StartingValue
        {
            get { return this._startingValue; }
            set { this.SetProperty(ref this._startingValue, value); }
        }
        public int EndValue
        {
            get { return this._endValue; }
            set { this.SetProperty(ref this._endValue, value); }
        }
        public string ProgressMessage
        {
            get { return this._progressMessage; }
            set { this.SetProperty(ref this._progressMessage, value); }
        }
        #endregion IProgressProperties Members
        
        /// <summary>
        /// Sets up commands, the empty filter list, the resource dictionary for the current
        /// language, whose entries GetReport reads, and the two report types; the study, filters
        /// and rInfo wait for OnNavigatedTo.
        /// </summary>
        public AdminGeneralReportViewModel(RegionManager regionManager)
        {
            this._regionManager = regionManager;
            this.BackCommand = new DelegateCommand(this.ExecuteBackCommand);

            this.ExportPdfCommand = new DelegateCommand<object>(this.ExecuteExportPdfCommand);
            this.ExportExcelCommand = new DelegateCommand<object>(this.ExecuteExportExcelCommand);

            this.Parameters = new ObservableCollection<AdminGeneralReportParam>();

            this.ResourceDictionary = new ResourceDictionary();
            this.ResourceDictionary.Source = App.GetLanguageUri(App.Current.CurrentLanguage.Code);

            // The ids are the values of SelectedReportType: 0 is the type ReportTypeIsGrouped
            // tests and the only one with live charts; 1 needs an analysis unit before export.
            this.ReportTypes = new List<AdminGeneralReportReportType>
            {
                new AdminGeneralReportReportType() { Id = 0, Name = "Agrupado" },
                new AdminGeneralReportReportType() { Id = 1, Name = "Comparativo" },
            };
        }

        private void ExecuteBackCommand()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                this._regionManager.RequestNavigate("ContentRegion", "AdminList");
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// If the list pick already equals the applied answer it returns without work; otherwise it
        /// applies it and reruns the report under a wait cursor that the finally always clears.
        /// RunReport does nothing unless the type is 0, so for type 1 the pick is only stored for
        /// export.
        /// </summary>
        public void ExecuteChangeReportParamCommand(AdminGeneralReportParam param)
        {
            if (param.SelectedAnswerId == param.SelectedParamAnswerId)
                return;
            param.SelectedAnswerId = param.SelectedParamAnswerId;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                RunReport();
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Checks its inputs, maps the report type to a title and the resource key of the file name
        /// pattern, and hands a save dialog to GetReport, which shows it before its first await.
        /// </summary>
        private async void ExecuteExportPdfCommand(object param)
        {
            // Report text uses the language whose Code is "es-ES"; First throws if no such row
            // exists.
            int languageId = App.Current.DB.Languages.First(x => x.Code == "es-ES").LanguageId;
            if (languageId == 0)
            {
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                MessageBox.Show((string)Application.Current.FindResource("AnyLanguageSelected"), (string)Application.Current.FindResource("MBoxTitleStudyToPDF"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // A comparative report needs an analysis unit; 0 means none was chosen.
            if (SelectedReportType == 1 && this._selectedAnalysisUnitId == 0)
            {
                MessageBoxHelper.PrepToCenterMessageBoxOnForm(App.Current.MainWindow);
                MessageBox.Show((string)Application.Current.FindResource("AnyUnitSelected"), (string)Application.Current.FindResource("MBoxTitleStudyToPDF"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string sTitle = "";
            string sReportPdf = "";
            using (var dialog = new System.Windows.Forms.SaveFileDialog())
            {
                switch (SelectedReportType)
                {
                    case 0: sTitle = "Informe Agrupado"; sReportPdf = "PdfReportAgrupado"; break;
                    case 1: sTitle = "Informe Comparativo"; sReportPdf = "PdfReportComparativo"; break;
                }
                GetReport(languageId, sTitle, sReportPdf, dialog, SelectedReportType);
            }
        }

        /// <summary>
        /// The file name is the resource at sReportPdf used as a format string with the study name
        /// as {0}, plus ".pdf"; the dialog opens in the Personal folder and lists only PDF files.
        /// On OK it picks the generator by type and, for type 1, reads the unit question's literal
        /// in languageId as sUaName.
        /// </summary>
        private async Task GetReport(int languageId, string sTitle, string sReportPdf, System.Windows.Forms.SaveFileDialog dialog, int reportType)
        {
            string sFileName = string.Format((string)ResourceDictionary[sReportPdf], Study.Name);
            dialog.FileName = sFileName + ".pdf";
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dialog.Filter = "PDF (*.pdf)|*.pdf";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                FPSICOReport reportToPdf = null;
                string sUaName = "";
                if (reportType == 0)
                {
                    reportToPdf = new GeneralReportToPdf(this);
                }
                if (reportType == 1)
                {
                    reportToPdf = new ComparativeReportToPdf(this);
                    sUaName = App.Current.DB.Literals.Where(x => x.QuestionId == this._selectedAnalysisUnitId && x.LanguageId == languageId).SingleOrDefault().LiteralText;
                }

                try
                {
                    // The generator receives the chosen path without its extension, e.g.
                    // dir\Report.pdf becomes dir\Report, and runs on a worker thread so the window
                    // stays responsive.
                    await Task.Run(() => reportToPdf.Generate(this.Study,
                                          Path.GetDirectoryName(dialog.FileName) + "\\" + Path.GetFileNameWithoutExtension(dialog.FileName),
                                          languageId, this.Parameters, rInfo, sUaName, this.SelectedAnalysisUnitId));

                    MessageBox.Show((string)ResourceDictionary["MensajeReportGuardado"],
                    sTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception)
                {
                    // The generator has already shown its error message; the failure only skips
                    // the success message.
                }

                // Reached after success or any caught exception, so the wait cursor is cleared
                // whenever the dialog was accepted.
                Mouse.OverrideCursor = null;
            }

        }

        private void ExecuteExportExcelCommand(object param)
        {
        }

        /// <summary>
        /// Needs an int StudyId parameter; without it nothing loads. LoadParameters runs first so
        /// rInfo is loaded with every filter present and at answer 0.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext != null && navigationContext.Parameters["StudyId"] != null)
            {
                var studyId = (int)navigationContext.Parameters["StudyId"];

                this.Study = App.Current.DB.Studies.FirstOrDefault(x => x.StudyId == studyId);

                LoadParameters();
                rInfo = new ReportInfoAgrupado();
                rInfo.Load(this.Study, Parameters);
            }
        }
        /// <summary>
        /// Returning false makes Prism create a new view for every navigation here instead of
        /// reusing this one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return false;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private void LoadParameters()
        {
            int languageId = App.Current.DB.Languages.First(x => x.Code == "es-ES").LanguageId;
            foreach (var question in this.Study.Questions.Where(x => x.IsVariable).OrderBy(x => x.Order))
            {
                var p = new AdminGeneralReportParam()
                {
                    QuestionId = question.QuestionId,
                    Text = question.Literals.First(x => x.LanguageId == languageId).LiteralText,
                    IsEnabled = true,
                };
                p.ParamAnswers.Add(new AdminGeneralReportParamAnswer() { AnswerId = 0, Text = "(Todos)" });
                foreach (var answer in question.Answers)
                {
                    p.ParamAnswers.Add(new AdminGeneralReportParamAnswer() { AnswerId = answer.AnswerId, Text = answer.Literals.First(x => x.LanguageId == languageId).LiteralText });
                }

                this.Parameters.Add(p);
            }
        }

        /// <summary>
        /// With resetAll every filter returns to 0; otherwise only the unit's filter does. E.g.
        /// type 1 with unit 12: filter 12 is disabled and cleared, others stay enabled with their
        /// picks. Both ids are cleared so list and applied value agree.
        /// </summary>
        private void ResetParameters(bool resetAll)
        {
            foreach (var param in this.Parameters)
            {
                param.IsEnabled = this.ReportTypeIsGrouped || param.QuestionId != this.SelectedAnalysisUnitId;

                if (resetAll || param.QuestionId == this.SelectedAnalysisUnitId)
                {
                    param.SelectedAnswerId = 0;
                    param.SelectedParamAnswerId = 0;
                }
            }
        }

        /// <summary>
        /// Only for type 0: rebuilds rInfo from the current filters, draws the chart and stores it
        /// through the GetMainImage setter. That setter leaves the cache key alone, so after a
        /// filter change the getter's next read draws once more and refreshes the counts.
        /// </summary>
        private void RunReport()
        {
            if (!ReportTypeIsGrouped) { return; }

            this.rInfo = new ReportInfoAgrupado();
            this.rInfo.Load(this.Study, this.Parameters);

            List<Factor> factors = App.Current.DB.Factors.ToList();

            using var mainFactors = GraphicsMaker.Agrupado.GetMainFactorsImage(Study, App.Current.CurrentLanguage, 495, rInfo, factors, false, false);
            GetMainImage = ToImageSource(mainFactors);
        }

        /// <summary>
        /// The bitmap is resized to the GDI image's own width and height, so the WPF source keeps
        /// the pixel size that GraphicsMaker drew. The WPF source is a copy, so the GDI bitmap
        /// handle is deleted once it is made.
        /// </summary>
        private static ImageSource ToImageSource(System.Drawing.Bitmap bitmap)
        {
            IntPtr hBitmap = bitmap.GetHbitmap();
            ImageSource source = Imaging.CreateBitmapSourceFromHBitmap(
                hBitmap,
                IntPtr.Zero, Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(bitmap.Width, bitmap.Height));
            DeleteObject(hBitmap);
            return source;
        }
    }
}
