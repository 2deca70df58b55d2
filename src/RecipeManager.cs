using System.Text.RegularExpressions;

namespace RecipeManagerNamespace
{
	class RecipeManager
	{
		// Replace every occurrence of search, whatever its letter case, with replacement taken literally
		public static string ReplaceCaseInsensitive(string input, string search, string replacement)
		{
			return Regex.Replace(input, Regex.Escape(search), match => replacement, RegexOptions.IgnoreCase);
		}
	}
}
