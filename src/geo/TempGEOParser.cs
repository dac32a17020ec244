using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
namespace com.elvanex.geo
{
	/// <summary>
	/// Summary description for TempGEOParser.
	/// </summary>
	public class TempGEOParser
	{
		public string			title;
		public string			description;
		public string			organism;
		public string			experimentType;
		public int				noSamples	= -1;
		/// <summary>
		/// Reads text between tags of a saved page. A tag text beginning with a label such as
		/// "Title:" marks the next text run as that field's value.
		/// </summary>
		public TempGEOParser(string fileName)
		{
			if (!System.IO.File.Exists(fileName)) 
			{
				throw new Exception("no such file " + fileName);
			}
			StreamReader		r		= File.OpenText(fileName);
			bool				running	= true;
			bool				ignore	= true;
			int					badge	= -1;
			StringBuilder		buffer	= new StringBuilder();
			while (running) 
			{
				int		ch	= r.Read();
				if (ch == -1)
					break;
				// Text after a closing bracket is collected. Text inside a tag is dropped because
				// ignore is false.
				if (((char)ch).Equals('>')) 
				{
					ignore	= true;
					buffer	= new StringBuilder();
				}
				else if (((char)ch).Equals('<')) 
				{
					ignore	= false;
					string		x	= buffer.ToString();
					// Only text runs longer than one character can become a field value. The label
					// stays pending until such a run arrives.
					if (badge != -1 && buffer.Length > 1) 
					{
						string		y	= buffer.ToString();
						y = y.Replace(System.Environment.NewLine, "");
						if (badge == 1) 
							title	= y;
						else if (badge == 2) 
							organism	= y;
						else if (badge == 3) 
							description	= y;
						else if (badge == 4) 
							experimentType	= y;
						else if (badge == 5) 
						{
							try 
							{
								// The sample count is the number before the first space, for
								// example "12 samples" gives 12. If there is no number, noSamples
								// stays at -1.
								y	= y.Substring(0, y.IndexOf(' '));
								noSamples	= int.Parse(y);
							}
							catch(Exception) 
							{
							}
						}
						badge		= -1;
					}
					if (x.StartsWith("Title:"))
						badge		= 1;
					else if (x.StartsWith("Organism:"))
						badge		= 2;
					else if (x.StartsWith("Summary:"))
						badge		= 3;
					else if (x.StartsWith("Experiment type:"))
						badge		= 4;
					else if (x.StartsWith("analysis"))
						badge		= 5;

					System.Console.WriteLine(buffer.ToString());
					buffer	= new StringBuilder();

				}
				else if (ignore)
				{
					// Collapses runs of separators and runs of whitespace into their first
					// character. Leading characters that are not letters or digits are dropped.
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
					if (buffer.Length == 0
						&& !char.IsLetterOrDigit((char)ch))
						continue;
				
					buffer.Append((char)ch);
				}

			}
			r.Close();
		}
	}
}
