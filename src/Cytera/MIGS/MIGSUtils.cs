/*
 * Shared helpers for the MIGS client: random identifiers, MD5 and SHA-1 digests as lowercase hex,
 * tagged logging through Unity's Debug.Log, typed lookups into the Dictionary<string, object>
 * trees that JSON decoding produces, and a version-string check. The lookup helpers do not throw
 * for a missing key or a mismatched type; they return a default instead. As a result, callers
 * cannot tell a missing entry from a stored default. debugLog output depends on MIGSClient's debug
 * flag, while errorLog and infoLog always write.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Cytera.MIGS
{
    public class MIGSUtils
    {
            public static string getUUID()
            {
                // Guid.ToString() gives the hyphenated 36-character form.
                string returnString = Guid.NewGuid().ToString();
                return returnString;
            }
    
            public static string getMD5String(string input)
            {
                // step 1, calculate MD5 hash from input
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] hash = md5.ComputeHash(inputBytes);

                // The 16 digest bytes become 32 hex characters.
                return _getStringFromByteArray(hash);
            }

            public static string getSHA1String(string input)
            {
                // step 1, calculate SHA1 hash from input
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
                byte[] hash = sha1.ComputeHash(inputBytes);

                // The 20 digest bytes become 40 hex characters; MIGSServerConnection uses this for
                // its handshake header.
                return _getStringFromByteArray(hash);
            }

            private static string _getStringFromByteArray(byte[] array)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < array.Length; i++)
                {
                    // "x2" gives two lowercase hex digits per byte and pads small values: 10
                    // becomes 0a, 255 becomes ff.
                    sb.Append(array[i].ToString("x2"));
                }
                return sb.ToString();
            }
    
            public static void debugLog(string str)
            {
                // Nothing is logged unless MIGSClient.getShowDebugLog returns true.
                if(MIGSClient.getShowDebugLog())
                {
                    Debug.Log(MIGSClientVersion.kLogTag + " " + str);
                }
            }
    
            public static void errorLog(string str)
            {
                Debug.Log(MIGSClientVersion.kLogTag + " " + str);
            }

            public static void infoLog(string str)
            {
                Debug.Log(MIGSClientVersion.kLogTag + " " + str);
            }

            public static bool getBoolFromDictionary(Dictionary<string,object> dictionary, string key)
            {
                bool returnBool = false;

                if(dictionary != null)
                {
                    try
                    {
                        // This is an unboxing cast, so only a stored bool succeeds. A missing key,
                        // a null value, or a string such as "true" all fall through to false.
                        returnBool = (bool)dictionary[key];
                    }
                    catch(Exception)
                    {
                    }
                }

                return returnBool;
            }

            public static int getIntFromDictionary(Dictionary<string,object> dictionary, string key)
            {
                int returnInt = 0;

                if(dictionary != null)
                {
                    try
                    {
                        object o = dictionary[key];
                        // Convert.ToInt32 accepts numbers and numeric strings and rounds fractions
                        // to even: 2.5 gives 2, 3.5 gives 4, "12" gives 12. A null value gives 0,
                        // and overflow or unparsable text throws, so the result is also 0.
                        returnInt = Convert.ToInt32(o);
                    }
                    catch(Exception)
                    {
                    }
                }

                return returnInt;
            }

            public static double getDoubleFromDictionary(Dictionary<string,object> dictionary, string key)
            {
                double returnDouble = 0.0;

                if(dictionary != null)
                {
                    try
                    {
                        object o = dictionary[key];
                        // Same conversion rules as the int lookup but without rounding; a numeric
                        // string such as "1.5" is parsed as well.
                        returnDouble = Convert.ToDouble(o);
                    }
                    catch(Exception)
                    {
                    }
                }

                return returnDouble;
            }

            public static string getStringFromDictionary(Dictionary<string,object> dictionary, string key)
            {
                string returnString = null;

                if(dictionary != null)
                {
                    try
                    {
                        // This is a cast, not a conversion, so a stored number throws
                        // InvalidCastException and the method returns null.
                        returnString = (string)dictionary[key];
                    }
                    catch(Exception)
                    {
                    }
                }

                return returnString;
            }
    
            public static Dictionary<string, object> getDictionaryFromDictionary(Dictionary<string, object> dictionary, string key)
            {
                Dictionary<string, object> returnDictionary = null;

                if(dictionary != null)
                {
                    try
                    {
                        returnDictionary = (Dictionary<string, object>)dictionary[key];
                    }
                    catch(Exception)
                    {
                    }
                }

                return returnDictionary;
            }
    
            public static List<Dictionary<string, object>> getListFromDictionary(Dictionary<string, object> dictionary, string key)
            {
                List<Dictionary<string, object>> returnList = null;

                if(dictionary != null)
                {
                    try
                    {
                        List<object> objectList = (List<object>)dictionary[key];
                        // The result list is created before any element is cast. If an element is
                        // not a dictionary, the loop stops and the caller gets only the elements
                        // before it. A missing key or a non-list value gives null, and null
                        // elements pass the cast and are added.
                        returnList = new List<Dictionary<string, object>>();

                        foreach(object o in objectList)
                        {
                            Dictionary<string, object> d = (Dictionary<string, object>)o;
                            returnList.Add(d);
                        }

                    }
                    catch(Exception)
                    {
                    }
                }

                return returnList;
            }

            public static bool validateVersionString(string versionString)
            {
                string pattern = @"^(\d+\.)?(\d+\.)?(\d+)$";
                Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
                return regex.IsMatch(versionString);
            }
    }
}
