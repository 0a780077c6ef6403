/*
 * Normalises server paths typed by users into rooted, slash-delimited form. GetFullPath runs the
 * other helpers in a set order: it converts backslashes, collapses repeated slashes, rejects
 * navigation segments, and then prefixes a root slash.
 */
using System;
using System.Text.RegularExpressions;

namespace PriraTor.Connectors.Ftp.Library
{
    static class FtpPath
    {
        internal static bool IsPathRooted(string path)
        {
            return path.StartsWith("/");
        }

        internal static bool ContainsNavigationSymbols(string path)
        {
            // Matches only whole segments: "/a/../b" and "~/x" match, while "/a/..b" and "/a.b" do
            // not.
            string pattern = @"(^|/)(~|\.|\.\.)(/|$)";

            return Regex.IsMatch(path, pattern);
        }

        internal static string RemoveEmptyParts(string path)
        {
            return Regex.Replace(path, @"/+", "/");
        }

        internal static string FixDelimiterChar(string path)
        {
            // Mixed paths are left alone: "in\data" becomes "in/data", but "a/b\c" is returned
            // unchanged.
            if ((path.Contains(@"\")) && (!path.Contains(@"/")))
            {
                return path.Replace(@"\", "/");
            }

            return path;
        }

        internal static string Combine(string path1, string path2)
        {
            // Trims one slash run on each side before joining: ("/a/", "/b") gives "/a/b", and
            // ("", "x") gives "/x".
            return path1.TrimEnd('/') + "/" + path2.TrimStart('/');
        }

        internal static string GetFullPath(string path)
        {
            // Collapsing runs after the backslash conversion means "in\\data" ends as "/in/data".
            // A trailing slash is kept, and a null path throws NullReferenceException.
            path = FixDelimiterChar(path);
            path = RemoveEmptyParts(path);

            if (ContainsNavigationSymbols(path))
            {
                throw new Exception($"Unable to expand navigation symbols in path '{path}'");
            }

            if (!IsPathRooted(path))
            {
                path = '/' + path;
            }

            return path;
        }
    }
}
