/*
 * Holds one numeric value with the time it was measured.
 */
using System;
using System.Runtime.CompilerServices;

namespace BriraVo.Visualizations
{
    public class DateTimeMeasure
    {
        public DateTime TimeStamp { get; set; }

        public double Value { get; set; }
    }
}
