using System;
using System.Configuration;
using System.Reflection;
using System.Web;
using System.Web.Security;

namespace FENVOZO.Lib.SingleSignOnServer
{
    public class Utility{
        /// <summary>
        /// The role whose members may act on every account and role and on the application name,
        /// and may be given service keys.
        /// </summary>
        public const string AdministratorRole = "Administrator";
        /// <summary>
        /// Whether the user is in AdministratorRole of the site's own application. It asks the role
        /// provider "AdministratorRoleProvider", whose application name no service changes, so an
        /// administrator who sets another application name may still set it back.
        /// </summary>
        public static bool IsAdministrator(string username)
        {
            return Roles.Providers["AdministratorRoleProvider"].IsUserInRole(username, AdministratorRole);
        }
        /// <summary>
        /// Set by the appSettings entry AllowExceptionLogging.
        /// </summary>
        public static bool AllowExceptionLogging
        {
            get
            {
                bool allow;
                return bool.TryParse(ConfigurationManager.AppSettings["AllowExceptionLogging"], out allow) && allow;
            }
        }
        /// <summary>
        /// Writes the assembly's name and the exception to the server's error output.
        /// </summary>
        public static void LogException(Assembly assembly, Exception ex)
        {
            Console.Error.WriteLine("{0}: {1}", assembly.GetName().Name, ex);
        }
        /// <summary>
        /// Builds a string of letters and digits only, with one random byte drawn per character.
        /// Bytes outside the range are redrawn, not skipped, so the result always has exactly
        /// length characters.
        /// </summary>
        public static string GetRandomString(int length)
        {
            char[] chars = new char[length];
            byte[] data = new byte[length];
            System.Security.Cryptography.RNGCryptoServiceProvider crypto = new System.Security.Cryptography.RNGCryptoServiceProvider();
            crypto.GetBytes(data);
            // loop through and exclude characters not in our keyspace.
            for (int i = 0; i < length; i++)
            {
                bool found = false;
                int k = data[i];
                while (!found)
                {
                    // keyspace between ascii printable characters .
                    if ((k >= 48 && k <= 57) || (k >= 65 && k <= 90) || (k >= 97 && k <= 122))
                    {
                        found = true;
                    }
                    else
                    {
                        // not in our keyspace.  We still want to generate an evenly distributed
                        // array because this is the key, therefore we must not simple pass over
                        // what is not in the keyspace, but instead generating an additional key
                        // to make up for the deficit
                        byte[] extra = new byte[1];
                        crypto.GetBytes(extra);
                        k = extra[0];
                    }
                }
                // store it in our character stream
                chars[i] = (char)k;
            }
            crypto.Dispose();
            return new string(chars);
        }
        /// <summary>
        /// Returns a string of length UTF-16 code units made from raw random bytes. It can include
        /// control characters and unpaired surrogates, so it does not survive round-tripping
        /// through every encoding.
        /// </summary>
        public static string GetRandomUnicodeString(int length)
        {
            byte[] data = new byte[length * 2];
            System.Security.Cryptography.RNGCryptoServiceProvider crypto = new System.Security.Cryptography.RNGCryptoServiceProvider();
            crypto.GetBytes(data);
            crypto.Dispose();
            // nothing different here really, because if it's unicode then it doesn't really require keyspace sampling.
            // we're not going to not allow certain characters because really, who cares? 
            return System.Text.Encoding.Unicode.GetString(data);
        }
    }
}
