/*
 * Shows the manifest file path kept in the shared module Settings and lets the user pick another
 * through the shell's file dialog. HomeNewViewModel checks this path when it is constructed.
 */
using IxmeDex.Culture;

namespace IxmeDex.ViewModels
{
    public class HomeOptionsViewModel : ViewModel, IHomeViewModel
    {
        private RelayCommand setManifestCommand;
        private bool isVisible;

        public string ManifestFile
        {
            get { return Module.Settings.ManifestFile; }
            set
            {
                Module.Settings.ManifestFile = value;
                OnPropertyChanged("ManifestFile");
            }
        }

        #region Commands

        public RelayCommand SetManifestCommand
        {
            get
            {
                return setManifestCommand ??
                  (setManifestCommand = new RelayCommand(p =>
                  {
                      // The dialog starts from the current manifest path; an empty result means
                      // the user cancelled and the setting is left unchanged.
                      string fn = Module.Settings.ManifestFile;
                      string path = Module.Shell.DialogService.GetFile(fn, string.Format(Strings.ManifestFileTemplate, Module.MANIFEST_FILE_TEMPLATE), "");
                      if (string.IsNullOrEmpty(path)) return;

                      // Assigned through the property, so the setting is updated and the view is
                      // notified.
                      ManifestFile = path;
                  }));
            }
        }

        #endregion

        public string Title
        {
            get { return Strings.ProjectSettingsTitleWindow; }
        }

        public HomeMode Mode
        {
            get { return HomeMode.Options; }
        }

        public bool Visible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                OnPropertyChanged("Visible");
            }
        }

        public bool Enable
        {
            get { return isEnable; }
            set
            {
                isEnable = value;
                OnPropertyChanged("Enable");
            }
        }
        public bool isEnable = true;
    }
}
