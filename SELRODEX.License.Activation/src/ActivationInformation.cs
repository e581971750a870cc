namespace SELRODEX.License.Activation
{
    using System;
    using Aladdin.HASP;

    /// <summary>
    /// Activation information.
    /// </summary>
    public class ActivationInformation
    {
        /// <summary>
        /// Gets or sets the vendor code.
        /// </summary>
        /// <value>The vendor code.</value>
        public string SentinelVendorCode { get; set; }

        /// <summary>
        /// Gets or sets the remote activation server address.
        /// </summary>
        /// <value>
        /// The remote activation server address.
        /// </value>
        public string ActivationServerAddress { get; set; }

        /// <summary>
        /// Gets or sets the key of the product.
        /// </summary>
        /// <value>The key of the product.</value>
        public string ProductKey { get; set; }

        /// <summary>
        /// Gets or sets the C2V collector to generate C2V
        /// </summary>
        /// <value>
        /// A <see cref="C2VCollector"/>.
        /// </value>
        public Func<Tuple<HaspStatus, string>> C2VCollector { get; set; }

        /// <summary>
        /// Gets or sets the customer.
        /// </summary>
        /// <value>
        /// The customer.
        /// </value>
        public Customer CustomerInfo { get; set; }
    }
}
