/*
 * Shapes for deserialized responses. OauthReturnCodes keeps the token response's lower-case field
 * names, and GetRSClient reads access_token, expires_in (in seconds) and token_type from it.
 */
using System;

namespace IxroNor {
    public class OauthReturnCodes {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public Int32 expires_in { get; set; }
        public string token_type { get; set; }
        public string scope { get; set; }
    }
    public class ELDANORCompany {
        public String CompanyName { get; set; }
    }
    public class ELDANORPerson {
        public String EmailAddress { get; set; }
    }
}
