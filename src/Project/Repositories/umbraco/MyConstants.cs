/*
 * Holds notification type codes as static strings and site settings as instance properties. The
 * constructor looks up node 1065 through UmbracoRepository and assigns DOMAIN. Every other
 * instance property keeps its default (null, 0 or false) until a caller sets it, so reading one
 * right after construction gives that default.
 */
using Project.Repositories.auxCode;
using Project.Repositories.UmbracoRep;
using System.Net.Http;
using Umbraco.Core.Models.PublishedContent;


namespace Project.Repositories.umbraco
{
    public class MyConstants
    {
        /// <summary>
        /// These are static fields, not constants: all instances share them, and any code can
        /// reassign them at run time for every later reader.
        /// </summary>
        public static string NOTIFICATION_NEW_COMMENT = "NEW_COMMENT";
        public static string NOTIFICATION_NEW_POST = "NEW_POST";
        public static string NEW_USER_IN_YOUR_LIVE = "NEW_USER_IN_YOUR_LIVE";
        public static string NEW_LIKE = "NEW_LIKE";
        public static string NOTIFICATION_NEW_FOLLOWER = "NEW_FOLLOWER";
        public static string NOTIFICATION_NOVA_SUBSCRICAO = "NEW_SUBSCRIBER";

        public string DOMAIN { get; set; }
        public string WHATS_UP_CONTACTO { get; set; }
        public string EMAIL_GERAL { get; set; }
        public string EMAIL_SUPORTE { get; set; }
        public string SITE_NAME { get; set; }
        public string CAPTCHA_KEY { get; set; }
        public string GOOGLE_ANALYTICS_COM { get; set; }
        public string GOOGLE_SITE_VERIFICATION_CODE { get; set; }
        public string SMTP_HOST { get; set; }
        public string SMTP_NAME_FROM { get; set; }
        public string SMTP_EMAIL_FROM { get; set; }
        public int SMTP_PORT { get; set; }
        public bool SMTP_USE_SSL { get; set; }
        public string SMTP_PWD { get; set; }
        public bool STRIPE_IS_LIVE_MODE { get; set; }
        public string STRIPE_CHAVE_PUBLICAVEL { get; set; }
        public string STRIPE_CHAVE_SECRETA { get; set; }

        public string VALID_TOKEN_1 { get; set; }
        public string VALID_TOKEN_2 { get; set; }
        public string VALID_TOKEN_3 { get; set; }

        public int LANGUAGE_NODE_PT { get; set; }
        public int LANGUAGE_NODE_EN { get; set; }
        public int LANGUAGE_NODE_ES { get; set; }
        public int LANGUAGE_NODE_FR { get; set; }


        public string SITE_LANGUAGE { get; set; }

        /// <summary>
        /// Needs Umbraco's helper to be available, because the first step reads a published node
        /// through Current.UmbracoHelper.
        /// </summary>
        public MyConstants()
        {
            IPublishedContent globalsNode = UmbracoRepository.GetNodeByIdIPublishedContent(1065);

            this.DOMAIN = "https://clinic-portal.example";

            
        }

       



    }

    
}
