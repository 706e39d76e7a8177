// Stand-in for the FilePicker plug-in: the phone's file chooser asks on the device's console for a
// path or URI; an empty answer cancels.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static FilePickerImplementation Current { get; } = new FilePickerImplementation();
    }

    public class FilePickerImplementation
    {
        public Task<FileData> PickFile()
        {
            Console.WriteLine("Pick a file (path or URI, empty to cancel):");
            string path = Console.In.ReadLine();
            if (string.IsNullOrEmpty(path))
            {
                return Task.FromResult<FileData>(null);
            }
            return Task.FromResult(new FileData { FilePath = path, FileName = Path.GetFileName(path) });
        }
    }
}

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
    }
}
