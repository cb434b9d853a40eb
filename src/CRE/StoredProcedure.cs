using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace Sage.Data.CRE
{
	/// <summary>
	/// One xSQL procedure definition, "Create Procedure name(@p System.String, ...) as statement",
	/// with the tables and select fields of its statement.
	/// </summary>
	public class StoredProcedure
	{
		private static readonly Regex _definitionRegex = new Regex(@"^\s*Create\s+Procedure\s+(?<name>[^\s(]+)\s*(?:\((?<params>[^)]*)\))?\s*as\s+(?<statement>.*?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static readonly Regex _selectRegex = new Regex(@"^\s*SELECT\s+(?<fields>.*?)\s+FROM\s+(?<from>.*?)(?=\s+(?:WHERE|ORDER\s+BY|GROUP\s+BY|HAVING)\b|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static readonly Regex _joinRegex = new Regex(@"\b(?:(?:INNER|LEFT|RIGHT|FULL|CROSS)\s+(?:OUTER\s+)?)?JOIN\b", RegexOptions.IgnoreCase);
		private static readonly Regex _aliasRegex = new Regex(@"^(?<field>.*?\S)\s+(?:AS\s+)?(?<alias>[^\s().]+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static readonly char[] _quotes = new char[] { '"', '[', ']', '`' };

		/// <summary>The procedure name.</summary>
		public string Name;
		/// <summary>The parameters in order, as DictionaryEntry (key: name such as "@p", value: .NET type name).</summary>
		public ArrayList Parameters = new ArrayList();
		/// <summary>The SQL after "as".</summary>
		public string Statement;
		/// <summary>The whole definition text.</summary>
		public string Definition;
		/// <summary>The tables named after FROM and JOIN, in order.</summary>
		public ArrayList TableNames = new ArrayList();
		/// <summary>The select list's fields as written, without their aliases.</summary>
		public StringCollection SelectFields = new StringCollection();

		// (field, alias) pairs of the aliased select fields, in order
		private ArrayList _aliases = new ArrayList();

		/// <summary>
		/// Parses one definition; throws a DataException when the text is no definition.
		/// </summary>
		internal StoredProcedure(string definition)
		{
			Match m = _definitionRegex.Match(definition);
			if (!m.Success)
			{
				throw new System.Data.DataException("Not a procedure definition: " + definition);
			}
			Definition = definition.Trim();
			Name = m.Groups["name"].Value;
			Statement = m.Groups["statement"].Value;

			foreach (string parameter in m.Groups["params"].Value.Split(','))
			{
				string[] parts = parameter.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 2)
				{
					Parameters.Add(new DictionaryEntry(parts[0], parts[1]));
				}
			}

			Match select = _selectRegex.Match(Statement);
			if (select.Success)
			{
				foreach (string field in SplitTopLevel(select.Groups["fields"].Value))
				{
					Match alias = _aliasRegex.Match(field);
					if (alias.Success)
					{
						SelectFields.Add(alias.Groups["field"].Value);
						_aliases.Add(new DictionaryEntry(alias.Groups["field"].Value, alias.Groups["alias"].Value.Trim(_quotes)));
					}
					else
					{
						SelectFields.Add(field);
					}
				}

				// The first part holds the comma list; each later part starts with a joined table.
				string[] parts = _joinRegex.Split(select.Groups["from"].Value);
				for (int i = 0; i < parts.Length; i++)
				{
					string[] tables = (i == 0) ? parts[i].Split(',') : new string[] { parts[i] };
					foreach (string table in tables)
					{
						string[] words = table.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
						if (words.Length > 0)
						{
							TableNames.Add(words[0].Trim(_quotes));
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds field → alias for each aliased select field.
		/// </summary>
		public void GetReverseFieldAliasHash(Hashtable aliases)
		{
			foreach (DictionaryEntry entry in _aliases)
			{
				aliases[entry.Key] = entry.Value;
			}
		}

		/// <summary>
		/// The (field, alias) pairs of the aliased select fields, in order.
		/// </summary>
		internal ArrayList Aliases
		{
			get
			{
				return _aliases;
			}
		}

		// Splits at commas outside parentheses and quotes; parts are trimmed.
		private static StringCollection SplitTopLevel(string text)
		{
			StringCollection parts = new StringCollection();
			int depth = 0;
			char quote = '\0';
			int start = 0;
			for (int i = 0; i <= text.Length; i++)
			{
				char c = (i < text.Length) ? text[i] : ',';
				if (quote != '\0')
				{
					if (c == quote)
					{
						quote = '\0';
					}
				}
				else if (c == '\'' || c == '"')
				{
					quote = c;
				}
				else if (c == '(')
				{
					depth++;
				}
				else if (c == ')')
				{
					depth--;
				}
				else if (c == ',' && depth == 0)
				{
					parts.Add(text.Substring(start, i - start).Trim());
					start = i + 1;
				}
			}
			return parts;
		}
	}
}
