/*
 * Reads a saved GEO web page one character at a time. Characters inside tags are dropped; text
 * between tags is collected with repeated spaces collapsed and leading non-alphanumerics skipped.
 * At each '<', text that starts with a known label marks the next text run of two or more
 * characters as that field's value. Fields never found stay null, and noSamples stays -1. Each
 * text run is also written to the console.
 */
using System;
using System.IO;
using System.Text;
namespace com.elvanex.geo
{
	/// <summary>
	/// The title, organism, summary, experiment type and sample count read from a saved GEO web page.
	/// </summary>
	public class TempGEOParser
	{
		public string			title;
		public string			description;
		public string			organism;
		public string			experimentType;
		/// <summary>
		/// Stays -1 when no count is found or it cannot be parsed.
		/// </summary>
		public int				noSamples	= -1;
		public TempGEOParser(string fileName)
		{
			if (!System.IO.File.Exists(fileName)) 
			{
				// A missing file throws a plain Exception before any reading.
				throw new Exception("no such file " + fileName);
			}
			StreamReader		reader	= File.OpenText(fileName);
			bool				running	= true;
			bool				inText	= true;
			// Field the next text run fills: 1 title, 2 organism, 3 summary, 4 experiment type, 5
			// sample count; -1 when none.
			int					pendingField	= -1;
			StringBuilder		buffer	= new StringBuilder();
			while (running) 
			{
				int		ch	= reader.Read();
				if (ch == -1)
					break;
				// Text after a closing bracket is collected. Text inside a tag is dropped because
				// inText is false.
				if (((char)ch).Equals('>')) 
				{
					inText	= true;
					buffer	= new StringBuilder();
				}
				else if (((char)ch).Equals('<')) 
				{
					inText	= false;
					string		text	= buffer.ToString();
					// A run of one character or less leaves the field pending for the next run.
					if (pendingField != -1 && buffer.Length > 1) 
					{
						string		value	= text.Replace(System.Environment.NewLine, "");
						if (pendingField == 1) 
							title	= value;
						else if (pendingField == 2) 
							organism	= value;
						else if (pendingField == 3) 
							description	= value;
						else if (pendingField == 4) 
							experimentType	= value;
						else if (pendingField == 5) 
						{
							try 
							{
								// Takes the number before the first space, e.g. "12 samples" gives
								// 12. With no space, or no number, the exception is swallowed and
								// the value stays -1.
								noSamples	= int.Parse(value.Substring(0, value.IndexOf(' ')));
							}
							catch(Exception) 
							{
							}
						}
						pendingField		= -1;
					}
					// Checked after the pending value is stored, so one run can fill a field and
					// also set the next one.
					if (text.StartsWith("Title:"))
						pendingField		= 1;
					else if (text.StartsWith("Organism:"))
						pendingField		= 2;
					else if (text.StartsWith("Summary:"))
						pendingField		= 3;
					else if (text.StartsWith("Experiment type:"))
						pendingField		= 4;
					else if (text.StartsWith("analysis"))
						pendingField		= 5;

					System.Console.WriteLine(buffer.ToString());
					buffer	= new StringBuilder();

				}
				else if (inText)
				{
					// Collapses runs of separator characters to the first one; the next check does
					// the same for whitespace.
					if (buffer.Length > 0 
						&& char.IsSeparator((char)ch) 
						&& char.IsSeparator(
						buffer[buffer.Length - 1]))
						continue;

					if (buffer.Length > 0 
						&& char.IsWhiteSpace((char)ch)
						&& char.IsWhiteSpace(
						buffer[buffer.Length - 1]))
						continue;
					// A run always begins with a letter or digit.
					if (buffer.Length == 0
						&& !char.IsLetterOrDigit((char)ch))
						continue;
				
					buffer.Append((char)ch);
				}

			}
			reader.Close();
		}
	}
}
