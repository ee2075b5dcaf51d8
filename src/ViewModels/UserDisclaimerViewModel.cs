/*
 * Backs the disclaimer view with a single back command. The command steps back through the content
 * region's navigation journal, or navigates to UserHome when the journal has no earlier entry.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace Welronia.Fpsico.ViewModels
{
    public class UserDisclaimerViewModel : BindableBase
    {
        private readonly RegionManager _regionManager;

        const string _defaultRegionName = "ContentRegion";

        public UserDisclaimerViewModel(RegionManager regionManager)
        {
            _regionManager = regionManager;
            BackCommand = new DelegateCommand(ExecuteBackCommand);
        }

        public DelegateCommand BackCommand { get; set; }

        private void ExecuteBackCommand()
        {
            //El goback no funciona con la vista vacía
            var region = _regionManager.Regions[_defaultRegionName];
            if (region.NavigationService.Journal.CanGoBack)
                region.NavigationService.Journal.GoBack();
            else
                region.RequestNavigate("UserHome");
        }
    }
}
