/*
 * Declares an internal attribute that takes one string argument and neither stores nor uses it.
 */
using System;

namespace LicenseManager
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
