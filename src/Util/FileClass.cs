/*
 * Reads and writes whole files and imitates the Windows ini profile calls in managed code. Both
 * profile methods share one line-based pipeline. ReadLines loads the file, treating an absent file
 * as empty. FindSection and FindKey locate the header and the key line, searching only the lines
 * up to the next header. The writer edits that list in memory and then writes every line back.
 * Nothing is cached between calls, so each call re-reads the file and sees changes made in
 * between.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Util
{
    /// <summary>
    /// 文件读写与 ini 配置文件读写（托管实现，语义同 Windows 的 GetPrivateProfileString/WritePrivateProfileString）
    /// </summary>
    public static class FileClass
    {
        /// <summary>
        /// 读取文件全部字节，文件不存在返回 null
        /// </summary>
        public static byte[] Read_File(string filePath)
        {
            // Uses the path as given, without the backslash conversion the ini methods apply; a
            // missing file yields null instead of an exception.
            if (!File.Exists(filePath))
                return null;
            return File.ReadAllBytes(filePath);
        }

        /// <summary>
        /// 写入文件（覆盖）
        /// </summary>
        public static void Write_File(string filePath, byte[] data)
        {
            File.WriteAllBytes(filePath, data);
        }

        /// <summary>
        /// 读取 ini 中 [section] 下 key 的值（节名、键名不区分大小写，值去掉首尾空白，最多 size-1 个字符）；
        /// 文件、节或键不存在时得到 def
        /// </summary>
        public static void GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath)
        {
            string value = def;
            List<string> lines = ReadLines(filePath);
            int index = FindKey(lines, section, key);
            if (index >= 0)
            {
                string line = lines[index];
                // The value is everything after the first '=', trimmed, so a line "url = a=b "
                // yields "a=b".
                value = line.Substring(line.IndexOf('=') + 1).Trim();
            }
            // Keeps room for one terminator: with size 5 the value "abcdefg" becomes "abcd".
            if (value.Length > size - 1)
                value = value.Substring(0, size - 1);
            // Clearing first makes a reused StringBuilder hold only the new value.
            retVal.Length = 0;
            retVal.Append(value);
        }

        /// <summary>
        /// 写入 ini 中 [section] 下 key 的值；文件、节或键不存在时新建
        /// </summary>
        public static void WritePrivateProfileString(string section, string key, string val, string filePath)
        {
            List<string> lines = ReadLines(filePath);
            string newLine = key + "=" + val;
            int index = FindKey(lines, section, key);
            if (index >= 0)
            {
                // An existing key line is replaced whole, so any spacing it had around '=' is not
                // kept.
                lines[index] = newLine;
            }
            else
            {
                int sectionIndex = FindSection(lines, section);
                if (sectionIndex < 0)
                {
                    // A missing section is appended at the end of the file, together with its
                    // first key.
                    lines.Add("[" + section + "]");
                    lines.Add(newLine);
                }
                else
                {
                    //插在该节最后一个非空行之后
                    int insertAt = sectionIndex + 1;
                    // Scanning stops at the next header. For the lines [A], x=1, a blank line and
                    // [B], the insert point ends just after x=1, so the blank separator stays
                    // before [B]. A section with no entries gets the key right after its header.
                    for (int i = sectionIndex + 1; i < lines.Count && !IsSection(lines[i]); i++)
                    {
                        if (lines[i].Trim() != "")
                            insertAt = i + 1;
                    }
                    lines.Insert(insertAt, newLine);
                }
            }
            // Reading and writing both use Encoding.Default, so the text round-trips in one
            // encoding.
            File.WriteAllLines(IniPath(filePath), lines.ToArray(), Encoding.Default);
        }

        /// <summary>
        /// Windows 路径中的 \ 按本机目录分隔符处理
        /// </summary>
        private static string IniPath(string filePath)
        {
            return filePath.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static List<string> ReadLines(string filePath)
        {
            string path = IniPath(filePath);
            if (!File.Exists(path))
                return new List<string>();
            return new List<string>(File.ReadAllLines(path, Encoding.Default));
        }

        private static bool IsSection(string line)
        {
            string t = line.Trim();
            // A trimmed line counts as a header when it starts with '[' and has a ']' later, so
            // "[]" is a header with an empty name.
            return t.StartsWith("[") && t.IndexOf(']') > 0;
        }

        private static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                if (IsSection(lines[i]))
                {
                    string t = lines[i].Trim();
                    string name = t.Substring(1, t.IndexOf(']') - 1).Trim();
                    // Names are trimmed and compared ordinally, ignoring case; when a section
                    // repeats, the first matching header wins.
                    if (string.Equals(name, section, StringComparison.OrdinalIgnoreCase))
                        return i;
                }
            }
            return -1;
        }

        private static int FindKey(List<string> lines, string section, string key)
        {
            int sectionIndex = FindSection(lines, section);
            if (sectionIndex < 0)
                return -1;
            for (int i = sectionIndex + 1; i < lines.Count && !IsSection(lines[i]); i++)
            {
                string t = lines[i].Trim();
                int eq = t.IndexOf('=');
                // Lines starting with ';' are comments, and lines with no '=' or with '=' first
                // have no key; both are skipped. When a key repeats, the first match wins.
                if (t.StartsWith(";") || eq <= 0)
                    continue;
                if (string.Equals(t.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
