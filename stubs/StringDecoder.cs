// Stand-in for the product's string decoder. The product hides its own strings (the product
// tables of UserAreaFunctions) and they stay hidden: this decodes nothing and returns a token
// unique to each id, its number as text, so that the library builds and its tables have keys.
internal static class StringDecoder
{
    public static string DecryptString(int id)
    {
        return id.ToString();
    }
}
