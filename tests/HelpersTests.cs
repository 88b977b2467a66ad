/*
 * Exercises the page helpers against a live content and member store, creating what each test
 * reads and deleting it afterwards. The first test builds and publishes a content node, reads its
 * properties back through the typed getters, then deletes it. The second creates a member, edits
 * it and looks it up in every supported way. The third resizes a generated image and checks
 * dynamic sorting and the list from UtentesHelper. Node and media ids refer to the site's existing
 * data, so these checks hold only against that data.
 */
using Callevel.dal.Repositories.members;
using Project.Repositories.auxCode;
using Project.Repositories.UmbracoRep;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Umbraco.Core.Models;
using Xunit;

namespace Site.Tests
{
    /// <summary>The public helpers the site's pages call: content and member repositories, images, lists.</summary>
    public class HelpersTests
    {
        [Fact]
        public void UmbracoRepository_reads_typed_values_and_edits_nodes()
        {
            // The Guid in the name keeps this node from clashing with one left by an earlier run,
            // since creation refuses a name already in use under the parent.
            IContent node = UmbracoRepository.CreateContentParentNode(1065, "teste", "Valores " + Guid.NewGuid());
            // Every value is written as a string and the getters below parse it, so "1" reads back
            // as true and "3,4" as the list 3, 4.
            UmbracoRepository.SetContentChildrenNode(node, "ativo", "1");
            UmbracoRepository.SetContentChildrenNode(node, "numero", "42");
            UmbracoRepository.SetContentChildrenNode(node, "palavras", "a,b");
            UmbracoRepository.SetContentChildrenNode(node, "numeros", "3,4");
            // The picker value is the two nodes' UDIs joined by a comma, which GetValueListIPC
            // resolves back to nodes in the same order.
            UmbracoRepository.SetContentChildrenNode(node, "nos", UmbracoRepository.GetNodeById_GuidUdi(1114) + "," + UmbracoRepository.GetNodeById_GuidUdi(1280));
            UmbracoRepository.SetContentChildrenNode(node, "imagem", "2590");
            UmbracoRepository.SetContentNodeName(node, node.Name + " novo");
            // Publishing has to come before the reads, because the published-content getters find
            // only published nodes.
            UmbracoRepository.SaveAndPublishContentNode(node);

            Assert.EndsWith(" novo", UmbracoRepository.GetNodeByIdIPublishedContent(node.Id).Name);
            Assert.True(UmbracoRepository.GetValueBool(node.Id, "ativo"));
            Assert.Equal(42, UmbracoRepository.GetValueInt(node.Id, "numero"));
            Assert.Equal("a,b", UmbracoRepository.GetValueString(node.Id, "palavras"));
            Assert.Equal(new[] { "a", "b" }, UmbracoRepository.GetValueListString(node.Id, "palavras"));
            Assert.Equal(new[] { 3, 4 }, UmbracoRepository.GetValueListInt(node.Id, "numeros"));
            Assert.Equal(new[] { 1114, 1280 }, UmbracoRepository.GetValueListIPC(node.Id, "nos").Select(x => x.Id));
            // With several nodes picked, the single-node getter yields the first one, node 1114.
            Assert.Equal("Tomás Silva", UmbracoRepository.GetValueIPublishedContent(node.Id, "nos").Name);
            // The crop URL is the media item's path with the crop alias added as the crop query
            // value.
            Assert.Equal("/media/seed/ana-costa.jpg?crop=quadrado", UmbracoRepository.GetCropUrl(node.Id, "imagem", "quadrado"));
            Assert.Equal(new[] { 1091 }, UmbracoRepository.GetChildrenByParentIdAndAlias(1090, "noticia").Select(x => x.Id));

            // After deletion neither the editable node nor its published copy is found, and both
            // lookups return null rather than throwing.
            UmbracoRepository.DeleteNode(node.Id);
            Assert.Null(UmbracoRepository.GetNodeByIdIContent(node.Id));
            Assert.Null(UmbracoRepository.GetNodeByIdIPublishedContent(node.Id));
        }

        [Fact]
        public void MembersRepository_finds_members_by_id_username_email_property_and_device()
        {
            var repo = new MembersRepository();
            // A fresh address keeps this member apart from every other test's.
            string email = SmtpSink.NewAddress();
            IMember m = UmbracoRepository.CreateMember("Rita", email, email, "123");
            UmbracoRepository.MemberSetValue(m, "deviceId", "aparelho-" + email);
            UmbracoRepository.MemberChangeName(m, "Rita Lopes");
            // Changing the e-mail leaves the username as it was, so lookups by username still use
            // the first address, while a lookup by e-mail matches only the new one.
            UmbracoRepository.MemberChangeEmail(m, "novo." + email);

            Assert.Equal(m.Id, repo.GetById(m.Id).Id);
            Assert.Equal(m.Id, repo.GetByUserName(email).Id);
            Assert.Equal(m.Id, repo.GetByEmail("novo." + email).Id);
            Assert.Null(repo.GetByEmail(email));
            Assert.Equal(m.Id, repo.GetByProperty("deviceId", "aparelho-" + email).Id);
            // GetByDispositivoId finds the same member as GetByProperty on deviceId, and returns
            // null when no member holds the value.
            Assert.Equal(m.Id, repo.GetByDispositivoId("aparelho-" + email).Id);
            Assert.Null(repo.GetByDispositivoId("nenhum"));
            Assert.Contains(repo.GetAllMembers(), x => x.Name == "Rita Lopes");
            Assert.Equal("aparelho-" + email, UmbracoRepository.GetMemberValue(email, "deviceId"));
            // For an unknown member, GetMemberValue gives an empty string, not null.
            Assert.Equal("", UmbracoRepository.GetMemberValue("ninguem@example.com", "deviceId"));

            UmbracoRepository.DeleteMember(m.Id);
            Assert.Null(repo.GetById(m.Id));
        }

        [Fact]
        public void Images_shrink_and_lists_sort()
        {
            byte[] png;
            // A blank 200 by 100 PNG in memory is the input for each resize below.
            using (var bmp = new Bitmap(200, 100))
            using (var ms = new MemoryStream()) { bmp.Save(ms, ImageFormat.Png); png = ms.ToArray(); }

            // Width 50 keeps the aspect ratio: 100 * 50 / 200 gives a height of 25.
            using (var img = Image.FromStream(AuxFunctions.ResizeImageByWidth(png, 50))) Assert.Equal(new Size(50, 25), img.Size);
            using (var img = Image.FromStream(AuxFunctions.ResizeImageByWidth(png, 195))) Assert.Equal(195, img.Width);
            // ResizeImage takes the percentage to remove, so cutting 25 percent from 200 by 100
            // leaves 150 by 75.
            using (var img = Image.FromStream(AuxFunctions.ResizeImage(png, 25))) Assert.Equal(new Size(150, 75), img.Size);
            // A width above the original's gives back the original bytes unchanged, so images are
            // never enlarged.
            Assert.Equal(png, AuxFunctions.ReadFully(AuxFunctions.ResizeImageByWidth(png, 500)));

            var items = new[] { "b", "c", "a" }.Select(x => new { nome = x }).AsQueryable();
            // OrderByDynamic sorts by a property named at run time, here in descending order.
            Assert.Equal("cba", string.Concat(items.OrderByDynamic("nome", QueryableExtensions.Order.Desc).Select(x => x.nome)));
            var utentes = UtentesHelper.Utentes_Get();
            Assert.Contains(utentes, x => x.value == "1114" && x.text == "Tomás Silva");
            // The list comes back already sorted by its text.
            Assert.Equal(utentes.Select(x => x.text).OrderBy(x => x), utentes.Select(x => x.text));
        }
    }
}
