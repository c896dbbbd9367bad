/*
 * Carries no data and can be placed at most once on any single property.
 */
using System;

namespace OCService.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class EncryptAttribute : Attribute
    {
        public EncryptAttribute()
        {
        }
    }
}
