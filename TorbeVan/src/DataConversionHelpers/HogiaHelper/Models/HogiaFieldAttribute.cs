/*
 * Attribute naming the field a property is written as, overriding the property's own name in the
 * export.
 */
using System;

namespace TorbeVan.DataConversionHelpers.HogiaHelper.Models
{
    [AttributeUsageAttribute(AttributeTargets.Property, Inherited = true)]
    public class HogiaFieldAttribute : Attribute
    {
        public string FieldName { get; set; }

        public HogiaFieldAttribute(string name)
        {
            FieldName = name;
        }
    }
}
