/*
 * Holds a referred user's name, registration time and totals in in-app currency and rubles.
 */
using System;

namespace DataTransferObjectsLib
{
    public class ReferalDto
    {
        public string Name { get; set; }
        public decimal TotalInAppCurrency { get; set; }
        public decimal TotalRubles { get; set; }
        public DateTimeOffset DateRegistered { get; set; }
    }
}
