/*
 * Pairs a display description with an arbitrary object value, both freely settable.
 */
using System;

namespace Talvevan.EZZone.UI.Infrastructure
{
    /// <summary>
    /// EnumerationMember
    /// </summary>
    public class EnumerationMember
    {
        public String Description { get; set; }
        public Object Value { get; set; }
    }
}
