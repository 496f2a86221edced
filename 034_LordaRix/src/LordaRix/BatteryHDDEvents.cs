/*
 * Plain data holders. Event carries one logged component event with every field kept as a string,
 * and BatteryHDDEvents wraps a list of such events. Neither type parses, validates or converts any
 * value.
 */
using System.Collections.Generic;

namespace LordaRix
{
    public class Event
    {
        public string Index { get; set; }
        public string Category { get; set; }
        public string ComponentSN { get; set; }
        public string Value { get; set; }
        public string EventDate { get; set; }
        public string ErrorId { get; set; }
        public string FailureId { get; set; }
        public string Data { get; set; }
        public Event() { }
    }
    public class BatteryHDDEvents
    {
        /// <summary>
        /// Stays null until a caller assigns it, because the parameterless constructor does not
        /// create a list.
        /// </summary>
        public IList<Event> Events { get; set; }

        public BatteryHDDEvents() { }
    }
}
