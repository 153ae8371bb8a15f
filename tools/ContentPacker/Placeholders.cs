namespace ContentPacker
{
    static class Placeholders
    {
        public static void Build(string source, string output) { }
    }
}
