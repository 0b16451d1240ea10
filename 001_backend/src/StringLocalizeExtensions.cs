/// <summary>
/// Localization of texts given in code. No translation source ships, so a term reads as itself.
/// </summary>
public static class StringLocalizeExtensions
{
    public static string Localize(this string term)
    {
        return term;
    }
}
