/*
 * The data of one member, found by the member's key (a Guid in text form).
 */
using System;
using Umbraco.Core.Composing;
using Umbraco.Core.Models;

namespace BaseProject.Models.Utilities
{
    public class DataModel
    {
        public IMember member { get; set; }

        public DataModel(string member_key)
        {
            member = Current.Services.MemberService.GetByKey(Guid.Parse(member_key));
        }
    }
}
