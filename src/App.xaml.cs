/*
 * Starts the application. It merges the Spanish resource dictionary into the application resources
 * and runs the two JetUtilities calls on fpsico.mdb and template.mdb. It then reads the provider,
 * builds the data context and picks the es-ES language from it. Last, it registers the views in a
 * Unity container and resolves and shows the main window. Each view is registered as object under
 * its own type name, so a navigation by that name, such as "AdminList", resolves a new view each
 * time. RegionManager is kept as one instance shared by every view model that takes it.
 */
using System;
using System.Linq;
using System.Windows;
using Prism.Regions;
using Unity;
using Welronia.Fpsico.Data;
using Welronia.Fpsico.Helpers;
using Welronia.Fpsico.Views;

namespace Welronia.Fpsico
{
    /// <summary>
    /// Builds the container and the region manager, registers the views under the names the code
    /// navigates to, loads the Spanish texts and the database, and shows the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Hides Application.Current with the same object cast to App, so callers reach DB and
        /// CurrentLanguage without a cast.
        /// </summary>
        public static new App Current => (App)Application.Current;

        /// <summary>
        /// The data context that the view models query and save through. RefreshDataContext
        /// replaces it, so a reference taken before then still points to the old one.
        /// </summary>
        public FpsicoModel DB { get; private set; }

        public Language CurrentLanguage { get; set; }

        public Constants.FpsicoDbProviders CurrentProvider { get; private set; }

        /// <summary>
        /// Pack URI of a compiled dictionary named by the language code; "es-ES" gives
        /// Resources/es-ES.xaml of the application assembly.
        /// </summary>
        public static Uri GetLanguageUri(string languageCode)
        {
            return new Uri($"pack://application:,,,/Resources/{languageCode}.xaml");
        }

        public void RefreshDataContext()
        {
            DB = new FpsicoModel();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Merged before any view exists, so the FindResource lookups of the view models, such
            // as RequiredField, find the Spanish texts.
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = GetLanguageUri("es-ES") });

            // Both calls return before the provider is read and the data context is built.
            JetUtilities.CreateJetDatabase("fpsico.mdb", @"Database\schema.sql", @"Database\data.sql");
            JetUtilities.CreateJetDatabase("template.mdb", @"Database\schema.sql");

            CurrentProvider = Constants.GetFpsicoDbProvider();
            RefreshDataContext();
            // First throws if no language has the code es-ES, and startup stops there.
            CurrentLanguage = DB.Languages.First(x => x.Code == "es-ES");

            var container = new UnityContainer();
            container.RegisterSingleton<RegionManager>();
            container.RegisterType<object, UserHome>(nameof(UserHome));
            container.RegisterType<object, UserDisclaimer>(nameof(UserDisclaimer));
            container.RegisterType<object, UserLogin>(nameof(UserLogin));
            container.RegisterType<object, UserQuestions>(nameof(UserQuestions));
            container.RegisterType<object, UserThanks>(nameof(UserThanks));
            container.RegisterType<object, AdminList>(nameof(AdminList));
            container.RegisterType<object, AdminPassword>(nameof(AdminPassword));
            container.RegisterType<object, AdminStudyDetail>(nameof(AdminStudyDetail));
            container.RegisterType<object, AdminManualAnswers>(nameof(AdminManualAnswers));
            container.RegisterType<object, AdminPdfReport>(nameof(AdminPdfReport));
            container.RegisterType<object, AdminGeneralReport>(nameof(AdminGeneralReport));
            container.RegisterType<object, Export>(nameof(Export));
            container.RegisterType<object, Import>(nameof(Import));

            // Resolved through the container so that its constructor can take registered types.
            // MainWindow is set before Show, and the view models centre message boxes on it.
            MainWindow = container.Resolve<MainWindow>();
            MainWindow.Show();
        }
    }
}
