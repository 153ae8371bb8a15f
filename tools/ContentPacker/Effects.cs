namespace ContentPacker
{
    static class Effects
    {
        public static void Build(string source, string output) { }
    }
}
