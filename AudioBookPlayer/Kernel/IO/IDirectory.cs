/*
 * Contract for listing external-storage files by extension, the app directory, and URI path
 * resolution.
 */
namespace AudioBookPlayer.Kernel.IO
{
    public interface IDirectory
    {
        string[] GetFilesFromExternalStorage(string filterExtension);
        string GetAppDirectory();
        string getRealFullPathNameFromURI(string uriPath);
    }
}
