/*
 * Holds a customer's first name, last name and email and renders them into a fixed customer XML
 * document for the activation web service. Only the defaultContact block carries these values;
 * every other element of the template is a constant or left empty.
 */
using System.Text;
using System.Security.Cryptography;
using SELRODEX.License.Licensing;

namespace SELRODEX.License.Activation
{
    /// <summary>
    /// Customer datatype for activation service
    /// </summary>
    public class Customer
    {
        string _FirstName = string.Empty;
        string _LastName = string.Empty;
        string _Email = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="firstName"></param>
        /// <param name="lastName"></param>
        /// <param name="email"></param>
        public Customer(string firstName, string lastName, string email)
        {
            // Arguments are stored as given, with no trimming or validation; a null stays null and
            // later renders as an empty element, since string concatenation treats null as empty.
            this._Email = email;
            this._FirstName = firstName;
            this._LastName = lastName;
        }

        /// <summary>
        /// Convert the current information to Web Service's xml
        /// </summary>
        /// <returns>The xml document in string format</returns>
        public string ToWSXml()
        {
            // The document is assembled as text, so nothing is entity-escaped: the email goes in
            // unchanged, while the names sit in CDATA sections so characters such as < or & in
            // them stay literal.
            StringBuilder customerDoc = new StringBuilder();
            // Each line carries an explicit \n plus the newline AppendLine adds, so elements are
            // separated by blank lines; between elements an XML parser sees only whitespace.
            customerDoc.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
            customerDoc.AppendLine("<customer xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\n");
            customerDoc.AppendLine("    xsi:noNamespaceSchemaLocation=\"../xsd/customer.xsd\">\n");
            // The customer type is fixed to ind, shipping mirrors billing, and the name, phone and
            // address fields are sent empty.
            customerDoc.AppendLine("    <type>ind</type>\n");
            customerDoc.AppendLine("    <name></name>\n");
            customerDoc.AppendLine("    <enabled>true</enabled>\n");
            customerDoc.AppendLine("    <description></description>\n");
            customerDoc.AppendLine("    <crmId></crmId>\n");
            customerDoc.AppendLine("    <refId></refId>\n");
            customerDoc.AppendLine("    <phone></phone>\n");
            customerDoc.AppendLine("    <fax></fax>\n");
            customerDoc.AppendLine("    <addresses>\n");
            customerDoc.AppendLine("        <shippingSameAsBilling>true</shippingSameAsBilling>\n");
            customerDoc.AppendLine("        <address>\n");
            customerDoc.AppendLine("                  <type>billing</type>\n");
            customerDoc.AppendLine("                  <street></street>\n");
            customerDoc.AppendLine("                  <city></city>\n");
            customerDoc.AppendLine("                  <state></state>\n");
            customerDoc.AppendLine("                  <country></country>\n");
            customerDoc.AppendLine("                  <zip></zip>\n");
            customerDoc.AppendLine("        </address>\n");
            customerDoc.AppendLine("    </addresses>\n");
            customerDoc.AppendLine("    <defaultContact>\n");
            customerDoc.AppendLine("        <emailId>" + this._Email + "</emailId>\n");
            // For example, first name Ann gives <firstName><![CDATA[Ann]]></firstName>, and a null
            // last name gives <lastName><![CDATA[]]></lastName>.
            customerDoc.AppendLine("        <firstName><![CDATA[" + this._FirstName + "]]></firstName>\n");
            customerDoc.AppendLine("        <middleName></middleName>\n");
            customerDoc.AppendLine("       <lastName><![CDATA[" + this._LastName + "]]></lastName>\n");
            customerDoc.AppendLine("        <locale></locale>\n");
            customerDoc.AppendLine("    </defaultContact>\n");
            customerDoc.AppendLine("</customer>\n");

            return customerDoc.ToString();
        }       
     
    }
}
