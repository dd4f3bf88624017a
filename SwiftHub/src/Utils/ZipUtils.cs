/*
 * Extracts a zip archive into a folder, creating the folder if needed and throwing
 * FileNotFoundException when the archive is missing.
 */
using System.IO;
using System.IO.Compression;

namespace SwiftHub.Utils;

public static class ZipUtils
{
    public static void ExtractZip(string zipPath, string extractPath)
    {
        if (!File.Exists(zipPath))
            throw new FileNotFoundException("Архив не найден", zipPath);

        if (!Directory.Exists(extractPath))
            Directory.CreateDirectory(extractPath);

        // This overload throws if a file being extracted already exists in the target folder.
        ZipFile.ExtractToDirectory(zipPath, extractPath);
    }
}
