// Stand-in for the Xbox 360's Thread.SetProcessorAffinity: a PC schedules threads itself, so it
// does nothing.
namespace System.Threading
{
    public static class ThreadAffinity
    {
        public static void SetProcessorAffinity(this Thread thread, params int[] processors) { }
    }
}
