/*
 * The clinic's physiotherapists: the nodes under 1279, with the URL of each one's photo.
 */
using Project.Repositories.UmbracoRep;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core.Models.PublishedContent;
using Umbraco.Web;

namespace BaseProject.Controllers
{
    public class Fisioterapeutas
    {
        public List<Fisioterapeuta> List { get; set; }

        /// <summary>
        /// Reads the child nodes of CMS node 1279 on every construction, so each new instance
        /// queries again. A node with no "foto" value gets an empty foto_url; otherwise a fixed
        /// site address is put before the picked media item's URL.
        /// </summary>
        public Fisioterapeutas()
        {
            List = UmbracoRepository.GetChildrenByParentId(1279).Select(p1 => new Fisioterapeuta
            {
                id = p1.Id,
                foto_url = (!p1.HasValue("foto")) ? "" : "https://clinic.example" + p1.Value<IPublishedContent>("foto").Url()
            }).ToList();
        }
    }

    public class Fisioterapeuta
    {
        public int id { get; set; }
        public string foto_url { get; set; }
    }
}
