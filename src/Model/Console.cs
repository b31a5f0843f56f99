/*
 * A plain data class for a console, with On and Off triples of a yellow timeout, a red timeout and
 * a color, and only modifier audit fields. Its name clashes with System.Console, which is why
 * Program aliases Console.
 */
using System;

namespace Model
{
    /// <summary>
    /// 控制台
    /// </summary>
    public class Console
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Organization { get; set; }
        public string Description { get; set; }
        public string HelpText { get; set; }
        public int OnYellowTimeout { get; set; }
        public int OnRedTimeout { get; set; }
        public string OnColor { get; set; }
        public int OffYellowTimeout { get; set; }
        public int OffRedTimeout { get; set; }
        public string OffColor { get; set; }
        public int Modifier { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
