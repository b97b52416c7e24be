/*
 * Static file helpers: counting lines, truncating a file to empty, and deleting a file while
 * reporting success instead of throwing.
 */
using System.IO;

namespace RensaVel.CoreUnitySystems.Utility
{
    public class FileHelper
    {
        public static int CountLinesInFile(string filePath)
        {
            int lineCount = 0;
            using (StreamReader reader = new StreamReader(filePath))
            {
                string line;
                // `ReadLine` counts a last line without a trailing newline. An empty file gives 0.
                while ((line = reader.ReadLine()) != null)
                {
                    lineCount++;
                }
            }

            return lineCount;
        }

        public static void ClearFile(string filePath)
        {
            File.WriteAllText(filePath, string.Empty);
        }

        public static bool DeleteIfExists(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }

            // Any exception from `File.Delete` turns into false. A file missing beforehand also
            // returns false.
            try 
            {
                File.Delete(filePath); 
            }
            catch (System.Exception) 
            { 
                return false;
            }

            return true;
        }
    }
}
