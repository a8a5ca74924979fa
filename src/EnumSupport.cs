using System;
using System.ComponentModel;
using System.Linq;

namespace SupportLib
{
    public class EnumSupport
    {
        public EnumSupport()
        {
        }

        /// <summary>
        /// Returns the first DescriptionAttribute text on the enum member, or the member name when
        /// it has none.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            var fi = value.GetType().GetField(value.ToString());

            var attributes =
                (DescriptionAttribute[])fi?.GetCustomAttributes(typeof(DescriptionAttribute), false);

            // A combined flags value or an undefined number has no matching field, so fi is null
            // there and the name text is returned.
            if (attributes != null && attributes.Length > 0)
                return attributes.First().Description;

            return value.ToString();
        }
    }
}
