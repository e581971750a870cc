/*
 * Holds the fields parsed from an EMS login reply and decides whether the login succeeded. IsValid
 * needs a non-empty session id and a status of exactly ok; Equals and GetHashCode compare all four
 * properties.
 */
namespace SELRODEX.License.Activation.Internal
{
    internal class EmsLoginResponse
    {
        private const string SuccessStatusValue = "ok";

        public string RedirectToUserReg { get; set; }

        public int RegRequired { get; set; }

        public string SessionId { get; set; }

        public string Status { get; set; }

        public bool IsValid
        {
            get
            {
                // The comparison is ordinal and case-sensitive, so a status of OK makes the login
                // invalid.
                return !string.IsNullOrEmpty(SessionId) && Status == SuccessStatusValue;
            }
        }

        public override bool Equals(object obj)
        {
            var target = obj as EmsLoginResponse;
            if (target == null)
            {
                return false;
            }

            return RedirectToUserReg == target.RedirectToUserReg
                && RegRequired == target.RegRequired
                && SessionId == target.SessionId
                && Status == target.Status;
        }

        public override int GetHashCode()
        {
            // Null strings hash like empty ones so no call throws; null and empty then collide,
            // which Equals still tells apart.
            return (RedirectToUserReg ?? string.Empty).GetHashCode()
                 ^ RegRequired.GetHashCode()
                 ^ (SessionId ?? string.Empty).GetHashCode()
                 ^ (Status ?? string.Empty).GetHashCode();
        }
    }
}
