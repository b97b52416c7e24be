/*
 * Helps with the on-disk cache: ensures a directory exists, seeds a cache file from a bundled
 * Resources text asset, and hashes strings with SHA-1 into lowercase hex. CheckAndCreateCacheFiles
 * relies on CheckAndCreateFolder before it writes anything, and both return false instead of
 * throwing when something fails.
 */
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System;
using UnityEngine;
using RensaVel.CoreUnitySystems;

namespace RensaVel.GCS
{
    public class GcsUtils
    {
        public GcsUtils()
        {
        }

        //copy file from Resources to apppath
        public static bool CheckAndCreateCacheFiles(string fileDirPath, string resPath, string fname)
        {

            //Copy File from Resources to app path

            if (!CheckAndCreateFolder(fileDirPath))
            {//Didn't Create cache dir 
                return false;
            }

            // An existing file is left untouched, even if it is stale. Only a missing file is
            // written, from the bytes of the TextAsset at resPath.
            string file = fileDirPath + "/" + fname;
            if (!File.Exists(file))
            {
                TextAsset mapText = (TextAsset)Resources.Load(resPath);

                // A missing resource returns false and creates no file.
                if (mapText == null)
                {
                    RensaVel.CoreUnitySystems.Logger.LogWarning("GcsUtils", "Loading res failed from " + resPath, RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);

                    return false;
                }

                try
                {
                    // Any exception while creating or writing the file is logged and returned as
                    // false.
                    using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
                    {
                        writer.Write(mapText.bytes);
                        writer.Flush();
                        writer.Close();
                    }
                }
                catch (Exception e)
                {
                    RensaVel.CoreUnitySystems.Logger.LogFatal("GcsUtils", "Save Exception " + e + " saving to " + file, RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// Returns true when the directory already exists or has just been created. A failure to
        /// create it is logged and returns false.
        /// </summary>
        public static bool CheckAndCreateFolder(string fileDirPath)
        {
            if (!Directory.Exists(fileDirPath))
            {//if not exit
                try
                {
                    Directory.CreateDirectory(fileDirPath);
                    RensaVel.CoreUnitySystems.Logger.LogDebug("GcsUtils", "success create cache dir as " + fileDirPath, RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);
                    return true;
                }
                catch (Exception e)
                {
                    RensaVel.CoreUnitySystems.Logger.LogFatal("GcsUtils", "create cache dir Exception " + e, RensaVel.CoreUnitySystems.Logger.TagFlags.CORE);
                    return false;
                }
            }
            else
            {
                return true;
            }

        }
        /// <summary>
        /// Hashes the UTF-8 bytes of input and returns the 20-byte digest as 40 lowercase hex
        /// characters.
        /// </summary>
        public static string getSHA1String(string input) 
        {  
            byte[] data = System.Text.Encoding.UTF8.GetBytes(input);  
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();                              
            byte[] hash = sha1.ComputeHash(data);  
            return _getStringFromByteArray(hash); 
        } 

        private static string _getStringFromByteArray(byte[] array) 
        {  
            StringBuilder sb = new StringBuilder();  
            for (int i = 0; i < array.Length; i++){                
                // "x2" pads each byte to two lowercase digits, so bytes 0x0A and 0xFF give "0aff".
                sb.Append(array[i].ToString("x2"));  
            }  
            return sb.ToString();  
        }
    }
}
