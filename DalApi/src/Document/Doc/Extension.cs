/*
 * Wraps Math.Round, which rounds midpoints to even, as a chainable extension.
 */
using System;

namespace DalApi.Document.Doc
{
    public static class Extension
    {
        public static double Round(this double num, int digits)
        {
            return Math.Round(num, digits);
        }
    }
}
