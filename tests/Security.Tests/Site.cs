using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Web.Services;
using System.Xml.Serialization;
using FENVOZO.Lib.SingleSignOnServer;
using SubSonic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// The started site: the one at SECURITY_URL, or else one that start.sh serves on free ports for
    /// the run, with its database made from the shipped schema. The test process's own records
    /// (SubSonic's provider "Default") reach the same database, web/App_Data/security.sqlite.
    /// </summary>
    public class Site : IDisposable
    {
        public const string Password = "Secret#123";
        public const string Answer = "cat";
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

        public static readonly string Root = FindRoot();
        private readonly Process server;
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

        public Site()
        {
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(Root, "web", "App_Data"));
            string url = Environment.GetEnvironmentVariable("SECURITY_URL");
            if (String.IsNullOrEmpty(url))
            {
                ProcessStartInfo start = new ProcessStartInfo("bash", "start.sh") { WorkingDirectory = Root, UseShellExecute = false };
                start.EnvironmentVariables["PORT"] = FreePort().ToString();
                start.EnvironmentVariables["FASTCGI_PORT"] = FreePort().ToString();
                url = "http://127.0.0.1:" + start.EnvironmentVariables["PORT"] + "/";
                server = Process.Start(start);
            }
            client.BaseAddress = new Uri(url);
            client.Timeout = TimeSpan.FromMinutes(2);
            for (int i = 0; ; i++)
            {
                try
                {
                    if (client.GetAsync("CreateUser.aspx").Result.IsSuccessStatusCode)
                        break;
                }
                catch (AggregateException)
                {
                }
                if (i == 120)
                    throw new TimeoutException("The site at " + url + " did not answer.");
                Thread.Sleep(1000);
            }
        }

        public void Dispose()
        {
            if (server != null)
            {
                Process.Start("kill", "-TERM " + server.Id).WaitForExit();
                server.WaitForExit(30000);
            }
        }

        private static string FindRoot()
        {
            DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "start.sh")))
                folder = folder.Parent;
            return folder.FullName;
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string NewName()
        {
            return "user" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        public string Get(string path)
        {
            return client.GetStringAsync(path).Result;
        }

        /// <summary>
        /// Makes an account on the sign-up page, as a person would, and returns the page that answers.
        /// </summary>
        public string SignUp(string name)
        {
            string page = Get("CreateUser.aspx");
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form[hidden.Groups[1].Value] = WebUtility.HtmlDecode(hidden.Groups[2].Value);
            Dictionary<string, string> fields = new Dictionary<string, string>
            {
                { "UserName", name }, { "Password", Password }, { "ConfirmPassword", Password },
                { "Email", name + "@example.org" }, { "Question", "Pet?" }, { "Answer", Answer }
            };
            foreach (Match input in Regex.Matches(page, "name=\"([^\"]*\\$(\\w+))\""))
            {
                if (fields.ContainsKey(input.Groups[2].Value))
                    form[input.Groups[1].Value] = fields[input.Groups[2].Value];
                else if (input.Groups[2].Value == "StepNextButtonButton")
                    form[input.Groups[1].Value] = "Create User";
            }
            HttpResponseMessage response = client.PostAsync("CreateUser.aspx", new FormUrlEncodedContent(form)).Result;
            return response.Content.ReadAsStringAsync().Result;
        }

        public string NewAccount()
        {
            string name = NewName();
            Assert.Contains("Your account has been successfully created.", SignUp(name));
            return name;
        }

        /// <summary>
        /// Makes an account on the sign-up page and puts it into the administrators' role on the
        /// database, as an operator does.
        /// </summary>
        public string NewAdministrator()
        {
            string name = NewAccount();
            Execute("INSERT INTO UsersInRoles (Username, Rolename, ApplicationName) VALUES (@p0, @p1, '/')", name, Utility.AdministratorRole);
            return name;
        }

        /// <summary>
        /// Runs a statement on the site's database, with the values as its parameters @p0, @p1 and so on.
        /// </summary>
        public static int Execute(string sql, params object[] values)
        {
            using (DbConnection connection = DataService.GetInstance("Default").OpenConnection())
            {
                DbCommand command = connection.CreateCommand();
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = values[i];
                    command.Parameters.Add(parameter);
                }
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Calls a web method of the service class over SOAP, in the namespace that the class declares; each argument is a name and a value, in turn. Returns the
        /// method's result element, or null for a method that returns nothing.
        /// </summary>
        public T Call<T>(string path, Type service, string method, params object[] arguments)
        {
            string ns = ((WebServiceAttribute)Attribute.GetCustomAttribute(service, typeof(WebServiceAttribute))).Namespace;
            StringBuilder request = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(request, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("soap", "Envelope", SoapNamespace);
                writer.WriteStartElement("soap", "Body", SoapNamespace);
                writer.WriteStartElement(method, ns);
                for (int i = 0; i < arguments.Length; i += 2)
                {
                    // A Guid goes as an object, with its type named, as the services take it.
                    object value = arguments[i + 1];
                    new XmlSerializer(value is Guid ? typeof(object) : value.GetType(), null, new Type[0], new XmlRootAttribute((string)arguments[i]) { Namespace = ns }, ns).Serialize(writer, value);
                }
            }
            StringContent content = new StringContent(request.ToString(), Encoding.UTF8, "text/xml");
            content.Headers.Add("SOAPAction", "\"" + ns + method + "\"");
            HttpResponseMessage response = client.PostAsync(path, content).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, body);
            XmlReader reader = XmlReader.Create(new StringReader(body));
            if (!reader.ReadToFollowing(method + "Result", ns))
                return default(T);
            return (T)new XmlSerializer(typeof(T), new XmlRootAttribute(method + "Result") { Namespace = ns }).Deserialize(reader);
        }
    }

    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }
}
