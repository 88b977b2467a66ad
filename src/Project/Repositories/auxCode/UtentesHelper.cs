/*
 * Turns the children of one fixed content node into dropdown items. Each item's value is the node
 * id and its text is the node name, sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Project.Repositories.UmbracoRep;
using Umbraco.Web;
using BelvaRio.Controllers;

namespace Project.Repositories.auxCode
{
    public class UtentesHelper
    {
        #region Utentes

        public static List<DropdownListItem> Utentes_Get()
        {
            List<DropdownListItem> results = new List<DropdownListItem>();

            // Any exception from the repository or the projection leaves the empty list, so
            // callers always get a list back.
            try
            {
                results = UmbracoRepository.GetChildrenByParentId(1113).Select(p1 => new DropdownListItem
                {
                    value = p1.Id.ToString(),
                    text = p1.Name
                                 }).OrderBy(x => x.text).ToList();
            }
            catch (Exception ex)
            {

            }
            

            return results;
        }

        #endregion
    }
}
