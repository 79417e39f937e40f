/*
 * Handles a received MMS item's bytes. It either saves them through a save dialog, or writes them
 * to the temp directory and opens them with the shell. Opening falls back to the save dialog when
 * the extension is not in the known list.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace BelbeVo.Components.Util
{
    public static class FileHelpers
    {
        /// <summary>
        /// Compared against the lowercased extension, so ".JPG" matches ".jpg".
        /// </summary>
        private static readonly string[] KnownExtensions =
            { ".jpg", ".png", ".gif", ".bmp", ".tiff", ".webp", ".heic", ".heif", ".avif", ".vcf", ".3gp", ".mp4" };

        public static void SaveMmsItemAs(string fileName, byte[] data)
        {
            var fileExtension = Path.GetExtension(fileName);
            if (string.IsNullOrWhiteSpace(fileExtension))
            {
                fileExtension = ".dat";
            }

            var saveFileDialog = new SaveFileDialog
            {
                Title = "Save as...",
                CheckPathExists = true,
                OverwritePrompt = true,
                FileName = fileName,
                Filter = fileExtension.ToUpper() + " files (*" + fileExtension + ")|*" + fileExtension + "|All files (*.*)|*.*"
            };

            var result = saveFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, so cancel (false) and null both skip the write.
            if (result.HasValue && result.Value)
            {
                File.WriteAllBytes(saveFileDialog.FileName, data);
            }
        }

        public static void DirectOpenMmsItem(string fileName, byte[] data)
        {
            // When no temp directory is available, nothing is written or opened.
            var tempDirectory = TempDirectoryHelper.GetTempDirectory();
            if (tempDirectory == null)
            {
                return;
            }

            var baseDirectory = Path.GetFullPath(tempDirectory);
            // Path.GetFileName drops any folders from the given name, so "x/y/b.jpg" becomes
            // "b.jpg" directly under the temp directory.
            var tempFileName = Path.GetFullPath(Path.Combine(baseDirectory, Path.GetFileName(fileName)));
            var baseDirectoryWithSeparator = baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? baseDirectory
                : baseDirectory + Path.DirectorySeparatorChar;
            // Adding the separator keeps a sibling folder such as "Temp2" from passing a "Temp"
            // prefix test. A path that resolves outside the directory is silently dropped.
            if (!tempFileName.StartsWith(baseDirectoryWithSeparator, global::System.StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Only a name with an extension that ContentTypeHelpers gives for a known type is
            // opened, so a sender's program is never launched; any other file is saved instead.
            if (Array.IndexOf(KnownExtensions, Path.GetExtension(tempFileName).ToLowerInvariant()) < 0)
            {
                // Passes the original name, not the temp path, so the dialog suggests it
                // unchanged.
                SaveMmsItemAs(fileName, data);
                return;
            }

            File.WriteAllBytes(tempFileName, data);
            Process.Start(new ProcessStartInfo(tempFileName) { UseShellExecute = true });
        }
    }
}
