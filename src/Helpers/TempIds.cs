/*
 * Hands out ever-decreasing negative ids: -1, -2, -3, per process.
 */
namespace Welronia.Fpsico.Helpers
{
    public static class TempIds
    {
        private static int _lastId;

        public static int GetId()
        {
            return --_lastId;
        }
    }
}
