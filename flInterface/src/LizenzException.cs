/*
 * Exception that always carries one fixed message about missing licence data.
 */
using System;

namespace flInterface
{
    [Serializable]
    public class LizenzException : Exception
    {
        public LizenzException() : base( "Keine gültigen Lizenzdaten")
        {
        }

    }
}
