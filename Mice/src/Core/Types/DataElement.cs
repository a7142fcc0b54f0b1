/*
 * Holds one value as a string, together with the column name it came from and the Type it is meant
 * to have; nothing here converts or checks the value.
 */
using System;

namespace Mice.Core.Types
{
    internal class DataElement
    {
        public Type DataType { get; set; }
        public string ColumnName { get; set; }
        public string Value { get; set; }

        public DataElement(Type type, string columnName, string value)
        {
            DataType = type;
            ColumnName = columnName;
            Value = value; 
        }
    }
}
