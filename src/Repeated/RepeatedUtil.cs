/*
 * Static helpers for small text files: delete if present, write once without overwriting, and read
 * back with leading and trailing NUL characters trimmed.
 */
using System;
using System.IO;

namespace GALBERIX.Monitoring.Utility.Repeated
{
    public abstract class RepeatedUtil
    {

        public static void DeleteFile(string path)
        {
            if(File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static void SaveFile(string path, string content)
        {

            // An existing file is left untouched, so this only creates new files; its content is
            // not compared.
            if (File.Exists(path))
            {
                return;
            }

            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }

            FileStream fs = null;
            StreamWriter sw = null;

            // Errors from creating or writing the file are caught and discarded, so the caller
            // cannot tell whether the content was saved.
            try
            {
                fs = File.Create(path);
                sw = new StreamWriter(fs);
                sw.Write(content);
                sw.Flush();
            }
            catch (Exception )
            {
            }
            finally
            {
                // The writer is disposed before the stream so its buffer reaches the stream first;
                // disposing the writer also closes the stream, and the second Dispose on it does
                // nothing.
                if (sw != null)
                {
                    sw.Dispose();
                    sw = null;
                }
                if (fs != null)
                {
                    fs.Dispose();
                    fs = null;
                }
            }
        }

        public static string ReadFile(string path)
        {
            // A missing file reads as an empty string, not an error; any other failure is rethrown
            // after the streams are disposed.
            if (!File.Exists(path))
            {
                return string.Empty;
            }

            FileStream fs = null;
            StreamReader sr = null;

            try
            {
                fs = new FileStream(path, FileMode.Open);
                sr = new StreamReader(fs);

                string content = sr.ReadToEnd();
                content = ClearNullValue(content);
                return content;
            }
            catch (Exception )
            {
                throw;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Dispose();
                    sr = null;
                }
                if (fs != null)
                {
                    fs.Dispose();
                    fs = null;
                }
            }
        }

        public static string ClearNullValue(string content)
        {
            string str = content;
            // Trim removes NUL characters only at the ends, so ab\0\0 becomes ab while NULs inside
            // the text stay.
            str = str.Trim('\0');
            return str;
        }

    }
}
