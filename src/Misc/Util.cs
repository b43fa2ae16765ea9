/*
 * Small helpers: a null guard, a string suffix extension, and XML file serialization that reports
 * failure as false or null instead of throwing, except that Serialize still throws for null data.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Misc
{
    public static class Util
    {
        /// <summary>
        /// Raises an exception if the input object is null
        /// </summary>
        /// <param name="obj"></param>
	    public static void IfNullThrow(object obj)
	    {
	        if (obj == null)
	            throw new ArgumentNullException();
	    }
    }

    public static class StringUtil
    {
        /// <summary>
        /// Returns the input string after the last occurrence of the specified character
        /// </summary>
        /// <param name="value"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public static string AfterLast(this string value, char c)
        {
            // For "x.JPG" and '.', i is 1 and the result is "JPG"; a trailing '.' also yields an
            // empty string.
            int i = value.LastIndexOf(c);
            if (i == -1)
                return "";
            return value.Substring(i + 1);
        }
    }

    public static class XmlSerializationUtil<T> where T : class
    {
        public static bool Serialize(T data, string fileName)
        {
            // Checked before the try block, so a null argument throws ArgumentNullException rather
            // than returning false.
            Util.IfNullThrow(data);

            try
            {
                var serializer = new XmlSerializer(data.GetType());
                // FileMode.Create truncates an existing file; FileShare.Read lets other readers
                // open it while it is being written.
                using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                {
                    serializer.Serialize(fs, data);
                }
                return File.Exists(fileName);
            }
            catch
            {
                return false;
            }
        }
        public static T Deserialize(string fileName)
        {
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));                    
                    // A stream holding some other root type yields null through 'as'; a missing
                    // file or bad XML lands in the catch and also yields null.
                    return serializer.Deserialize(fs) as T;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
