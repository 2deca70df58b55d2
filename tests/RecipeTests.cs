/*
 * Checks Recipe equality rules: which URL differences Equals ignores, that EqualsMinusCache skips
 * only the HTML cache, and that CopyFromRecipe makes two recipes equal.
 */
using Xunit;

namespace RecipeManagerNamespace
{
	public class RecipeTests
	{
		/// <summary>
		/// Fixes the id, notes and other text, so tests vary only URL, title, cache and tags.
		/// </summary>
		static Recipe MakeRecipe(string url, string title, string htmlCache, params string[] tags)
		{
			return new Recipe(7, url, title, "notes", htmlCache, "soup leek", tags);
		}

		[Fact]
		public void EqualsMatchesUrlVariantsOnly()
		{
			// An http or https scheme, letter case, a leading www and a trailing slash are
			// ignored, while path, title and each tag still count, and a missing tag makes the
			// recipes unequal.
			Recipe recipe = MakeRecipe("http://www.example.com/soup/", "Soup", "<html>", "dinner", "quick");
			Assert.True(recipe.Equals(MakeRecipe("https://www.example.com/soup", "Soup", "<html>", "dinner", "quick")));
			Assert.True(recipe.Equals(MakeRecipe("HTTPS://example.com/soup/", "Soup", "<html>", "dinner", "quick")));
			Assert.True(recipe.Equals(MakeRecipe("Http://WWW.example.com/soup", "Soup", "<html>", "dinner", "quick")));
			Assert.False(recipe.Equals(MakeRecipe("http://www.example.com/stew/", "Soup", "<html>", "dinner", "quick")));
			Assert.False(recipe.Equals(MakeRecipe("http://www.example.com/soup/", "Soup", "<html>", "dinner", "slow")));
			Assert.False(recipe.Equals(MakeRecipe("http://www.example.com/soup/", "Soup", "<html>", "dinner")));
			Assert.False(recipe.Equals(MakeRecipe("http://www.example.com/soup/", "Stew", "<html>", "dinner", "quick")));
		}

		[Fact]
		public void EqualsMinusCacheIgnoresHtmlCache()
		{
			// A URL with no scheme still matches the https form once the cache is ignored.
			Recipe recipe = MakeRecipe("example.com/soup", "Soup", "<html>", "dinner");
			Recipe otherCache = MakeRecipe("https://example.com/soup/", "Soup", "<html>changed", "dinner");
			Assert.False(recipe.Equals(otherCache));
			Assert.True(recipe.EqualsMinusCache(otherCache));
			Assert.False(recipe.EqualsMinusCache(MakeRecipe("https://example.com/soup/", "Soup", "<html>changed", "lunch")));
		}

		[Fact]
		public void CopyFromRecipeMakesRecipesEqual()
		{
			Recipe recipe = MakeRecipe("example.com/soup", "Soup", "<html>", "dinner");
			Recipe source = new Recipe(9, "example.com/stew", "Stew", "other notes", "<p>", "stew beef", new string[] { "lunch", "slow" });
			Assert.False(recipe.Equals(source));
			// Returns true, and afterwards Equals holds even though the id and notes differed.
			Assert.True(recipe.CopyFromRecipe(source));
			Assert.True(recipe.Equals(source));
		}
	}
}
