/*
 * Adds AsJson, which serializes any object with Json.NET into UTF-8 StringContent typed
 * application/json.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using Umbraco.Core.Models.PublishedContent;


namespace Project.Repositories.umbraco
{
    public static class Extensions
    {
        public static StringContent AsJson(this object o)
        => new StringContent(JsonConvert.SerializeObject(o), Encoding.UTF8, "application/json");

    }
}
