/*
 * Static wrappers over System.IO that read, write and delete whole text files and check whether a
 * directory exists.
 */
using System;
using System.IO;

namespace Cytera.MIGS
{
    public class MIGSFileIO
    {
        public static string ReadStringFromFile(string filePath)
        {
            string returnString = null;
            // Any exception while opening or reading the file, such as a missing file, is
            // swallowed, so the caller gets null instead of an error.
            try
            {
                using (StreamReader sr = File.OpenText(filePath))
                {
                    returnString = sr.ReadToEnd();
                }
            }
            catch (Exception)
            {
            }

            return returnString;
        }

        public static bool WriteStringToFile(string filePath, string textToWrite)
        {
            // This is true whenever the method returns. A failure in CreateText or Write comes out
            // as an exception rather than a false result, and CreateText replaces any existing
            // file.
            bool returnValue = true;

            using (StreamWriter sw = File.CreateText(filePath))
            {
                sw.Write(textToWrite);
            }

            return returnValue;
        }

        public static void DeleteFile(string filePath)
        {
            File.Delete(filePath);
        }

        public static bool DirectoryExists(string filePath)
        {
            return Directory.Exists(filePath);
        }
    }
}
