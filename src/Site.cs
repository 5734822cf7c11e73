/*
 * Holds one site's sign-in details: name, address, user name, password, and optional manual
 * internal and external server URLs. ConvertToString writes them as one line of seven
 * comma-separated fields, escaping each text value and passing the password through
 * DPAPICrypto.Instance.Encrypt. The string constructor splits the line at unescaped commas,
 * removes the escapes and passes the fourth field to Decrypt. Missing or empty fields keep their
 * defaults. ToString returns Name, for display in lists.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace elleFen
{
    public class Site
    {
        // Fields
        private string name;
        private string address;
        private string username;
        private string password;

        // Manual
        private bool manualDNS;
        private string intUrl;
        private string extUrl;

        // Constructors
        public Site() { }

        // Properties
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Address
        {
            get { return address; }
            set { address = value; }
        }

        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public bool ManualDNS
        {
            get { return manualDNS; }
            set { manualDNS = value; }
        }

        public string IntUrl
        {
            get { return intUrl; }
            set { intUrl = value; }
        }

        public string ExtUrl
        {
            get { return extUrl; }
            set { extUrl = value; }
        }

        // Methods
        public override string ToString()
        {
            return this.Name;
        }

        public string ConvertToString()
        {
            string pass = "";
            // When name, address and user name are all exactly empty, the password field is
            // written empty instead of being passed to Encrypt. Null fields do not match
            // string.Empty, so they still go to Encrypt.
            if (name == string.Empty && address == string.Empty && username == string.Empty) { pass = ""; }
            else { pass = elleFen.DPAPICrypto.Instance.Encrypt(password); }
   
            // Fields are joined with commas, each comma and backslash in a value escaped with a
            // backslash. Seven fields: name, address, user name, encrypted password, manual flag,
            // internal URL, external URL.
            return (String.Format("{0},{1},{2},{3},{4},{5},{6}", Escape(this.name), Escape(this.address), Escape(this.username), 
                pass, this.manualDNS.ToString(), Escape(this.intUrl), Escape(this.extUrl)));
        }

        /// <summary>
        /// Escapes a value for the comma-separated line, so that the constructor reads it back whole.
        /// </summary>
        public static string Escape(string value)
        {
            // Backslashes are doubled before commas are escaped, so the added escapes are not
            // doubled again. For example, a,b\c becomes a\,b\\c, and null becomes an empty string.
            return (value ?? "").Replace("\\", "\\\\").Replace(",", "\\,");
        }

        /// <summary>
        /// Every field starts as an empty string, so a short or partial line still gives a Site
        /// with no null fields.
        /// </summary>
        public Site(string SiteAsString)
        {
            name = "";
            address = "";
            username = "";
            manualDNS = false;
            password = "";
            intUrl = "";
            extUrl = "";

            // Split at the commas that no backslash escapes, then drop the escapes.
            string[] parts = Regex.Split(SiteAsString, @"(?<=(?<!\\)(?:\\\\)*),").Select(part => Regex.Replace(part, @"\\([\\,])", "$1")).ToArray();
            // Fields are read by position, and empty fields keep their defaults. The manual flag
            // is set only by the exact text "True", which is what bool.ToString writes.
            if (parts.Length >= 1 && parts[0] != string.Empty) { this.name = parts[0]; };
            if (parts.Length >= 2 && parts[1] != string.Empty) { this.address = parts[1]; };
            if (parts.Length >= 3 && parts[2] != string.Empty ) { this.username = parts[2]; };
            if (parts.Length >= 4 && parts[3] != string.Empty ) { this.password = elleFen.DPAPICrypto.Instance.Decrypt(parts[3]); };
            if (parts.Length >= 5 && parts[4] == "True") { this.manualDNS = true; };  
            if (parts.Length >= 6 && parts[5] != string.Empty ) { this.intUrl = parts[5]; };
            if (parts.Length >= 7 && parts[6] != string.Empty ) { this.extUrl = parts[6]; };
        }
    }
}
