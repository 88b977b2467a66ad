/*
 * Each construction builds a fresh list of ten fixed token strings in a set order and exposes it
 * through List.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using Umbraco.Core.Models.PublishedContent;


namespace Project.Repositories.umbraco
{
    public class Tokens
    {
        /// <summary>
        /// Settable, so a caller can replace or change the list after construction; each instance
        /// owns its own list.
        /// </summary>
        public List<string> List { get; set; }

        public Tokens()
        {
            List<string> arrToken = new List<string>();
            arrToken.Add("TOKEN_PLACEHOLDER_01");
            arrToken.Add("TOKEN_PLACEHOLDER_02");
            arrToken.Add("TOKEN_PLACEHOLDER_03");
            arrToken.Add("TOKEN_PLACEHOLDER_04");
            arrToken.Add("TOKEN_PLACEHOLDER_05");
            arrToken.Add("TOKEN_PLACEHOLDER_06");
            arrToken.Add("TOKEN_PLACEHOLDER_07");
            arrToken.Add("TOKEN_PLACEHOLDER_08");
            arrToken.Add("TOKEN_PLACEHOLDER_09");
            arrToken.Add("TOKEN_PLACEHOLDER_10");

            this.List = arrToken;
        }
    }
}
