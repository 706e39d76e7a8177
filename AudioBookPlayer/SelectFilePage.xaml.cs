using AudioBookPlayer.Kernel.IO;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AudioBookPlayer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectFilePage : ContentPage
    {

        /// <summary>
        /// Maps display names back to full paths for the list and the picker, holding both recent
        /// and storage files.
        /// </summary>
        List<PlayDataMp3> _files; 

        public SelectFilePage()
        {
            InitializeComponent();

            showRecentFiles();
        }

        private void showRecentFiles()
        {
            ListView lvRecentFiles = this.FindByName<ListView>("lvRecentFiles");

            _files = new List<PlayDataMp3>();
            string[] filenames = PlayDataMp3.Instance.GetRecentFiles();
            List<string> justFileNames = new List<string>();

            // Reversed so the newest recent file is shown at the top.
            foreach (string filename in filenames.Reverse())
            {
                string nameFile = Path.GetFileName(filename);

                PlayDataMp3 dataFile = new PlayDataMp3(0, filename);
                dataFile.NameFile = nameFile;
                _files.Add(dataFile);

                // That label is kept in _files but left out of the visible list.
                if (nameFile != DataPlayMp3Writer.NOFILES)
                {
                    justFileNames.Add(nameFile);
                }

            }

            lvRecentFiles.ItemsSource = justFileNames;
        }

        // Access mp3's files stored in external storage of device if permission passed in running time to app
        // If not permission will be provided this code will not work
        private string[] getMp3FilesFromExternalStorage()
        {
            
            // Needs external-storage permission at run time; without it this returns nothing
            // useful.
            string[] files = DependencyService.Get<IDirectory>().GetFilesFromExternalStorage("*.mp3");

            List<string> listStrings = new List<string>();
            foreach (string file in files)
            {
                string nameFile = Path.GetFileName(file);

                PlayDataMp3 dataFile = new PlayDataMp3(0, file); ;
                dataFile.NameFile = nameFile;                               // Just name files to be shown on list
                _files.Add(dataFile);                                       // Stores data accessable by mapping mp3 selected to the full name of file

                listStrings.Add(nameFile);                                  // Names of mp3's files
            }

            return listStrings.ToArray();
        }

        private void lvFiles_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Looks up a list named lvFiles, which is not declared in this page's XAML, so
            // FindByName returns null here.
            var listview = this.FindByName<ListView>("lvFiles");
            string mp3FileSelected = listview.SelectedItem as string;                                    // Get selected filename Mp3
            string mp3FullFileName = getFullFileNameFromFileName(mp3FileSelected);                       // Find its Full path name

            // The Play view reads this key to load the chosen file.
            Application.Current.Properties["mp3FileSelected"] = mp3FullFileName;                        // Store the selected filename, that will be loaded in Play view

            Navigation.PopModalAsync();                       // Go back to play
        }

        // Search for a full file pathname in a saved list, as early one load this will be found
        // Filename are used to reference internaly a file
        private string getFullFileNameFromFileName(string mp3FileSelected)
        {
            // "--" comes back when no stored entry has this display name.
            string filename = "--";

            foreach (PlayDataMp3 dataFile in _files)
            {
                // Matching is by display name, so with two files sharing a name the last one added
                // wins.
                if (dataFile.NameFile == mp3FileSelected )
                {
                    filename = dataFile.Mp3FullFileName;
                }
            }

            return filename;
        }

        // Search a PlayDataMp3 from a file filename
        private PlayDataMp3 getDataFileNameFromFileName(string mp3FileSelected)
        {
            PlayDataMp3 dataFile = null;

            foreach (PlayDataMp3 dataFileC in _files)
            {
                if (dataFileC.NameFile == mp3FileSelected)
                {
                    dataFile = dataFileC;
                }
            }

            return dataFile;
        }

        /// <summary>
        /// buttons click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnShowMorefiles(object sender, EventArgs e)
        {
            // A null result means the picker was cancelled; the selection then stays as it was.
            FileData fileData = await CrossFilePicker.Current.PickFile();
            if( fileData != null)
            {
                // The picker's path may be a content URI, so the platform service turns it into a
                // real file path.
                var mp3FileSelected = DependencyService.Get<IDirectory>().getRealFullPathNameFromURI(fileData.FilePath);
                

                Application.Current.Properties["mp3FileSelected"] = mp3FileSelected;        // Store the selected filename, that will be loaded in Play view
                
                Label label = this.FindByName<Label>("ltFileSelected");
                label.Text = fileData.FileName;
            }
        }



        private void lvRecentFiles_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var recentFilesListView = this.FindByName<ListView>("lvRecentFiles");
            // This fires again with a null item when the selection is cleared, which then stores
            // "--" as the choice.
            string mp3FileSelected = recentFilesListView.SelectedItem as string;                         // Get selected filename Mp3
            string mp3FullFileName = getFullFileNameFromFileName(mp3FileSelected);                       // Find its Full path name

            Application.Current.Properties["mp3FileSelected"] = mp3FullFileName;                        // Store the selected filename, that will be loaded in Play view

            Label label = this.FindByName<Label>("ltFileSelected");
            label.Text = mp3FileSelected;
        }
    }


}
