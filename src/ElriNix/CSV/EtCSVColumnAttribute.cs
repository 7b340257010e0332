/*
 * Attribute for fields only that stores the name passed as rowName and exposes it through
 * columnName.
 */
using System;

namespace ElriNix.CSV
{
    [AttributeUsage (AttributeTargets.Field)]
    public class EtCSVColumnAttribute : Attribute
    {
        public EtCSVColumnAttribute (string rowName)
        {
            columnName = rowName;
        }

        public string columnName
        {
            get;
            private set;
        }
    }

}
