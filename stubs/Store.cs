/*
 * Stand-in for the CMS that hosts the site, whose 8.x packages no registry here serves. It keeps
 * content nodes, media and members in memory, starting from seed.xml, and offers the services the
 * site calls (content, media, members). One id sequence serves content, media and members.
 * Uploaded media files are written under the site's media folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Umbraco.Core.Models;
using Umbraco.Core.Services;

namespace Umbraco.Core.Models
{
    public interface IContentBase
    {
        int Id { get; }
        Guid Key { get; }
        string Name { get; set; }
        object GetValue(string propertyTypeAlias);
        TValue GetValue<TValue>(string propertyTypeAlias);
        void SetValue(string propertyTypeAlias, object value);
    }

    public interface IContent : IContentBase { }

    public interface IMedia : IContentBase { }

    public interface IMember : IContentBase
    {
        string Username { get; }
        string Email { get; set; }
    }
}

namespace Umbraco.Core
{
    public class GuidUdi
    {
        public GuidUdi(string entityType, Guid guid) { EntityType = entityType; Guid = guid; }
        public string EntityType { get; }
        public Guid Guid { get; }
        public override string ToString() => "umb://" + EntityType + "/" + Guid.ToString("N");
    }

    public static class Constants
    {
        public static class Conventions
        {
            public static class MediaTypes { public const string File = "File"; }
            public static class Media { public const string File = "umbracoFile"; }
        }
    }

    public static class ContentExtensions
    {
        /// <summary>Stores the stream as the item's file under the site's media folder.</summary>
        public static void SetValue(this IContentBase content, IContentTypeBaseServiceProvider contentTypeBaseServiceProvider, string propertyTypeAlias, string filename, Stream filestream)
        {
            string url = "/media/" + content.Key.ToString("N") + "/" + Path.GetFileName(filename);
            string path = Path.Combine(Store.SiteRoot, url.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = File.Create(path)) filestream.CopyTo(file);
            content.SetValue(propertyTypeAlias, url);
        }

        public static GuidUdi GetUdi(this IContentBase content) => new GuidUdi(((Entity)content).Kind, content.Key);
    }

    /// <summary>A content node, media item or member (Kind "document", "media" or "member").</summary>
    internal class Entity : IContent, IMedia, IMember
    {
        public int Id { get; set; }
        public Guid Key { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string Kind, TypeAlias, TemplateAlias = "", PasswordHash, PublishedName;
        public int ParentId = -1, SortOrder;
        public DateTime CreateDate = DateTime.Now, LastActivity = DateTime.MinValue;
        public List<string> Groups = new List<string>();
        public Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>What SaveAndPublish last published; null while never published.</summary>
        public Dictionary<string, string> PublishedValues;

        public object GetValue(string propertyTypeAlias) => Values.TryGetValue(propertyTypeAlias, out var v) ? v : null;

        public TValue GetValue<TValue>(string propertyTypeAlias)
        {
            object v = GetValue(propertyTypeAlias);
            return v == null ? default(TValue) : (TValue)Convert.ChangeType(v, typeof(TValue), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Every value is kept as a string here, dates as yyyy-MM-dd HH:mm:ss, so GetValue returns
        /// a string or null, unlike Umbraco, which keeps each value's own type.
        /// </summary>
        public void SetValue(string propertyTypeAlias, object value)
        {
            Values[propertyTypeAlias] = value is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void Publish()
        {
            lock (Store.Lock)
            {
                PublishedName = Name;
                PublishedValues = new Dictionary<string, string>(Values, StringComparer.OrdinalIgnoreCase);
            }
        }
    }

    /// <summary>The stand-in's data: every entity by id, loaded from seed.xml on first use.</summary>
    internal static class Store
    {
        public static readonly object Lock = new object();
        public static readonly Dictionary<int, Entity> Entities = new Dictionary<int, Entity>();
        static int lastId;

        public static string SiteRoot => AppDomain.CurrentDomain.BaseDirectory;

        static Store()
        {
            string bin = Path.Combine(SiteRoot, "bin", "seed.xml");
            foreach (XElement e in XDocument.Load(File.Exists(bin) ? bin : Path.Combine(SiteRoot, "seed.xml")).Root.Elements())
                Load(e, -1);
        }

        static void Load(XElement e, int parentId)
        {
            var fixedAttributes = new[] { "id", "key", "name", "type", "template", "created", "username", "email", "groups" };
            var entity = new Entity
            {
                Kind = e.Name.LocalName == "node" ? "document" : e.Name.LocalName,
                Id = (int)e.Attribute("id"),
                Name = (string)e.Attribute("name"),
                TypeAlias = (string)e.Attribute("type"),
                TemplateAlias = (string)e.Attribute("template") ?? "",
                Username = (string)e.Attribute("username"),
                Email = (string)e.Attribute("email"),
                Groups = ((string)e.Attribute("groups") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList()
            };
            if (e.Attribute("key") != null) entity.Key = (Guid)e.Attribute("key");
            if (e.Attribute("created") != null) entity.CreateDate = (DateTime)e.Attribute("created");
            foreach (XAttribute a in e.Attributes().Where(a => !fixedAttributes.Contains(a.Name.LocalName)))
                entity.Values[a.Name.LocalName] = a.Value;
            Add(entity, parentId);
            entity.Publish();
            foreach (XElement child in e.Elements()) Load(child, entity.Id);
        }

        /// <summary>Gives a new entity the next id (seeded ones keep theirs) and its place among its siblings.</summary>
        public static void Add(Entity entity, int parentId)
        {
            lock (Lock)
            {
                if (entity.Id == 0) entity.Id = lastId + 1;
                lastId = Math.Max(lastId, entity.Id);
                entity.ParentId = parentId;
                entity.SortOrder = Children(parentId).Count();
                Entities[entity.Id] = entity;
            }
        }

        public static Entity Get(int id)
        {
            lock (Lock) return Entities.TryGetValue(id, out var e) ? e : null;
        }

        public static IEnumerable<Entity> Children(int parentId)
        {
            lock (Lock) return Entities.Values.Where(e => e.ParentId == parentId).OrderBy(e => e.SortOrder).ToList();
        }

        public static IEnumerable<Entity> Members()
        {
            lock (Lock) return Entities.Values.Where(e => e.Kind == "member").OrderBy(e => e.Id).ToList();
        }

        public static void Remove(Entity entity)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));
            foreach (Entity child in Children(entity.Id)) Remove(child);
            lock (Lock) Entities.Remove(entity.Id);
        }

        public static string Hash(Entity member, string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(member.Key.ToString("N") + password)));
        }
    }
}

namespace Umbraco.Core.Services
{
    public interface IContentTypeBaseServiceProvider { }

    public interface IContentService
    {
        IContent CreateAndSave(string name, int parentId, string contentTypeAlias);
        void SaveAndPublish(IContent content);
        IContent GetById(int id);
        void Delete(IContent content);
    }

    public interface IMediaService
    {
        IMedia CreateMedia(string name, int parentId, string mediaTypeAlias);
        void Save(IMedia media);
    }

    public interface IMemberService
    {
        IMember GetById(int id);
        IMember GetByKey(Guid id);
        IMember GetByUsername(string username);
        IMember GetByEmail(string email);
        IEnumerable<IMember> GetAllMembers();
        IEnumerable<IMember> GetMembersByPropertyValue(string propertyTypeAlias, string value);
        IMember CreateMember(string username, string email, string name, string memberTypeAlias);
        void Save(IMember member);
        void SavePassword(IMember member, string password);
        void Delete(IMember member);
    }

    public class ServiceContext
    {
        public IContentService ContentService { get; } = new ContentService();
        public IMediaService MediaService { get; } = new MediaService();
        public IMemberService MemberService { get; } = new MemberService();
        public IContentTypeBaseServiceProvider ContentTypeBaseServices { get; } = new ContentTypeBaseServiceProvider();
    }

    class ContentTypeBaseServiceProvider : IContentTypeBaseServiceProvider { }

    class ContentService : IContentService
    {
        public IContent CreateAndSave(string name, int parentId, string contentTypeAlias)
        {
            // Only a stored document can be the parent here, so the root id -1 is refused, unlike
            // Umbraco, where -1 creates the node at the root.
            if (Core.Store.Get(parentId)?.Kind != "document") throw new ArgumentException("No content with id " + parentId, nameof(parentId));
            var content = new Core.Entity { Kind = "document", Name = name, TypeAlias = contentTypeAlias };
            Core.Store.Add(content, parentId);
            return content;
        }

        public void SaveAndPublish(IContent content) => ((Core.Entity)content).Publish();

        public IContent GetById(int id)
        {
            Core.Entity e = Core.Store.Get(id);
            return e?.Kind == "document" ? e : null;
        }

        public void Delete(IContent content) => Core.Store.Remove((Core.Entity)content);
    }

    class MediaService : IMediaService
    {
        /// <summary>Like the CMS, the new item gets its id when it is saved.</summary>
        public IMedia CreateMedia(string name, int parentId, string mediaTypeAlias)
        {
            // Only stored media can be the parent here, so the root id -1 is refused, unlike
            // Umbraco, where -1 places the item at the root.
            if (Core.Store.Get(parentId)?.Kind != "media") throw new ArgumentException("No media with id " + parentId, nameof(parentId));
            return new Core.Entity { Kind = "media", Name = name, TypeAlias = mediaTypeAlias, ParentId = parentId };
        }

        public void Save(IMedia media)
        {
            var entity = (Core.Entity)media;
            if (entity.Id == 0) Core.Store.Add(entity, entity.ParentId);
        }
    }

    class MemberService : IMemberService
    {
        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public IMember GetById(int id)
        {
            Core.Entity e = Core.Store.Get(id);
            return e?.Kind == "member" ? e : null;
        }

        public IMember GetByKey(Guid id) => Core.Store.Members().FirstOrDefault(m => m.Key == id);

        public IMember GetByUsername(string username) => Core.Store.Members().FirstOrDefault(m => Same(m.Username, username));

        public IMember GetByEmail(string email) => Core.Store.Members().FirstOrDefault(m => Same(m.Email, email));

        public IEnumerable<IMember> GetAllMembers() => Core.Store.Members();

        public IEnumerable<IMember> GetMembersByPropertyValue(string propertyTypeAlias, string value) =>
            Core.Store.Members().Where(m => (string)m.GetValue(propertyTypeAlias) == value);

        /// <summary>Like the CMS, the new member gets its id when it is saved.</summary>
        public IMember CreateMember(string username, string email, string name, string memberTypeAlias) =>
            new Core.Entity { Kind = "member", Username = username, Email = email, Name = name, TypeAlias = memberTypeAlias };

        public void Save(IMember member)
        {
            var entity = (Core.Entity)member;
            if (entity.Id == 0) Core.Store.Add(entity, -1);
        }

        public void SavePassword(IMember member, string password)
        {
            var entity = (Core.Entity)member;
            entity.PasswordHash = Core.Store.Hash(entity, password);
        }

        public void Delete(IMember member) => Core.Store.Remove((Core.Entity)member);
    }
}
