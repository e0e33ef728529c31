/*
 * Extension that casts a dealer type integer straight to the Collector enum; an integer with no
 * matching member still casts, without error.
 */
namespace Interfaces.DB.Enums
{
    using System;

    public static class Converter
    {
        public static Collector ConvertToCollector(this int dealerTypeId)
        {
            return (Collector) dealerTypeId;
        }
    }
}
