/*
 * Extracts a zip archive from the personal folder into that folder, or into a named subfolder of
 * it. Each entry's path is first checked by IsInsideFolder. Entries that would land outside the
 * target folder are skipped without error. Any other error stops the extraction, is logged, and
 * makes the method return false.
 */
using System;
using System.IO;
using Java.Util.Zip;

namespace Velbera.Droid
{
    public class DataZip
    {
        private static readonly string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        public DataZip()
        {
        }

        public static bool UnZipFile(string filename, string subdir = null)
        {
            try
            {
                using (var input = new ZipInputStream(File.OpenRead(System.IO.Path.Combine(path, filename))))
                {
                    ZipEntry item;

                    while ((item = input.NextEntry) != null)
                    {
                        var dirpath = System.IO.Path.GetDirectoryName(item.Name);
                        var filepath = System.IO.Path.GetFileName(item.Name);

                        dirpath = System.IO.Path.Combine(subdir != null ? System.IO.Path.Combine(path, subdir) : path, dirpath);

                        // This first check only compares against the personal folder, not against
                        // subdir. The check at the target path below is the stricter one.
                        if (!IsInsideFolder(path, dirpath))
                            continue;

                        if (dirpath.Length > 0)
                            Directory.CreateDirectory(dirpath);

                        // Directory entries have an empty file name, so for them only the
                        // directory is created.
                        if (filepath != String.Empty)
                        {
                            if (subdir != null && !Directory.Exists(System.IO.Path.Combine(path, subdir)))
                                Directory.CreateDirectory(System.IO.Path.Combine(path, subdir));

                            var basedir = subdir != null ? System.IO.Path.Combine(path, subdir) : path;
                            var target = System.IO.Path.Combine(basedir, item.Name);

                            if (!IsInsideFolder(basedir, target))
                                continue;

                            using (var output = File.Create(target))
                            {
                                int size = 2048;
                                byte[] data = new byte[size];

                                // Copies the current entry in blocks of up to 2048 bytes. A count
                                // of zero or less marks the end of this entry, not the end of the
                                // archive.
                                while (true)
                                {
                                    size = input.Read(data, 0, data.Length);
                                    if (size > 0)
                                        output.Write(data, 0, size);
                                    else
                                        break;
                                }
                            }
                        }
                    }
                }

                Console.WriteLine("UnZipFile success");
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("UnZipFile Error:\r\n" + e);
                return false;
            }
        }

        /// <summary>
        /// Both paths are made absolute, and the base is given a trailing separator so that a
        /// sibling whose name shares the prefix does not match. For example, base /a/files becomes
        /// /a/files/: then /a/files/x passes, /a/filesX fails, and /a/files/../x resolves to /a/x
        /// and fails. A target equal to the base passes through the second comparison.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string target)
        {
            var separator = System.IO.Path.DirectorySeparatorChar.ToString();
            var fullBase = System.IO.Path.GetFullPath(String.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!fullBase.EndsWith(separator, StringComparison.Ordinal))
                fullBase += separator;
            var fullTarget = System.IO.Path.GetFullPath(String.IsNullOrEmpty(target) ? "." : target);
            return fullTarget.StartsWith(fullBase, StringComparison.Ordinal)
                || (fullTarget + separator) == fullBase;
        }
    }
}
