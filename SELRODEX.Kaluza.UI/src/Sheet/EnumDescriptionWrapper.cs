using System;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Encapsulates an <see cref="Enum"/> value along with its description.
    /// </summary>
    public class EnumDescriptionWrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EnumDescriptionWrapper" /> class.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="description">he description.</param>
        public EnumDescriptionWrapper(Enum value, string description)
        {
            this.Value = value;
            this.Description = description;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public Enum Value { get; private set; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; private set; }
    }
}
