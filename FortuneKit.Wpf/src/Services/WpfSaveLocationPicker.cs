/*
 * The shell's folder choice as the WPF folder dialog; null when the user cancels.
 */
using System.IO;
using FortuneKit.Presentation.Services;
using Microsoft.Win32;

namespace FortuneKit.Wpf.Services;

public sealed class WpfSaveLocationPicker : ISaveLocationPicker
{
    public string? PickFolder(string title, string initialFolder)
    {
        var dialog = new OpenFolderDialog
        {
            Title = title,
            InitialDirectory = Directory.Exists(initialFolder) ? initialFolder : "",
        };
        return dialog.ShowDialog() == true ? dialog.FolderName : null;
    }
}
