/*
 * Abstracts checking whether a file exists and opening a file or its folder, optionally with the
 * file selected.
 */
namespace Lantavia.Business.Services.UI
{
    public interface IFileSystemService
    {
        bool FileExists(string filePath);
        void OpenContainingFolder(string filePath);
        void OpenContainingFolderAndSelectFile(string filePath);
        void OpenFile(string filePath);
    }
}
