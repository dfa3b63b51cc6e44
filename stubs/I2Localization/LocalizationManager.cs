// Stand-in for I2 Localization's LocalizationManager: terms read from Resources/I2Languages.csv
// (header "Key,<language>,<language>,...", CSV with quoted fields), the current language and the
// list of languages. An unknown term gives the term itself back, so the text shows the key.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		static List<string> s_Languages;
		static Dictionary<string, string[]> s_Terms;
		static string s_CurrentLanguage;

		/// <summary>
		/// The language the terms are given in; the first language of the sheet until set. Setting a
		/// language the sheet does not have (any case) leaves the current one unchanged.
		/// </summary>
		public static string CurrentLanguage
		{
			get
			{
				Load();
				return s_CurrentLanguage;
			}
			set
			{
				Load();
				string found = s_Languages.Find(l => string.Equals(l, value, StringComparison.OrdinalIgnoreCase));
				if (found != null) s_CurrentLanguage = found;
				else Debug.LogWarning("Localization: language '" + value + "' is not in the sheet; staying with " + s_CurrentLanguage);
			}
		}

		public static List<string> GetAllLanguages()
		{
			Load();
			return new List<string>(s_Languages);
		}

		/// <summary>The term in the current language (falling back to the first language when empty); an unknown term comes back as given.</summary>
		public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0)
		{
			Load();
			if (Term == null || !s_Terms.TryGetValue(Term, out string[] row)) return Term;
			int index = s_Languages.IndexOf(s_CurrentLanguage);
			string text = index >= 0 && index < row.Length ? row[index] : "";
			if (string.IsNullOrEmpty(text) && row.Length > 0) text = row[0];
			return text;
		}

		/// <summary>Stand-in only: forgets the sheet and the current language (between tests; called from StandIn.PlugIns.Reset).</summary>
		internal static void StandInReset()
		{
			s_Languages = null;
			s_Terms = null;
			s_CurrentLanguage = null;
		}

		static void Load()
		{
			if (s_Terms != null) return;
			s_Languages = new List<string>();
			s_Terms = new Dictionary<string, string[]>();
			var asset = Resources.Load("I2Languages", typeof(TextAsset)) as TextAsset;
			if (asset == null)
			{
				Debug.LogWarning("Localization: Resources/I2Languages not found");
				s_CurrentLanguage = "English";
				return;
			}
			List<List<string>> rows = ParseCsv(asset.text);
			if (rows.Count > 0)
				for (int i = 1; i < rows[0].Count; ++i) s_Languages.Add(rows[0][i].Trim());
			for (int r = 1; r < rows.Count; ++r)
			{
				List<string> row = rows[r];
				if (row.Count == 0 || string.IsNullOrEmpty(row[0])) continue;
				s_Terms[row[0]] = row.GetRange(1, row.Count - 1).ToArray();
			}
			s_CurrentLanguage = s_Languages.Count > 0 ? s_Languages[0] : "English";
		}

		/// <summary>Rows of fields; a quoted field may hold commas, line breaks and doubled quotes.</summary>
		static List<List<string>> ParseCsv(string text)
		{
			var rows = new List<List<string>>();
			var row = new List<string>();
			var field = new StringBuilder();
			bool quoted = false, any = false;
			for (int i = 0; i < text.Length; ++i)
			{
				char c = text[i];
				if (quoted)
				{
					if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); ++i; }
					else if (c == '"') quoted = false;
					else field.Append(c);
					continue;
				}
				switch (c)
				{
					case '"':
						quoted = true;
						any = true;
						break;
					case ',':
						row.Add(field.ToString());
						field.Clear();
						any = true;
						break;
					case '\r':
						break;
					case '\n':
						if (any || field.Length > 0) row.Add(field.ToString());
						if (row.Count > 0) rows.Add(row);
						row = new List<string>();
						field.Clear();
						any = false;
						break;
					default:
						field.Append(c);
						any = true;
						break;
				}
			}
			if (any || field.Length > 0) row.Add(field.ToString());
			if (row.Count > 0) rows.Add(row);
			return rows;
		}
	}
}
