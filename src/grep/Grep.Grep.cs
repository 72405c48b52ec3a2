/*
 * Searches the files that match a mask in one directory, and optionally in all its subdirectories,
 * for lines that contain a plain substring or match a regular expression. It returns a text report
 * plus the total match count. Find calls RecursiveDirSearch, which calls SingleDirSearch for each
 * directory, which calls SingleFileSearch for each file. The counts add up through ref parameters.
 * A missing start directory throws. Failures in a subdirectory or a single file are written into
 * the report as "> exception:" lines, and the search continues.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;

namespace Grep
{
	public class Grep
	{
		/// <summary>
		/// Each option is a separate bit so the caller can combine them with |. For example, regex
		/// plus ignore-case is 1 | 4 = 5.
		/// </summary>
		public enum  tGrepOptions{ goRegularExpressions = 1, goRecursive = 2, goIgnoreCase = 4 };
		
		public static string Find(string searchText, string pathText, string fileMaskText, tGrepOptions options, out int count) 
		{
			int local_count = 0;
			string result = RecursiveDirSearch(searchText, pathText, fileMaskText, options, ref local_count);
			count = local_count;
			return result;
		} // Find
		
		private static string RecursiveDirSearch(string searchText, string pathText, string fileMaskText, tGrepOptions options, ref int count) 
		{
			// A blank or whitespace-only path means the current directory.
			if (pathText.Trim().Length == 0)
				pathText = ".";

			// At the top level this exception leaves Find. For a subdirectory it is caught by the
			// caller's loop below and reported inline.
			if ( !Directory.Exists(pathText) )
				throw (new Exception("The directory does not exist!"));

			int local_count = 0;
			// SingleDirSearch resets its count argument to zero, so it gets a fresh local that is
			// then added to the running total.
			string result = SingleDirSearch (searchText, pathText, fileMaskText, options, ref local_count);
			count = count + local_count;
			if ((options & tGrepOptions.goRecursive) == 0) // not recurse
			{
				return result;
			}
			else
			{
				string[] dirs = Directory.GetDirectories(pathText);
				for (int i=0; i<dirs.GetLength(0); ++i) 
				{
					// This is reset for each subdirectory because the recursive call adds to it
					// rather than assigning it.
					local_count = 0;
					string sRecursive;
					try
					{
						sRecursive = RecursiveDirSearch(searchText, dirs[i], fileMaskText, options, ref local_count);
					}
					catch (Exception e)
					{
						sRecursive = LBREAK + dirs[i] + " > exception: " + InitialException(ref e) + LBREAK + LBREAK;
					}
					// Subdirectories with no output add nothing, so no blank lines are added for
					// them.
					if (sRecursive.Length > 0)
						result = result + LBREAK + sRecursive;
					count = count + local_count;
				}
				return result;
			}
		} // RecursiveDirSearch
		
		private static bool NonregularMatch(string Line, string substring, bool ignoreCase) 
		{
			if (ignoreCase)
				return (Line.ToLower().IndexOf(substring.ToLower()) >= 0);
			else
				return (Line.IndexOf(substring) >= 0);
		} // NonregularMatch

		private static string SingleFileSearch(ref Regex regex, string searchText, string fName, tGrepOptions options, ref int count) 
		{
			string result = "";
			StreamReader sr = null;
			try
			{
				// open a file to read
				Stream currentStream = new FileStream(fName, FileMode.Open, FileAccess.Read);
				Stream bufferedStream = new BufferedStream(currentStream);
				sr = new StreamReader(bufferedStream);
				
				// read the file
				string Line = "";
				int line_counter = 0;
				int match_counter = 0;
				string resList = "";
				while ((Line = sr.ReadLine()) != null) 
				{
					line_counter++;
					if ( (options & tGrepOptions.goRegularExpressions) > 0 ? regex.IsMatch(Line) : NonregularMatch (Line, searchText, (options & tGrepOptions.goIgnoreCase) > 0) ) 
					{
						string resString = String.Format("  line {0:0000} -> {1}" + LBREAK, line_counter, Line);
						resList = resList + resString;
						match_counter++;
					}
				} // while !EOF
				if (match_counter > 0)
				{
					string sRes;
					if (match_counter == 1)
					    sRes = " match found:";
					else
					    sRes = " matches found:";
					// A header is written only for files with matches, such as "path > 2 matches
					// found:", followed by the matching lines.
					result = result + LBREAK + fName + " > " + match_counter + sRes + LBREAK + LBREAK;
					result = result + resList;
				}
				// The count grows only after the whole file has been read. If reading throws,
				// neither the partial count nor the partial report reaches the caller.
				count = count + match_counter;
			}
			finally
			{
				// close the stream.
				try
				{
					// The empty catch also covers sr still being null when opening the file
					// failed, so the opening exception is the one that propagates.
					sr.Close();
				}
				catch (Exception)
				{
				}
			}
			return result;
		} // SingleFileSearch
		
		private static string InitialException (ref Exception e) 
		{
			// Walks the InnerException chain and keeps the innermost message. For an exception
			// that wraps another, the wrapped exception's message is returned.
			Exception ee = e;
			string result = e.Message;
			do {
				ee = ee.InnerException;
				if (ee != null)
					result = ee.Message;
			}while(ee != null);
			return result;
		} //  InitialException

		private static string SingleDirSearch(string searchText, string pathText, string fileMaskText, tGrepOptions options, ref int count) 
		{ 
			string result = "";
			
			// Any incoming total is discarded. Callers pass a fresh local and add it themselves.
			count = 0;

			// prepare regular expressions if necessary
			Regex regex = null;
			RegexOptions regexOptions;
			if ( (options & tGrepOptions.goRegularExpressions) > 0 ) 
			{
				regexOptions = RegexOptions.None;
				if ((options & tGrepOptions.goIgnoreCase) > 0 )
					regexOptions |= RegexOptions.IgnoreCase;
				// The regex is built once per directory. An invalid pattern throws here, before
				// any file is read.
				regex = new Regex (searchText, regexOptions);
			}

			// search the directory for the mask pattern
			string[] fileNames = Directory.GetFiles (pathText, fileMaskText);
			for (int CurrentFile = 0; CurrentFile < fileNames.GetLength(0); ++CurrentFile) 
			{
				try
				{
					// The same count reference is passed to every file, so matches add up across
					// the directory.
					result +=	SingleFileSearch (ref regex, searchText, fileNames[CurrentFile], options, ref count);
				}
				catch (Exception e) 
				{
					result = result + LBREAK + fileNames[CurrentFile] + " > exception: " + InitialException(ref e) + LBREAK + LBREAK;
				}
			} // for
			return result;
		} // SingleDirSearch

		private static string LBREAK = System.Environment.NewLine;

	} // Grep
}
