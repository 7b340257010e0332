/*
 * Parameterless marker attribute for fields only; it carries no data.
 */
using System;

namespace ElriNix.CSV
{
    [AttributeUsage (AttributeTargets.Field)]
    public class EtCSVIgnoreAttribute : Attribute
    {
        public EtCSVIgnoreAttribute ()
        {
        }
    }

}
