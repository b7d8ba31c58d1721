/*
 * Drives the "open project" page: it lists the files on the recent-files list, opens one or
 * several of them, browses for others, and removes entries from the list. The list is rebuilt from
 * Module.Settings.OpenLastFiles each time the page becomes visible, and recent entries whose file
 * is reported missing are dropped and the settings are saved. A multiple selection reaches this
 * class through SelectedFiles from the view, while a single selection comes only through
 * SelectedFile. Opening works through Module.FileOpen and Module.Shell.LoadModule, and errors are
 * shown through the dialog service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using IxmeDex.Files;
using IxmeDex.Culture;
using IxmeDex.Core;

namespace IxmeDex.ViewModels
{
    public class HomeOpenViewModel : ViewModel, IHomeViewModel
    {
        private readonly IDialogService dialogService;

        private FileViewModel selectedFile;
        private RelayCommand browseCommand;
        private RelayCommand openCommand;
        private RelayCommand deleteLinkCommand;
        private bool isVisible;

        public ObservableCollection<FileViewModel> Files { get; } = new ObservableCollection<FileViewModel>();
        /// <summary>
        /// Filled only when the view reports more than one selected item; with a single selection
        /// it stays empty and SelectedFile is used.
        /// </summary>
        private List<FileViewModel> selectedFiles = new List<FileViewModel>();
        public bool isEnable = true;

        public HomeOpenViewModel(IDialogService dialogService)
        {
            this.dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        }

        /// <summary>
        /// Uses an index loop because entries can be removed during the walk. An entry whose
        /// storage type is not recognized, whose Open returns null, or that throws any other
        /// exception stays in the settings but is not shown.
        /// </summary>
        void UpdateFiles()
        {
            Files.Clear();
            int index = 0;
            while (index < Module.Settings.OpenLastFiles.Count)
            {
                string f = Module.Settings.OpenLastFiles[index];
                var sp = TypeStoragePresentation.GetStoragePresentation(f);
                if (sp != null)
                    try
                    {
                        using (JsonStorage storage = JsonStorage.CreateExisting(f, null, sp))
                        {
                            var d = storage.Open();
                            if (d != null) { 
                                Files.Add(new FileViewModel(f, d.Author, d.Comment));
                                storage.Close();
                            }
                        }
                    }
                    catch (StorageFileNotExistsException)
                    {
                        Module.Settings.OpenLastFiles.Remove(f);
                        Module.Shell.SaveSettings();
                        continue;
                    }
                    catch
                    {
                    }
                index++;
            }
        }

        public FileViewModel SelectedFile
        {
            get { return selectedFile; }
            set
            {
                selectedFile = value;
                OnPropertyChanged("SelectedFile");
            }
        }

        /// <summary>
        /// A new non-empty selection clears the old list. Items are added only when two or more are
        /// selected, so a single selection leaves the list empty, and an empty selection keeps the
        /// previous items.
        /// </summary>
        public void SelectedFiles(IList files)
        {
            if (files.Count > 0 && selectedFiles.Count > 0)
                // каждый раз при изменении селекта перезаписываем лист выбранных
                selectedFiles.Clear();

            if (files.Count > 1)
            {
                foreach (object o in files)
                {
                    selectedFiles.Add(o as FileViewModel);
                }
            }
        }

        public RelayCommand BrowseCommand
        {
            get
            {
                return browseCommand ??
                  (browseCommand = new RelayCommand(p =>
                  {
                      // Opens a file dialog filtered to the project file template; an empty result
                      // means the user cancelled.
                      string fn = dialogService.GetFile(string.Empty, string.Format(Strings.AppFilesTemplate, TypeStoragePresentation.DIADEM_FILE_TEMPLATE), "");
                      if (string.IsNullOrEmpty(fn)) return;

                      try
                      {
                          var module = Module.FileOpen(fn);
                          if (module == null) return;
                          // A file already on the recent list is not added again, here or in
                          // Files. Case is not ignored, unlike in HomeNewViewModel.
                          if (!Module.Settings.OpenLastFiles.Contains(fn))
                          {
                              Module.Settings.OpenLastFiles.Add(fn);
                              Files.Add(new FileViewModel(fn, module.Document.Author, module.Document.Comment));
                          }

                          // Remembers the folder of the opened file in Settings.OpenPath before
                          // loading the module and saving settings.
                          Module.Settings.OpenPath = Path.GetDirectoryName(fn);
                          Module.Shell.LoadModule(module);

                          Module.Shell.SaveSettings();
                      }
                      catch (Exception ex)
                      {
                          dialogService.ShowMessage(
                            string.Format(Strings.MessageErrorDocumentOpen, ex.Message),
                            ShowBoxButton.OK,
                            ShowBoxImage.Error);
                      }
                  }));
            }
        }

        public RelayCommand OpenCommand
        {
            get
            {
                return openCommand ??
                  (openCommand = new RelayCommand(p =>
                  {
                      if (selectedFiles.Count > 1)
                      {

                          // Each file is opened separately, so one failure shows its message and
                          // the loop goes on to the next file.
                          foreach (var f in selectedFiles)
                          {
                              try
                              {
                                  var module = Module.FileOpen(f.Source);
                                  Module.Shell.LoadModule(module);
                              }
                              catch (Exception ex)
                              {
                                  dialogService.ShowMessage(
                                      string.Format(Strings.MessageErrorDocumentOpen, ex.Message),
                                      ShowBoxButton.OK,
                                      ShowBoxImage.Error);
                              }
                          }
                      }
                      else
                      {
                          if (SelectedFile == null) return;

                          try
                          {
                              var module = Module.FileOpen(SelectedFile.Source);
                              Module.Shell.LoadModule(module);
                          }
                          catch (Exception ex)
                          {
                              dialogService.ShowMessage(
                                  string.Format(Strings.MessageErrorDocumentOpen, ex.Message),
                                  ShowBoxButton.OK,
                                  ShowBoxImage.Error);
                          }
                      }
                  },
                  p =>
                  {
                      // With several files selected the command is always enabled, and the checks
                      // below apply only to a single selection.
                      if (selectedFiles.Count > 1) return true;

                      if (SelectedFile == null) return false;
                      if (!File.Exists(SelectedFile.Source)) return false;

                      // Disabled when the file is already open for editing; the path is lowercased
                      // before the check.
                      if (Module.ProjectEditing(SelectedFile.Source.ToLower())) return false;
                      return true;

                  }));
            }
        }

        public RelayCommand DeleteLinkCommand
        {
            get
            {
                return deleteLinkCommand ??
                  (deleteLinkCommand = new RelayCommand(p =>
                  {
                      if (selectedFiles.Count > 1)
                      {
                          // Copied to an array first, then each entry is removed from both the
                          // settings list and the visible list. Settings are not saved here.
                          FileViewModel[] selected = selectedFiles.ToArray();
                          for (int i = 0; i < selected.Length; i++)
                          {
                              Module.Settings.OpenLastFiles.Remove(selected[i].Source);
                              Files.Remove(selected[i]);
                          }
                      }
                      else
                      {
                          Module.Settings.OpenLastFiles.Remove(SelectedFile.Source);
                          Files.Remove(SelectedFile);
                      }
                  },
                  p => SelectedFile != null));
            }
        }

        public string Title
        {
            get { return Strings.OpenTittleWindow; }
        }

        public HomeMode Mode
        {
            get { return HomeMode.Open; }
        }

        public bool Visible
        {
            get { return isVisible; }
            set
            {
                // Becoming visible reloads the recent-file list, so changes made elsewhere appear
                // each time the page is shown.
                isVisible = value;
                if (isVisible)
                    UpdateFiles();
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
    }
}
