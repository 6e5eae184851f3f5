namespace EldaTor
{
    /// <summary>
    /// Hands out one lazily created EldaTor instance; the check is not locked.
    /// </summary>
    class LibManager
    {
        static EldaTor _eldator;
        public static EldaTor getEldaTorInstance() {
            if (_eldator == null)
            {
                _eldator = new EldaTor();
            }
            return _eldator;
        }
    }
}
