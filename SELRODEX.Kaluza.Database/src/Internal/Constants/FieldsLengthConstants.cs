// NOTE: The fields length defined here should be consistent with the data model in Database

namespace SELRODEX.Kaluza.Database.Internal.Constants {

    /*
    Default length for GUID:
    8-4-4-4-12 = 36
    */
    internal static class FieldsLengthConstants
    {
        // note: IdOfGuidNString is length of Id in UTF8 string. 
        //       For Id production, it's recommended to use Base64UuidAdapter.ToString()
        //       which can produce a length of 22 in UTF8 string.
        public const int IdOfGuidNString = 32;

        /// <summary>
        /// Keep these lengths the same as the column sizes in the database model. A mismatch lets
        /// values through here that the database then truncates or rejects.
        /// </summary>
        public const int Username = 100;
        public const int FullName = 256;

        public const int RoleName = 100;
        public const int Description = 256;

        public const int PermissionResourceName = 100;

        public const int AccountPolicyPropName = 64;

        public const int UserConfigName = 256;
    }

}
