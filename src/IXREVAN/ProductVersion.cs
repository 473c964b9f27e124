namespace IXREVAN
{
    public static class ProductVersion
    {
        public const string MAJOR = "8";
        public const string MINOR = "0";
        public const string RELEASE = "2";
        public const string BUILD = "1261";

        public const string VERSION = MAJOR + "." + MINOR + "." + RELEASE + "." + BUILD;
        public const string MAJOR_RELEASE = "26.06.2020";
    }

    public static class VendorInfoConstants
    {
        public const string BRAND = "IXREVAN";
        public const string REGISTERED_BRAND = "IXREVAN ehf.";
        public const string COMPANY = "IXREVAN Software";
        public const string COPYRIGHT = "Copyright © 2001 - 2020 IXREVAN. All rights reserved.";

        public const string SALES_EMAIL = "sales@vendor.example";
        public const string SUPPORT_EMAIL = "support@vendor.example";
        public const string SUPPORT_URL = "http://vendor.example/support";

        public const string SITE = "http://vendor.example";
        public const string SITE_LABEL = "vendor.example";

        public const string EXTEND_EVALUATION_URL = "http://vendor.example/support/extend-evaluation";
    }
}
