/*
 * Describes one hardware unit attached to a sale: its identity, display name, last usage date,
 * activation state and encoded hardware file. Two instances are equal when their Id strings are
 * equal.
 */
using System;
using System.Diagnostics;

namespace SupportLib
{
    [DebuggerDisplay("Id = {Id}, Name = {Name}, IsActivated = {IsActivated}")]
    public class HardwareDescription : IEquatable<HardwareDescription>
    {
        public HardwareDescription()
        { }

        public string Id { get; set; }

        public string Name { get; set; }

        public DateTime UsageDate { get; set; }

        public bool IsActivated { get; set; }

        public string Base64FileContent { get; set; }

        public bool Equals(HardwareDescription other)
        {
            // Only Id is compared, so List<HardwareDescription>.Contains, which uses this method,
            // finds a unit by Id even when the other fields differ.
            return Id == other.Id;
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}", Name ?? string.Empty, IsActivated);
        }
    }
}
