/*
 * Parameterless marker attribute for methods only; it carries no data.
 */
using System;

namespace ElriNix.CSV
{
    [AttributeUsage (AttributeTargets.Method)]
    public class EtCSVExportHandlerAttribute : Attribute
    {
        public EtCSVExportHandlerAttribute ()
        {
        }
    }

}
