// Stand-in for WindowsAPICodePack, which is not served: the members of CommonOpenFileDialog that
// HostCaller.OpenFolderDialog calls, handed on to WPF's own Microsoft.Win32.OpenFolderDialog. Only
// folder picking is called.
using System;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    public class CommonOpenFileDialog : IDisposable
    {
        public bool IsFolderPicker { get; set; }

        public string Title { get; set; }

        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            var dialog = new OpenFolderDialog { Title = Title };
            if (dialog.ShowDialog() != true)
            {
                return CommonFileDialogResult.Cancel;
            }
            FileName = dialog.FolderName;
            return CommonFileDialogResult.Ok;
        }

        public void Dispose()
        {
        }
    }
}
