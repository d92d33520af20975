/*
 * Static text helpers with no shared state. Zip and Unzip are a matched pair: UTF-8 text is
 * gzip-compressed and carried as Base64, and TestSharpZipLib runs one round trip through both and
 * logs the size change. The rest are independent: case-insensitive enum parsing with a fallback,
 * upper-case constant-name conversion, path joining and splitting on either slash, an aligned
 * stack dump, and a seeded scramble into letters and digits built on ModAlphaNumeric.
 */
using System;
using System.Text; // string builder and stringbuilder tools

using System.IO;
using ICSharpCode.SharpZipLib.GZip;


using UnityEngine;
using System.Collections.Generic;
using System.IO.Compression;

namespace Quavarel
{
    public static class KoTextTools
    {
        public static TEnum ParseEnum<TEnum>(string value, TEnum fallback = default(TEnum))
            where TEnum : struct, IComparable, IFormattable, IConvertible
        {
            // Any parse failure logs the exception and returns the fallback: a null value, an
            // empty string or an unknown name. The third argument makes the match
            // case-insensitive, so "red" and "RED" both parse.
            TEnum result = fallback;
            try
            {
                result = (TEnum)Enum.Parse(typeof(TEnum), value, true);
            }
            catch (Exception e)
            {
                KoLogger.LogException(e);
                result = fallback;
            }
            return result;
        }

        public static string Zip(string text)
        {

            // Encodes the text as UTF-8, so Unzip must decode with UTF-8 as well.
            var buffer = Encoding.UTF8.GetBytes(text);
            var ms = new MemoryStream();
            using (var zip = new GZipOutputStream(ms))
            {

                zip.Write(buffer, 0, buffer.Length);
                // Clearing IsStreamOwner lets Close flush the gzip trailer without disposing the
                // MemoryStream, which is still read below.
                zip.IsStreamOwner = false;
                zip.Close();

                // The stream sits at its end after writing, so it is rewound before the compressed
                // bytes are copied out.
                ms.Seek(0, SeekOrigin.Begin);
                var compressed = new byte[ms.Length];
                ms.Read(compressed, 0, compressed.Length);

                return Convert.ToBase64String(compressed);
            }
        }

        public static string Unzip(string text)
        {
            // Expects exactly what Zip produces: Base64 first, then gzip. Input that is not valid
            // Base64 throws here.
            byte[] zippedData = Convert.FromBase64String(text);
            MemoryStream ms = new MemoryStream(zippedData);

            GZipInputStream gzip = new GZipInputStream(ms);

            byte[] block = new byte[2048];
            char[] chars = new char[2048];
            var length = 0;

            // A single Decoder is kept across all blocks, so a multi-byte UTF-8 character split
            // over two 2048-byte reads is held back and finished on the next read rather than
            // garbled.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            StringBuilder sb = new StringBuilder();
            while (true)
            {
                // A read of 0 bytes marks the end of the decompressed data.
                length = gzip.Read(block, 0, block.Length);
                if (length == 0)
                    break;

                int charCount = decoder.GetChars(block, 0, length, chars, 0);
                sb.Append(chars, 0, charCount);
            }
            return sb.ToString();
        }


        public static bool TestSharpZipLib()
        {
            bool isValid = true;
            string originalString = "This is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\nThis is a string to compress\n";

            // Compresses a long, highly repetitive sample, so the Base64 output should come out
            // much shorter than the input.
            string zippedString = Zip(originalString);
            Debug.LogFormat("length change {0}->{1}", originalString.Length, zippedString.Length);

            string unzippedString = Unzip(zippedString);
            // Reports a mismatch through the Unity log only.
            if (unzippedString != originalString)
            {
                Debug.LogError("string compression/decompression did not work. compressed=\n" + zippedString +
                    "\n\nRecovered=\n" + unzippedString);
            }
            return isValid;
        }

        public static string ToConstName(string name)
        {
            // The input is upper-cased first. The spaces are then replaced before the dashes, so
            // the two stay distinct: "my-item 2" becomes "MY___ITEM__2".
            name = name.ToUpper();
            name = name.Replace(" ", "__");

            name = name.Replace("-", "___");
            // Each remaining special character becomes a numbered marker, for example "a/b"
            // becomes "A_1_B".
            name = name.Replace("/", "_1_");
            name = name.Replace("\\", "_2_");
            name = name.Replace("%", "_3_");
            name = name.Replace("$", "_4_");
            name = name.Replace("<", "_5_");
            name = name.Replace(">", "_7_");
            return name;
        }
        /// <summary>
        /// Build a path from the parts of path give using cross platform compatiblty
        /// KoTextTools.BuildPath("a","b","c"):  return a/b/c with proper platform seperators
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static string BuildPath(params string[] args)
        {
            // Starts from an empty string and joins each piece with the platform separator. With
            // no arguments the result is empty, and Path.Combine discards everything before a
            // piece that is itself rooted.
            string path = string.Empty;
            foreach (string pp in args)
            {
                path = System.IO.Path.Combine(path, pp);
            }
            return path;
        }
        public static string BuildPath(List<string> pieces)
        {
            // Same joining as the params overload, but over a list.
            string path = string.Empty;
            foreach (string pp in pieces)
            {
                path = System.IO.Path.Combine(path, pp);
            }
            return path;
        }

        //Extract the portion of filename AFTER the last directory seperator of '/' or '\\'
        public static string ExtractShortFilename(string fileName)
        {
            // Finds the later of the last backslash and the last forward slash. For "a/b\\c.txt"
            // the backslash at index 3 wins and "c.txt" is returned.
            int i = Mathf.Max(fileName.LastIndexOf("\\"), fileName.LastIndexOf("/"));
            // The test is i > 0, so a string with no separator, or with one only at index 0 such
            // as "/file", comes back unchanged.
            if (i > 0)
            {
                return fileName.Substring(i + 1);
            }
            else
            {
                return fileName;
            }
        }

        //Extract the portion of filename BEFORE  the last directory seperator of '/' or '\\'
        public static string ExtractPath(string fileName)
        {
            // For "a/b/c.txt" this returns "a/b". With no separator, or only a leading one, the
            // whole input is returned rather than an empty string.
            int i = Mathf.Max(fileName.LastIndexOf("\\"), fileName.LastIndexOf("/"));
            if (i > 0)
            {
                return fileName.Substring(0, i);
            }
            else
            {
                return fileName;
            }
        }
        public static string StackString(int ignoreCount = 1)
        {
            // Passing true captures file and line data where debug symbols exist. Frame 0 is
            // StackString itself, so the default ignoreCount of 1 skips only this method.
            System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(true);
            string builder = string.Empty;
            if (stackTrace.FrameCount > 0)
            {
                List<string> lineText = new List<string>();
                List<string> classText = new List<string>();
                List<string> funcText = new List<string>();
                int maxLineLength = 0;
                int maxClassLength = 0;
                int maxFuncLength = 0;

                // The start index is clamped to FrameCount - 1, so at least the outermost frame is
                // printed even when ignoreCount is larger than the stack.
                for (int i = Mathf.Min(ignoreCount, stackTrace.FrameCount - 1), notFrameIndex = stackTrace.FrameCount; i < notFrameIndex; ++i)
                {
                    System.Diagnostics.StackFrame stackFrame = stackTrace.GetFrame(i);
                    int fileLineNumber = stackFrame.GetFileLineNumber();
                    // The line number is 0 when no symbol data exists, and such frames are shown
                    // as "N/A".
                    string theLine = fileLineNumber > 0 ? fileLineNumber.ToString() : "N/A";
                    System.Reflection.MethodBase method = stackFrame.GetMethod();
                    string className = method.DeclaringType.ToString();
                    string funcName = method.Name.ToString();
                    maxLineLength = Mathf.Max(maxLineLength, theLine.Length);
                    maxClassLength = Mathf.Max(maxClassLength, className.Length);
                    maxFuncLength = Mathf.Max(maxFuncLength, funcName.Length);
                    lineText.Add(theLine);
                    classText.Add(className);
                    funcText.Add(funcName);
                }
                // The column widths come from the longest entries collected in the first pass.
                // With widths 3 and 12 the format is "[line {0,3}]{1,12}.{2}\n", which
                // right-aligns the line and class columns.
                string fields = "[line {0," + maxLineLength + "}]{1," + maxClassLength + "}.{2}\n";

                for (int i = 0; i < lineText.Count; ++i)
                {
                    builder += string.Format(fields, lineText[i], classText[i], funcText[i]);
                }
            }
            else
            {
                builder = "No stack available\n";
            }

            return builder;
        }
        public static string MungeStr(string str)
        {
            // Seeding from the string's own hash gives the same output each time for the same
            // input within a run. Each character is shifted by a pseudo-random 0 to 69 and mapped
            // to one of 62 characters, so the output length always equals the input length.
            var rnd = new System.Random(str.GetHashCode());
            string val = string.Empty;
            for (int i = 0; i < str.Length; ++i)
            {
                val += ModAlphaNumeric(str[i] + (rnd.Next() % 70));
            }
            return val;
        }


        //0-61
        //10 digits
        //26 lower
        //26 upper
        public static char ModAlphaNumeric(int val)
        {
            // Maps 0-9 to digits, 10-35 to lower-case letters and 36-61 to upper-case letters
            // after the wrap. For example 37 gives 'B' and 70 wraps to 8, giving '8'. MungeStr
            // only passes values that are not negative.
            val = val % 62;
            if (val < 10)
            {
                return (char)('0' + val);
            }
            if (val < 36)
            {
                return (char)('a' + val - 10);
            }
            return (char)('A' + val - 36);
        }
    }
}
