// Stand-in for the product's hidden-string table (EncodedStrings.Get), which is not part of these
// sources. The real texts stay hidden: this stand-in decodes nothing and returns the id as text,
// so code that needs a real text (ErrorReportSender's request) cannot do its real work here.
internal static class EncodedStrings
{
	public static string Get(int id)
	{
		return id.ToString();
	}
}
