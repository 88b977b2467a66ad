/*
 * Static helpers over the Umbraco services taken from Current. Content nodes are created, given
 * property values or names, and then published in separate steps; media files are stored from
 * streams; published values are read by node id; and members are created, changed and deleted. The
 * content write helpers catch and discard every exception, so a failure shows only as a null
 * result or no change. The read and member helpers let exceptions propagate, and reads through
 * UmbracoHelper see published content only.
 */
using Callevel.dal.Repositories.members;
using Project.Repositories.auxCode;
using Project.Repositories.MobileApp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Umbraco.Core.Models.PublishedContent;
using Umbraco.Web;
using Umbraco.Web.Composing;
using Umbraco.Core.Services;
using Umbraco.Core.Models;
using Umbraco.Core;
using static Umbraco.Core.Constants;



namespace Project.Repositories.UmbracoRep
{
    // Aceder via API à base de dados do Umbraco
    public class UmbracoRepository
    {
        /// <summary>
        /// Creates and saves a child of the given type under parentNodeId, without publishing it,
        /// unless a published child already has the same name ignoring case. In that case, or on
        /// any exception, it returns null.
        /// </summary>
        public static IContent CreateContentParentNode(int parentNodeId, string alias, string nodeName)
        {
            UmbracoHelper umbracoHelper = Current.UmbracoHelper;
            IContentService contentService = Current.Services.ContentService;
            IContent newContent = null;

            try
            {
                // Validar se já existe nó com este nome
                IPublishedContent existNode = umbracoHelper.Content(parentNodeId).Children().Where(x => x.Name.ToLower().Equals(nodeName.ToLower())).FirstOrDefault();

                // Nó não existe, vamos criar
                if (existNode == null)
                {
                    // Criar nó
                    newContent = contentService.CreateAndSave(nodeName, parentNodeId, alias);
                }
            }
            catch (Exception ex)
            {

            }



            // Devolver nó 
            return newContent;
        }


        /// <summary>
        /// Creates a node in both branches, numbered by how many published children contain
        /// nodeName ignoring case. With children "Log" and "Log #2", nodeName "Log" gives a count
        /// of 2 and the new name "Log #3"; a child named "Logs" would also raise the count.
        /// </summary>
        public static IContent CreateContentParentNodeAlways(int parentNodeId, string alias, string nodeName)
        {
            UmbracoHelper umbracoHelper = Current.UmbracoHelper;
            IContentService contentService = Current.Services.ContentService;
            IContent newContent = null;

            try
            {
                // Validar se já existe nó com este nome
                List<IPublishedContent> existNode = umbracoHelper.Content(parentNodeId).Children().Where(x => x.Name.ToLower().Contains(nodeName.ToLower())).ToList();

                if (existNode.Count > 0)
                {
                    // Criar nó com numerador
                    newContent = contentService.CreateAndSave(nodeName + " #" + (existNode.Count + 1), parentNodeId, alias);
                }
                else
                {
                    // Criar nó sem numerador
                    newContent = contentService.CreateAndSave(nodeName, parentNodeId, alias);
                }
            }
            catch (Exception ex)
            {

            }



            // Devolver nó
            return newContent;
        }

        /// <summary>
        /// Stores the stream as a new file media item under media node 2588, named with a generated
        /// reference plus .pdf whatever the stream holds, and returns the file property value as
        /// text.
        /// </summary>
        public static string NewMedia(Stream fs)
        {
            IContentTypeBaseServiceProvider baseServiceProvider = Current.Services.ContentTypeBaseServices;



            var file = AddMediaItem(2588, AuxFunctions.GenerateReferencia() + ".pdf", fs, baseServiceProvider);


            return file.GetValue(Constants.Conventions.Media.File).ToString();
        }

        /// <summary>
        /// The file is attached through SetValue with the content type provider, which writes the
        /// stream to media storage. Only after that is the media saved.
        /// </summary>
        private static IMedia AddMediaItem(int parentId, string fileName, Stream stream, IContentTypeBaseServiceProvider contentTypeBaseServiceProvider)
        {
            IMediaService mediaService = Current.Services.MediaService;

            var media = mediaService.CreateMedia(fileName, parentId, Constants.Conventions.MediaTypes.File);

            media.SetValue(contentTypeBaseServiceProvider, Constants.Conventions.Media.File, fileName, stream);
            mediaService.Save(media);
            return media;
        }


        /// <summary>
        /// Sets a property in memory only; SaveAndPublishContentNode must run for the change to
        /// persist. Null passes through, and the same instance is returned so calls can chain, as
        /// in the MembersRepository error logging.
        /// </summary>
        public static IContent SetContentChildrenNode(IContent content, string alias, string value)
        {
            try
            {
                // Guardar valor da propriedade
                if (content != null)
                {
                    content.SetValue(alias, value);
                }
            }
            catch (Exception ex)
            {

            }

            return content;
        }

        /// <summary>
        /// Renames in memory only, with the same null pass-through and return as
        /// SetContentChildrenNode.
        /// </summary>
        public static IContent SetContentNodeName(IContent content, string value)
        {
            try
            {
                // Guardar valor da propriedade
                if (content != null)
                {
                    content.Name = value;
                }
            }
            catch (Exception ex)
            {

            }

            return content;
        }

        /// <summary>
        /// Saves and publishes in one call; null is ignored and any exception is discarded.
        /// </summary>
        public static void SaveAndPublishContentNode(IContent content)
        {
            IContentService contentService = Current.Services.ContentService;

            try
            {
                // Publicar conteúdo
                if (content != null)
                {
                    contentService.SaveAndPublish(content);
                }
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Loads the node and deletes it; any exception along the way is discarded.
        /// </summary>
        public static void DeleteNode(int id)
        {
            IContentService contentService = Current.Services.ContentService;

            try
            {
                IContent content = contentService.GetById(id);
                contentService.Delete(content);

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Reads through the content service, so unpublished nodes are returned too, unlike the
        /// UmbracoHelper reads below.
        /// </summary>
        public static IContent GetNodeByIdIContent(int id)
        {
            IContentService contentService = Current.Services.ContentService;

            // Devolver conteúdo
            return contentService.GetById(id);



        }

        /// <summary>
        /// Returns the node's Udi, built from its key.
        /// </summary>
        public static GuidUdi GetNodeById_GuidUdi(int id)
        {
            IContentService contentService = Current.Services.ContentService;

            // Devolver conteúdo
            return contentService.GetById(id).GetUdi();



        }

        /// <summary>
        /// Published content only; the helper returns null for unpublished or unknown ids.
        /// </summary>
        public static IPublishedContent GetNodeByIdIPublishedContent(int id)
        {
            UmbracoHelper umbracoHelper = Current.UmbracoHelper;
            // Devolver conteúdo
            return umbracoHelper.Content(id);



        }

        /// <summary>
        /// Reads the alias as a picked media item and builds the URL for the named crop.
        /// </summary>
        public static string GetCropUrl(int nodeId, string alias, string cropName)
        {
            UmbracoHelper umbracoHelper = Current.UmbracoHelper;
            IPublishedContent node = umbracoHelper.Content(nodeId);

            return node.Value<IPublishedContent>(alias).GetCropUrl(cropName);
        }


        public static List<IPublishedContent> GetChildrenByParentId(int parentId)
        {
            UmbracoHelper umbracoHelper = Current.UmbracoHelper;
            IPublishedContent parent = umbracoHelper.Content(parentId);

            return parent.Children().ToList();
        }

        /// <summary>
        /// Filters children by template alias, not document type alias, ignoring case.
        /// </summary>
        public static List<IPublishedContent> GetChildrenByParentIdAndAlias(int parentId, string alias)
        {
            UmbracoHelper umbracoHelper = Current.UmbracoHelper;
            IPublishedContent parent = umbracoHelper.Content(parentId);

            return parent.Children().Where(x => x.GetTemplateAlias().ToLower().Equals(alias.ToLower())).ToList();
        }

        /// <summary>
        /// Returns false when the property has no value, because Value&lt;bool&gt; falls back to
        /// the type default.
        /// </summary>
        public static bool GetValueBool(int nodeId, string alias)
        {
            UmbracoHelper umbracoHelper = Current.UmbracoHelper;
            IPublishedContent parent = umbracoHelper.Content(nodeId);

            return parent.Value<bool>(alias);
        }

        /// <summary>
        /// Calls ToString on the raw property value, so the text is whatever that value's type
        /// produces.
        /// </summary>
        public static string GetValueString(int nodeId, string alias)
        {
            UmbracoHelper umbracoHelper = Current.UmbracoHelper;
            IPublishedContent parent = umbracoHelper.Content(nodeId);

            return parent.Value(alias).ToString();
        }

        public static int GetValueInt(int nodeId, string alias)
        {
            UmbracoHelper umbracoHelper = Current.UmbracoHelper;
            IPublishedContent parent = umbracoHelper.Content(nodeId);

            return parent.Value<int>(alias);
        }

        public static List<string> GetValueListString(int nodeId, string alias)
        {
            UmbracoHelper umbracoHelper = Current.UmbracoHelper;
            IPublishedContent parent = umbracoHelper.Content(nodeId);

            return parent.Value<string[]>(alias).ToList();
        }


        public static List<int> GetValueListInt(int nodeId, string alias)
        {
            UmbracoHelper umbracoHelper = Current.UmbracoHelper;
            IPublishedContent parent = umbracoHelper.Content(nodeId);

            return parent.Value<int[]>(alias).ToList();
        }

        public static List<IPublishedContent> GetValueListIPC(int nodeId, string alias)
        {
            UmbracoHelper umbracoHelper = Current.UmbracoHelper;
            IPublishedContent parent = umbracoHelper.Content(nodeId);

            return parent.Value<IEnumerable<IPublishedContent>>(alias).ToList();
        }

        public static IPublishedContent GetValueIPublishedContent(int nodeId, string alias)
        {
            UmbracoHelper umbracoHelper = Current.UmbracoHelper;
            IPublishedContent parent = umbracoHelper.Content(nodeId);

            return parent.Value<IPublishedContent>(alias);
        }






        /// <summary>
        /// Loads every member and matches the username exactly, case included. It returns the
        /// property value as text, or an empty string when no member matches.
        /// </summary>
        public static string GetMemberValue(string userName, string alias)
        {

            MembersRepository membersRepository = new MembersRepository();
            List<IMember> members = membersRepository.GetAllMembers();
            IMember member = members.Where(x => x.Username == userName).FirstOrDefault();

            if (member != null)
            {
                return member.GetValue(alias).ToString();
            }

            return string.Empty;
        }



        /// <summary>
        /// Name comes first here but third in NewMember. The member gets the type "member" and is
        /// saved so it exists in the store; only then is its password set.
        /// </summary>
        public static IMember CreateMember(string name, string userName, string email, string pwd)
        {
            MembersRepository membersRepository = new MembersRepository();
            IMemberService memberService = Current.Services.MemberService;

            IMember member = membersRepository.NewMember(userName, email, name, "member");
            memberService.Save(member);

            memberService.SavePassword(member, pwd);

            return member;
        }

        public static void DeleteMember(int id)
        {
            MembersRepository membersRepository = new MembersRepository();
            IMemberService memberService = Current.Services.MemberService;

            IMember member = membersRepository.GetById(id);
            memberService.Delete(member);
        }

        /// <summary>
        /// Unlike SetContentChildrenNode, the value is saved immediately.
        /// </summary>
        public static void MemberSetValue(IMember member, string alias, string value)
        {
            IMemberService memberService = Current.Services.MemberService;

            member.SetValue(alias, value);
            memberService.Save(member);
        }

        public static void MemberChangeEmail(IMember member, string email)
        {
            IMemberService memberService = Current.Services.MemberService;

            member.Email = email;
            memberService.Save(member);
        }

        public static void MemberChangeName(IMember member, string name)
        {
            IMemberService memberService = Current.Services.MemberService;

            member.Name = name;
            memberService.Save(member);
        }

        /// <summary>
        /// SavePassword runs before Save, the reverse of the order in CreateMember.
        /// </summary>
        public static void MemberChangePassword(IMember member, string newPassword)
        {
            IMemberService memberService = Current.Services.MemberService;
            memberService.SavePassword(member, newPassword);
            memberService.Save(member);
        }
        
    }
}
