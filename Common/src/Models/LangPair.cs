/*
 * Pairs a language name with the text shown for it.
 */
namespace Common.Models
{
	public class LangPair
	{
		public string Name { get; set; }
		public string DisplayName { get; set; }
	}
}
