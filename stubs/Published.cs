/*
 * Stand-in for the CMS's published content: the read-only view the site's pages and helpers query
 * (published content nodes, media and members), the typed values of their properties, and the
 * entry points the site reaches them through (Current, UmbracoHelper, the controller bases).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Models.PublishedContent;
using Umbraco.Core.Services;

namespace Umbraco.Core.Models.PublishedContent
{
    public interface IPublishedContent
    {
        int Id { get; }
        string Name { get; }
        DateTime CreateDate { get; }
        IPublishedContent Parent { get; }
    }

    /// <summary>The published view of an entity: content as last published, media and members as saved.</summary>
    internal class PublishedEntity : IPublishedContent
    {
        public readonly Entity Entity;
        PublishedEntity(Entity entity) { Entity = entity; }

        public static IPublishedContent For(Entity e) =>
            e == null || (e.Kind == "document" && e.PublishedValues == null) ? null : new PublishedEntity(e);

        public int Id => Entity.Id;
        public string Name => Entity.Kind == "document" ? Entity.PublishedName : Entity.Name;
        public DateTime CreateDate => Entity.CreateDate;
        public IPublishedContent Parent => For(Store.Get(Entity.ParentId));
        public Dictionary<string, string> Values => Entity.Kind == "document" ? Entity.PublishedValues : Entity.Values;
        public override bool Equals(object obj) => (obj as PublishedEntity)?.Id == Id;
        public override int GetHashCode() => Id;

        /// <summary>A picked item: an id, or a udi of a document, media item or member.</summary>
        public static IPublishedContent Resolve(string reference)
        {
            if (int.TryParse(reference, out int id)) return For(Store.Get(id));
            string[] parts = reference.Split('/');
            if (!reference.StartsWith("umb://") || parts.Length != 4 || !Guid.TryParse(parts[3], out Guid key)) return null;
            lock (Store.Lock) return For(Store.Entities.Values.FirstOrDefault(e => e.Key == key && e.Kind == parts[2]));
        }
    }
}

namespace Umbraco.Web
{
    public class UmbracoHelper
    {
        /// <summary>The published content node with this id, or null.</summary>
        public IPublishedContent Content(int id)
        {
            Entity e = Store.Get(id);
            return e?.Kind == "document" ? PublishedEntity.For(e) : null;
        }
    }

    public static class PublishedContentExtensions
    {
        static PublishedEntity Of(IPublishedContent content) => (PublishedEntity)content;

        public static IEnumerable<IPublishedContent> Children(this IPublishedContent content) =>
            Store.Children(content.Id).Select(PublishedEntity.For).Where(c => c != null).ToList();

        public static object Value(this IPublishedContent content, string alias) =>
            Of(content).Values.TryGetValue(alias, out string v) && !string.IsNullOrEmpty(v) ? v : null;

        public static bool HasValue(this IPublishedContent content, string alias) =>
            !string.IsNullOrWhiteSpace((string)content.Value(alias));

        /// <summary>The stored text converted to T; default(T) when empty or not convertible.</summary>
        public static T Value<T>(this IPublishedContent content, string alias)
        {
            var text = (string)content.Value(alias);
            if (text == null) return default(T);
            var items = text.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
            Type t = typeof(T);
            try
            {
                if (t == typeof(string) || t == typeof(object)) return (T)(object)text;
                if (t == typeof(bool)) return (T)(object)(text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase));
                if (t == typeof(int)) return (T)(object)int.Parse(text, CultureInfo.InvariantCulture);
                if (t == typeof(DateTime)) return (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture);
                if (t == typeof(string[])) return (T)(object)items;
                if (t == typeof(int[])) return (T)(object)items.Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                var picked = items.Select(PublishedEntity.Resolve).Where(p => p != null).ToList();
                if (t == typeof(IPublishedContent)) return (T)picked.FirstOrDefault();
                if (t.IsAssignableFrom(typeof(List<IPublishedContent>))) return (T)(object)picked;
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            return default(T);
        }

        /// <summary>A media item's file URL; a content node's path of names.</summary>
        public static string Url(this IPublishedContent content)
        {
            if (Of(content).Entity.Kind == "media") return content.Value<string>(Constants.Conventions.Media.File);
            string path = "/";
            for (IPublishedContent c = content; c?.Parent != null; c = c.Parent)
                path = "/" + c.Name.ToLowerInvariant().Replace(' ', '-') + path;
            return path;
        }

        public static string GetTemplateAlias(this IPublishedContent content) => Of(content).Entity.TemplateAlias;

        /// <summary>The image's URL asking for the named crop.</summary>
        public static string GetCropUrl(this IPublishedContent mediaItem, string cropAlias) =>
            mediaItem.Url() + "?crop=" + Uri.EscapeDataString(cropAlias);
    }
}

namespace Umbraco.Core.Composing
{
    public static class Current
    {
        public static ServiceContext Services { get; } = new ServiceContext();
    }
}

namespace Umbraco.Web.Composing
{
    public static class Current
    {
        public static ServiceContext Services => Core.Composing.Current.Services;
        public static UmbracoHelper UmbracoHelper { get; } = new UmbracoHelper();
    }
}

namespace Umbraco.Web.Mvc
{
    /// <summary>A controller of the site's own, reached through the MVC routes.</summary>
    public abstract class SurfaceController : System.Web.Mvc.Controller { }
}

namespace Umbraco.Web.WebApi
{
    /// <summary>An API controller of the site's own, answering at /umbraco/api/{controller}/{action}.</summary>
    public abstract class UmbracoApiController : System.Web.Http.ApiController { }
}
