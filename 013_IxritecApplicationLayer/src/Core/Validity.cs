/*
 * Holds an optional validity period and an optional count of remaining days.
 */
using System;

namespace Ixritec.ApplicationLayer.Core
{
    public class Validity
    {
        public DateTime? From { get; set; }
        public DateTime? Till { get; set; }
        public uint? DaysLeft { get; set; }
    }
}
