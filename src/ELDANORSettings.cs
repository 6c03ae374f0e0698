/*
 * Holds process-wide static settings: service and log names, a catalogue of stat codes with
 * filtered views, install information read from the registry, look-back windows kept in the
 * executable's appSettings, and a factory for REST clients that share one cached OAuth access
 * token. The type initializer runs the field initializers in textual order and then the static
 * constructor. So the first touch of any member reads the registry, and a failure there surfaces
 * as TypeInitializationException. The look-back getters and GetRSClient read current state on
 * every call.
 */
using Microsoft.Win32;
using RestSharp;
using RestSharp.Authenticators;
using System;using System.Linq;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Configuration;
using System.Net;

namespace IxroNor {
    public class ELDANORSettings {
        public static readonly string ELDANORServiceName = "ELDANORDentrixService";
        public static readonly string ELDANOREventLog = "Application";
        /// <summary>
        /// Resolved once, during type initialization, to the folder that holds the executing
        /// assembly rather than the working directory, so changing the working directory later does
        /// not move this file.
        /// </summary>
        public static readonly string ELDANORFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ELDANORDentrixLog.umslog");
        public static readonly string ELDANORErrorTableName = "ELDANORErrors";
        public static readonly string ELDANORStatTableName = "ELDANORValues";

        public static readonly string DentrixShortCode = "DENTRIX";
        public static readonly string DentrixUserName = "DENTRIX_USER_NAME";
        public static readonly string DentrixPassword = "<DENTRIX_PASSWORD>";
        public static readonly string DentrixEncryptionKey = "<DENTRIX_ENCRYPTION_KEY>";
        public static readonly string DentrixDecryptionKey = "<DENTRIX_DECRYPTION_KEY>";
        public static readonly string DTXREGISTRY32 = @"Software\Dentrix Dental Systems, Inc.\Dentrix";
        public static readonly string DTXREGISTRY64 = @"Software\Wow6432Node\Dentrix Dental Systems, Inc.\Dentrix";

        /// <summary>
        /// Maps each stat code to its display name. The filtered views below match keys by
        /// substring, so the suffix of a new code decides which view lists it. Dictionary.Add
        /// throws on a repeated key, and that would fail the whole type initializer.
        /// </summary>
        public static Dictionary<string, string> ELDANORDentrixStatsAvailable { get; protected set; }
        static ELDANORSettings() {
            ELDANORDentrixStatsAvailable = new Dictionary<string, string>();
            ELDANORDentrixStatsAvailable.Add("APPOINTMENTS", "Appointments");
            ELDANORDentrixStatsAvailable.Add("APPOINTMENTSBYDOC", "Appointments By Provider");
            ELDANORDentrixStatsAvailable.Add("APPOINTMENTSBYREFERRAL", "Appointments By Referral Source");
            ELDANORDentrixStatsAvailable.Add("OFFICEVISITS", "Office Visits");
            ELDANORDentrixStatsAvailable.Add("OFFICEVISITSBYDOC", "Office Visits By Provider");
            ELDANORDentrixStatsAvailable.Add("OFFICEVISITSBYREFERRAL", "Office Visits By Referral Source");
            ELDANORDentrixStatsAvailable.Add("NEWPATIENTS", "New Patients");
            ELDANORDentrixStatsAvailable.Add("NEWPATIENTSBYDOC", "New Patients By Provider");
            ELDANORDentrixStatsAvailable.Add("NEWPATIENTSBYREFERRAL", "New Patients By Referral Source");
            ELDANORDentrixStatsAvailable.Add("VALUEPRESENTED", "Value Presented to Patients");
            ELDANORDentrixStatsAvailable.Add("VALUEPRESENTEDBYDOC", "Value Presented to Patients By Provider");
            ELDANORDentrixStatsAvailable.Add("VALUEPRESENTEDBYREFERRAL", "Value Presented to Patients By Referral Source");
            ELDANORDentrixStatsAvailable.Add("VALUEPRESENTEDAVERAGE", "Average Value Presented to Patients");
            ELDANORDentrixStatsAvailable.Add("VALUEPRESENTEDAVERAGEBYDOC", "Average Value Presented to Patients By Provider");
            ELDANORDentrixStatsAvailable.Add("VALUEPRESENTEDAVERAGEBYREFERRAL", "Average Value Presented to Patients By Referral Source");
            ELDANORDentrixStatsAvailable.Add("GROSSPROD", "Gross Production");
            ELDANORDentrixStatsAvailable.Add("GROSSPRODBYDOC", "Gross Production By Provider");
            ELDANORDentrixStatsAvailable.Add("GROSSPRODBYREFERRAL", "Gross Production By Referral Source");
            ELDANORDentrixStatsAvailable.Add("GROSSPRODBYCODE", "Gross Production By Code");
            ELDANORDentrixStatsAvailable.Add("GROSSPRODBYCATEGORY", "Gross Production By Procedure Code Category");
            ELDANORDentrixStatsAvailable.Add("GROSSHYGIENEPROD", "Gross Production by Hygienists");
            ELDANORDentrixStatsAvailable.Add("GROSSDOCTORPROD", "Gross Production by Doctors");
            ELDANORDentrixStatsAvailable.Add("ADJUSTEDPROD", "Adjusted Production");
            ELDANORDentrixStatsAvailable.Add("ADJUSTEDPRODBYDOC", "Adjusted Production By Provider");
            ELDANORDentrixStatsAvailable.Add("ADJUSTEDPRODBYREFERRAL", "Adjusted Production By Referral Source");
            ELDANORDentrixStatsAvailable.Add("ADJUSTEDPRODBYCODE", "Adjusted Production By Code");
            ELDANORDentrixStatsAvailable.Add("ADJUSTEDPRODBYCATEGORY", "Adjusted Production By Procedure Code Category");
            ELDANORDentrixStatsAvailable.Add("ADJUSTEDHYGIENEPROD", "Adjusted Production by Hygienists");
            ELDANORDentrixStatsAvailable.Add("ADJUSTEDDOCTORPROD", "Adjusted Production by Doctors");
            ELDANORDentrixStatsAvailable.Add("COLLECTIONS", "Collections");
            ELDANORDentrixStatsAvailable.Add("COLLECTIONSBYDOC", "Collections By Provider");
            ELDANORDentrixStatsAvailable.Add("COLLECTIONSBYREFERRAL", "Collections By Referral Source");
            ELDANORDentrixStatsAvailable.Add("COLLECTIONSINSURANCE", "Insurance Collections");
            ELDANORDentrixStatsAvailable.Add("COLLECTIONSREGULAR", "Patient Collections");

            // Keys are category numbers held as strings, "1" to "14", so a lookup needs the string
            // form of the number.
            ELDANORDentrixCodeCategories = new Dictionary<string, string>();
            ELDANORDentrixCodeCategories.Add("1", "Diagnostic");
            ELDANORDentrixCodeCategories.Add("2", "Preventive");
            ELDANORDentrixCodeCategories.Add("3", "Restorative");
            ELDANORDentrixCodeCategories.Add("4", "Endodontics");
            ELDANORDentrixCodeCategories.Add("5", "Periodontics");
            ELDANORDentrixCodeCategories.Add("6", "Prosth, Remove");
            ELDANORDentrixCodeCategories.Add("7", "Maxillo Prosth");
            ELDANORDentrixCodeCategories.Add("8", "Implant Serv");
            ELDANORDentrixCodeCategories.Add("9", "Prostho, Fixed");
            ELDANORDentrixCodeCategories.Add("10", "Oral Surgery");
            ELDANORDentrixCodeCategories.Add("11", "Orthodontics");
            ELDANORDentrixCodeCategories.Add("12", "Adjunct Serv");
            ELDANORDentrixCodeCategories.Add("13", "Conditions");
            ELDANORDentrixCodeCategories.Add("14", "Other");
        }

        public static Dictionary<string, string> ELDANORDentrixCodeCategories { get; protected set; }

        /// <summary>
        /// General stats are the codes that contain none of the four suffixes; 14 of the 34 codes
        /// qualify, including GROSSHYGIENEPROD and COLLECTIONSINSURANCE. Where is lazy, so each
        /// enumeration rescans the dictionary.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> ELDANORDentrixStatsAvailableGeneral
        {
            get {
                return ELDANORDentrixStatsAvailable.Where(a => { return !a.Key.Contains("BYCODE") && !a.Key.Contains("BYDOC") && !a.Key.Contains("BYCATEGORY") && !a.Key.Contains("BYREFERRAL"); });
            }
        }
        /// <summary>
        /// Substring match, so APPOINTMENTSBYDOC and VALUEPRESENTEDAVERAGEBYDOC both qualify; 8
        /// codes in all.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> ELDANORDentrixStatsAvailableProvider
        {
            get {
                return ELDANORDentrixStatsAvailable.Where(a => { return a.Key.Contains("BYDOC"); });
            }
        }
        /// <summary>
        /// 8 codes qualify. A code containing both BYDOC and BYREFERRAL would appear here and in
        /// the provider view.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> ELDANORDentrixStatsAvailableReferral
        {
            get {
                return ELDANORDentrixStatsAvailable.Where(a => { return a.Key.Contains("BYREFERRAL"); });
            }
        }
        /// <summary>
        /// Yields the two codes GROSSPRODBYCATEGORY and ADJUSTEDPRODBYCATEGORY.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> ELDANORDentrixStatsAvailableCategory
        {
            get {
                return ELDANORDentrixStatsAvailable.Where(a => { return a.Key.Contains("BYCATEGORY"); });
            }
        }
        /// <summary>
        /// Yields the two codes GROSSPRODBYCODE and ADJUSTEDPRODBYCODE.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> ELDANORDentrixStatsAvailableCode
        {
            get {
                return ELDANORDentrixStatsAvailable.Where(a => { return a.Key.Contains("BYCODE"); });
            }
        }

        /// <summary>
        /// These initializers call ReadDtxRegistryValue during type initialization, so they need
        /// DTXREGISTRY32 and DTXREGISTRY64 to be set already. They are set because they are
        /// declared earlier in the file; moving them below this line would leave them null here.
        /// With an empty default, a value that none of the three registry locations holds comes
        /// back as an empty string.
        /// </summary>
        public static readonly string DENTRIX_DIRECTORY = ReadDtxRegistryValue("General", "ExePath", "");
        public static readonly string DENTRIX_ServerMachineName = ReadDtxRegistryValue("General", "ServerMachineName", "");
        public static readonly string DENTRIX_VERSION = ReadDtxRegistryValue("General", "Installed Version", "");

        /// <summary>
        /// Token cache shared by every client that GetRSClient builds. The empty token and the
        /// DateTime.MinValue expiry make the first call fetch a token.
        /// </summary>
        private static string MyAccessToken = "";
        private static DateTime MyAccessUTCExpires = DateTime.MinValue;

        /// <summary>
        /// Note only access token can be refreshed
        /// </summary>
        /// <param name="refreshToken"></param>
        /// <returns></returns>
        public static RestClient GetRSClient(string url, string refreshToken)
        {
            // A new client is built on every call, and only the token state is reused. Redirects
            // are not followed, so a 3xx answer comes back as is and fails the OK check below.
            RestClient client = new RestClient(url);
            client.FollowRedirects = false;

            // Refreshes when no token is cached or its shortened expiry has passed. If
            // refreshToken is empty or the server does not answer 200, the client is returned with
            // no authenticator and the cache is left unchanged, so the next call tries again.
            if (String.IsNullOrEmpty(MyAccessToken) || MyAccessUTCExpires < DateTime.UtcNow)
            {
                if (!String.IsNullOrEmpty(refreshToken))
                {
                    // Posts the refresh_token grant with a fixed client_id to api/v1/auth,
                    // relative to url. Only the access token, its lifetime and its type are taken
                    // from the answer.
                    RestRequest request = new RestRequest();
                    request.Resource = "api/v1/auth";
                    request.Method = Method.POST;
                    request.AddParameter("client_id", "DENTRIX");
                    request.AddParameter("grant_type", "refresh_token");
                    request.AddParameter("refresh_token", refreshToken);

                    var oauthresponse = client.Execute<OauthReturnCodes>(request);
                    if (oauthresponse.StatusCode.Equals(HttpStatusCode.OK))
                    {
                        MyAccessToken = oauthresponse.Data.access_token;//put it into memory
                        // Shortens the server's lifetime by 100 s: expires_in 3600 keeps the token
                        // for 3500 s. A lifetime under 100 gives an expiry already in the past, so
                        // every call refreshes.
                        MyAccessUTCExpires = DateTime.UtcNow.AddSeconds(oauthresponse.Data.expires_in - 100);
                        // A freshly fetched token is sent with the token_type the server returned,
                        // while a cached token is always sent as Bearer.
                        client.Authenticator = new OAuth2AuthorizationRequestHeaderAuthenticator(MyAccessToken, oauthresponse.Data.token_type);
                    }
                }
            }
            else
            {
                client.Authenticator = new OAuth2AuthorizationRequestHeaderAuthenticator(MyAccessToken, "Bearer");
            }
            return client;
        }

        /// <summary>
        /// This getter and the next two read appSettings on every call and turn a missing key into
        /// an empty string, never null.
        /// </summary>
        public static string UMSAPIURL { 
            get {
                if (ConfigurationManager.AppSettings["UMSSITE"] != null) return ConfigurationManager.AppSettings["UMSSITE"];
                else return String.Empty;
            }
            
        }
        public static string UMSREFRESHTOKEN { get {
            if (ConfigurationManager.AppSettings["UMSAPIKEY"]!=null) return ConfigurationManager.AppSettings["UMSAPIKEY"];
                else return String.Empty;
            }
        }
        public static string UMSINSTALLEDLOCATION { get {
            if (ConfigurationManager.AppSettings["INSTALLEDLOCATION"]!=null) return ConfigurationManager.AppSettings["INSTALLEDLOCATION"];
            else return String.Empty;
            }
        }

       
        /// <summary>
        /// The getter always returns zero or a negative count: a stored 7 and a stored -7 both read
        /// as -7, and a missing or non-numeric value gives the default -7. A stored int.MinValue
        /// makes Math.Abs throw OverflowException.
        /// </summary>
        public static int DailyNEWSTATGOBACK {
            get
            {
                int result;
                if (ConfigurationManager.AppSettings["DailyNEWSTATGOBACK"]!=null && Int32.TryParse(ConfigurationManager.AppSettings["DailyNEWSTATGOBACK"], out result)) return 0 - Math.Abs(result);
                else return -7;
            }
            // The setter caps only the magnitude and otherwise keeps the sign: -10 is stored as
            // "-10", while 400 and -400 are both stored as "365", and the getter negates either
            // form. The four properties below follow the same pattern, with caps 104, 36, 12 and 6
            // and defaults -6, -6, -6 and -3.
            set
            {
                Int32 actualvalue = value;
                if (Math.Abs(actualvalue) > 365) actualvalue = 365;
                AddOrUpdateAppSettings("DailyNEWSTATGOBACK", actualvalue.ToString());
            }
        }
        public static int WeeklyNEWSTATGOBACK
        {
            get
            {
                int result;
                if (ConfigurationManager.AppSettings["WeeklyNEWSTATGOBACK"] != null && Int32.TryParse(ConfigurationManager.AppSettings["WeeklyNEWSTATGOBACK"], out result)) return 0 - Math.Abs(result);
                else return -6;
            }
            set
            {
                Int32 actualvalue = value;
                if (Math.Abs(actualvalue) > 104) actualvalue = 104;
                AddOrUpdateAppSettings("WeeklyNEWSTATGOBACK", actualvalue.ToString());
            }
        }
        public static int MonthlyNEWSTATGOBACK
        {
            get
            {
                int result;
                if (ConfigurationManager.AppSettings["MonthlyNEWSTATGOBACK"] != null && Int32.TryParse(ConfigurationManager.AppSettings["MonthlyNEWSTATGOBACK"], out result)) return 0 - Math.Abs(result);
                else return -6;
            }
            set
            {
                Int32 actualvalue = value;
                if (Math.Abs(actualvalue) > 36) actualvalue = 36;
                AddOrUpdateAppSettings("MonthlyNEWSTATGOBACK", actualvalue.ToString());
            }
        }
        public static int QuarterlyNEWSTATGOBACK
        {
            get
            {
                int result;
                if (ConfigurationManager.AppSettings["QuarterlyNEWSTATGOBACK"] != null && Int32.TryParse(ConfigurationManager.AppSettings["QuarterlyNEWSTATGOBACK"], out result)) return 0 - Math.Abs(result);
                else return -6;
            }
            set
            {
                Int32 actualvalue = value;
                if (Math.Abs(actualvalue) > 12) actualvalue = 12;
                AddOrUpdateAppSettings("QuarterlyNEWSTATGOBACK", actualvalue.ToString());
            }
        }
        public static int YearlyNEWSTATGOBACK
        {
            get
            {
                int result;
                if (ConfigurationManager.AppSettings["YearlyNEWSTATGOBACK"] != null && Int32.TryParse(ConfigurationManager.AppSettings["YearlyNEWSTATGOBACK"], out result)) return 0 - Math.Abs(result);
                else return -3;
            }
            set
            {
                Int32 actualvalue = value;
                // With the yearly cap, -10 is stored as "6" and reads back as -6.
                if (Math.Abs(actualvalue) > 6) actualvalue = 6;
                AddOrUpdateAppSettings("YearlyNEWSTATGOBACK", actualvalue.ToString());
            }
        }
        /// <summary>
        /// Writes one key into the running executable's own config file, adding the key when it is
        /// absent, and saves only the modified sections.
        /// </summary>
        private static void AddOrUpdateAppSettings(string key, string value)
        {
            try
            {
                var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settings = configFile.AppSettings.Settings;
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }
                configFile.Save(ConfigurationSaveMode.Modified);
                // RefreshSection drops the cached appSettings, so the getters above see the new
                // value on their next read without a restart.
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException)
            {
                // Only ConfigurationErrorsException is caught, and in that case the value is not
                // saved. Any other exception type propagates to the caller.
                Console.WriteLine("Error writing app settings");
            }
        }
       

       
        /// <summary>
        /// This path and the next are built by plain concatenation with no separator. So
        /// INSTALLEDLOCATION must end in a path separator, and when it is unset the result is a
        /// bare file name resolved against the working directory.
        /// </summary>
        public static string UMSINSTALLEDKEYFILE {
            get {
                return UMSINSTALLEDLOCATION + @"DENTRIX_USER_NAME.dtxkey";
            }
        }
        public static string UMSINSTALLEDCREATEUserFILE {
            get {
                return UMSINSTALLEDLOCATION + @"CreateUser_DENTRIX_USER_NAME.exe";
            }
        }

        /// <summary>
        /// Searches three places in order: CurrentUser under DTXREGISTRY32, LocalMachine under
        /// DTXREGISTRY64, then LocalMachine under DTXREGISTRY32. It moves on only while the result
        /// is empty, and result starts as defaultval. So a non-empty default ends the search after
        /// the first location, and only empty defaults, as every caller in this file passes, reach
        /// the LocalMachine paths. Found values go through ToString, so non-string registry values
        /// come back as their text form.
        /// </summary>
        public static string ReadDtxRegistryValue(string section, string valuekey, string defaultval)
        {
            string result = defaultval;
            RegistryKey dentrixKey = null, sectionKey = null;

            try
            {
                //none of the settings are in the capitol hkey_local_machine so have to do this

                dentrixKey = Registry.CurrentUser.OpenSubKey(DTXREGISTRY32);
                if (dentrixKey != null)
                {
                    sectionKey = dentrixKey.OpenSubKey(section);
                    if (sectionKey == null)
                    {
                        // When the section is missing it is created from the root, as the parent
                        // was opened read-only, then reopened read-only. Creating a key under HKLM
                        // needs write rights.
                        sectionKey = Registry.CurrentUser.CreateSubKey(DTXREGISTRY32 + @"\" + section);
                        if (sectionKey != null)
                        {
                            sectionKey.Flush();
                            sectionKey.Close();
                        }
                        sectionKey = dentrixKey.OpenSubKey(section);
                    }
                    // GetValue returns defaultval for a missing value name, so an existing section
                    // that lacks the name yields the default.
                    if (sectionKey != null) result = sectionKey.GetValue(valuekey, defaultval).ToString();
                }

                if (String.IsNullOrEmpty(result))
                {
                    if (dentrixKey != null) dentrixKey.Close();
                    if (sectionKey != null) sectionKey.Close();
                    dentrixKey = Registry.LocalMachine.OpenSubKey(DTXREGISTRY64);
                    if (dentrixKey != null)
                    {
                        sectionKey = dentrixKey.OpenSubKey(section);
                        if (sectionKey == null)
                        {
                            // CreateSubKey under LocalMachine needs write access to that hive.
                            // Without it the call throws, and the catch below wraps the exception.
                            sectionKey = Registry.LocalMachine.CreateSubKey(DTXREGISTRY64 + @"\" + section);
                            if (sectionKey != null)
                            {
                                sectionKey.Flush();
                                sectionKey.Close();
                            }
                            sectionKey = dentrixKey.OpenSubKey(section);
                        }
                        if (sectionKey != null) result = sectionKey.GetValue(valuekey, defaultval).ToString();
                    }
                }

                if (String.IsNullOrEmpty(result))
                {
                    if (dentrixKey != null) dentrixKey.Close();
                    if (sectionKey != null) sectionKey.Close();
                    dentrixKey = Registry.LocalMachine.OpenSubKey(DTXREGISTRY32);
                    if (dentrixKey != null)
                    {
                        sectionKey = dentrixKey.OpenSubKey(section);
                        if (sectionKey == null)
                        {
                            sectionKey = Registry.LocalMachine.CreateSubKey(DTXREGISTRY32 + @"\" + section);
                            if (sectionKey != null)
                            {
                                sectionKey.Flush();
                                sectionKey.Close();
                            }
                            sectionKey = dentrixKey.OpenSubKey(section);
                        }
                        if (sectionKey != null) result = sectionKey.GetValue(valuekey, defaultval).ToString();
                    }
                }
            }
            catch (Exception exe)
            {
                // Keeps the original exception as the inner exception, so its type and stack stay
                // available to the caller.
                throw new Exception("ELDANOR Dentrix Error: An error occured reading setting from windows registry: " + exe.Message,exe);
            }
            finally
            {
                // Keys from earlier branches were closed before the next branch reopened them.
                if (dentrixKey != null) dentrixKey.Close();
                if (sectionKey != null) sectionKey.Close();
            }
            return result;
        }
    }
}
