/*
 * Carries an optional due date and a flag allowing retrials.
 */
using System;
using ServiceStack;

namespace cyvivan.Connect.ServiceInterface
{
    public class PulishOptions
    {
        public DateTime? DueDate { get; set; }

        public bool AllowRetrials { get; set; }
    }
}
