using System;
using FENVOZO.Lib.SingleSignOnServer.ServiceResponses;

namespace Security.Tests
{
    /// <summary>
    /// One of the site's services, called over SOAP, with the keys that guard it.
    /// </summary>
    public abstract class ServiceContract
    {
        protected readonly Site site;
        private readonly string path;
        private readonly Type service;
        private readonly string keyName;

        protected ServiceContract(Site site, string path, Type service, string keyName)
        {
            this.site = site;
            this.path = path;
            this.service = service;
            this.keyName = keyName;
        }

        protected abstract string Key(string name);
        protected abstract ServiceResponseBase.eResult Refused { get; }

        protected T Call<T>(string method, params object[] arguments)
        {
            return site.Call<T>(path, service, method, arguments);
        }

        /// <summary>
        /// Calls a method that takes the key as its first argument.
        /// </summary>
        protected T CallWithKey<T>(string key, string method, params object[] arguments)
        {
            object[] all = new object[arguments.Length + 2];
            all[0] = keyName;
            all[1] = key;
            arguments.CopyTo(all, 2);
            return Call<T>(method, all);
        }
    }
}
