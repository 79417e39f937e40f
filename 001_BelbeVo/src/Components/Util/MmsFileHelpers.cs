using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Media.Imaging;
using LogLib;
using Microsoft.Win32;

namespace BelbeVo.Components.Util
{
    public static class MmsFileHelpers
    {
        private const string LogTag = "MmsFileHelpers";

        /// <summary>
        /// Creates a unique fallback filename using the content type extension.
        /// Used when no filename is provided by the sender.
        /// </summary>
        public static string CreateFallbackFileName(string contentType)
        {
            var ext = string.IsNullOrWhiteSpace(contentType) ? null : ContentTypeHelpers.GetExtensionFromContentType(contentType);
            // "N" formats the GUID as 32 hex digits without hyphens, e.g. "<32 hex>.png". A blank
            // or unknown type gets ".dat".
            return $"{Guid.NewGuid():N}.{(ext ?? "dat")}";
        }

        /// <summary>
        /// Shows a save dialog and saves the file.
        /// </summary>
        public static void SaveMmsItemAs(string fileName, string contentType, byte[] data)
        {
            // The sender's name, if any, is only the suggested name. The user picks the final path
            // in the dialog.
            fileName = NormalizeFileName(fileName, contentType);
            string fileExtension = Path.GetExtension(fileName);
            // GetExtension includes the dot. ".png" produces the filter "PNG files
            // (*.png)|*.png|All files (*.*)|*.*".
            if (string.IsNullOrWhiteSpace(fileExtension))
            {
                fileExtension = ".dat";
            }

            var dlg = new SaveFileDialog
            {
                Title = "Save as...",
                CheckPathExists = true,
                OverwritePrompt = true,
                FileName = fileName,
                Filter = fileExtension.ToUpper() + " files (*" + fileExtension + $")|*{fileExtension}|All files (*.*)|*.*"
            };

            var dialogResult = dlg.ShowDialog();

            // ShowDialog gives false or null on cancel, and then nothing is written. Overwriting
            // an existing file happens only after OverwritePrompt has been confirmed.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                File.WriteAllBytes(dlg.FileName, data);
            }
        }

        /// <summary>
        /// Without a content type the item is saved instead of opened, as the overload below does.
        /// </summary>
        public static void DirectOpenMmsItem(string fileName, byte[] data)
        {
            DirectOpenMmsItem(fileName, null, data);
        }

        /// <summary>
        /// Creates temp file and opens it with the Windows-associated application.
        /// The file takes the extension of its content type, never one the sender chose, so the
        /// shell opens it appropriately; a type without a known extension is saved instead.
        /// </summary>
        public static void DirectOpenMmsItem(string fileName, string contentType, byte[] data)
        {
            var tempDir = TempDirectoryHelper.GetTempDirectory();
            // Without a temp directory the item is neither opened nor saved.
            if (tempDir == null)
            {
                return;
            }

            var extension = string.IsNullOrWhiteSpace(contentType) ? null : ContentTypeHelpers.GetExtensionFromContentType(contentType);
            // Unknown or missing types are never written to the temp directory. They go to the
            // save dialog instead.
            if (extension == null)
            {
                SaveMmsItemAs(fileName, contentType, data);
                return;
            }

            // GetFileName drops any directory part of the sender's name. ChangeExtension then
            // forces the content-type extension, e.g. "..\\a.exe" with image/png becomes "a.png".
            fileName = Path.ChangeExtension(NormalizeFileName(Path.GetFileName(fileName), contentType), extension);

            // GetFullPath resolves relative segments. The base gets exactly one trailing
            // separator, so a sibling folder whose name merely starts with the temp folder's name
            // fails the prefix test.
            var fileNameFull = Path.GetFullPath(Path.Combine(tempDir, fileName));
            var baseDir = Path.GetFullPath(tempDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                          + Path.DirectorySeparatorChar;
            if (!fileNameFull.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                Log.W(LogTag, "Attachment file name does not resolve inside the temp directory: " + fileName);
                return;
            }

            // Overwrites any earlier attachment with the same name in this directory.
            File.WriteAllBytes(fileNameFull, data);
            // UseShellExecute hands the file to whatever application Windows associates with its
            // extension.
            Process.Start(new ProcessStartInfo(fileNameFull) { UseShellExecute = true });
        }

        /// <summary>
        /// Copies an image item to the Windows clipboard as a WPF bitmap. When an
        /// already-decoded source is supplied, it is used directly instead of decoding
        /// the raw bytes.
        /// </summary>
        public static void CopyImageToClipboard(string fileName, string contentType, byte[] data, BitmapSource existingSource)
        {
            // The name is used only in the failure log below.
            fileName = NormalizeFileName(fileName, contentType);

            BitmapSource bitmap = existingSource;
            if (bitmap == null)
            {
                try
                {
                    using (var memoryStream = new MemoryStream(data))
                    {
                        var decoded = new BitmapImage();
                        decoded.BeginInit();
                        // OnLoad reads the whole stream during EndInit, so the MemoryStream can be
                        // disposed right after.
                        decoded.CacheOption = BitmapCacheOption.OnLoad;
                        decoded.StreamSource = memoryStream;
                        decoded.EndInit();
                        // Frozen, the bitmap can be read from the dispatcher thread below.
                        decoded.Freeze();
                        bitmap = decoded;
                    }
                }
                catch (Exception e)
                {
                    Log.E(LogTag, "Failed to decode image for clipboard copy: " + e.Message, e);
                    return;
                }
            }
            else if (bitmap.CanFreeze && !bitmap.IsFrozen)
            {
                // A supplied source is frozen when possible so the dispatcher thread can use it.
                // One that cannot freeze is passed as is.
                bitmap.Freeze();
            }

            // Without a current WPF application, nothing is copied and nothing is logged.
            var app = Application.Current;
            if (app == null) return;

            // Clipboard access runs on the UI thread. Invoke blocks until it finishes, and
            // clipboard failures are logged rather than thrown.
            app.Dispatcher.Invoke(() =>
            {
                try
                {
                    Clipboard.SetImage(bitmap);
                }
                catch (Exception e)
                {
                    Log.E(LogTag, "Clipboard.SetImage failed for " + fileName + ": " + e.Message, e);
                }
            });
        }

        /// <summary>
        /// Returns the original filename if provided, otherwise creates one
        /// from the content type as a fallback.
        /// </summary>
        private static string NormalizeFileName(string fileName, string contentType)
        {
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                return fileName;
            }
            return CreateFallbackFileName(contentType);
        }
    }
}
