/*
 * Entity classes for the AdcEntities context. They cover chats between an enc_educacao id and a
 * fisio id along with their messages, per-member control rows for messages and notifications,
 * notification read markers and member photos. Only tblChats and tblChatsMensagens are linked,
 * through chatId and matching navigation properties. The other tables hold plain integer ids with
 * no navigation. Nearly every column is nullable, so code that reads these rows must allow for
 * missing ids and dates.
 */
namespace BelvaRio
{

    using System;
    using System.Collections.Generic;

    public class tblChats
    {
        public tblChats()
        {
            // The message collection starts empty, so messages can be added to a new chat without
            // checking for null.
            this.tblChatsMensagens = new HashSet<tblChatsMensagens>();
        }

        public int id { get; set; }
        public Nullable<int> enc_educacao_id { get; set; }
        public Nullable<int> fisio_id { get; set; }
        public Nullable<System.DateTime> date_created { get; set; }

        public virtual ICollection<tblChatsMensagens> tblChatsMensagens { get; set; }
    }
}

namespace BelvaRio
{

    using System;
    using System.Collections.Generic;

    public class tblChatsMensagens
    {
        public int id { get; set; }
        public string mensagem { get; set; }
        public Nullable<int> enc_educacao_from_member_id { get; set; }
        public Nullable<int> fisio_to_id { get; set; }
        public Nullable<int> fisio_from_id { get; set; }
        public Nullable<int> enc_educacao_to_member_id { get; set; }
        public Nullable<System.DateTime> date_created { get; set; }
        /// <summary>
        /// Foreign key to tblChats.id, backing the tblChats navigation property below.
        /// </summary>
        public Nullable<int> chatId { get; set; }

        public virtual tblChats tblChats { get; set; }
    }
}

namespace BelvaRio
{

    using System;
    using System.Collections.Generic;

    public class tblMensagensControlo
    {
        public int id { get; set; }
        public Nullable<int> memberId { get; set; }
        public Nullable<int> mensagemId { get; set; }
        public Nullable<System.DateTime> date_created { get; set; }
    }
}

namespace BelvaRio
{

    using System;
    using System.Collections.Generic;

    public class tblNotificacoesControl
    {
        public int id { get; set; }
        public Nullable<int> notificacaoId { get; set; }
        public Nullable<int> memberId { get; set; }
        public Nullable<System.DateTime> date_created { get; set; }
    }
}

namespace BelvaRio
{

    using System;
    using System.Collections.Generic;

    /// <summary>
    /// NotificacaoLida treats any row with a given notificacaoId and memberId as meaning read, so
    /// these rows act as markers and their number does not matter.
    /// </summary>
    public class tblNotificacoesLidas
    {
        public int id { get; set; }
        public Nullable<int> notificacaoId { get; set; }
        public Nullable<int> memberId { get; set; }
        public Nullable<System.DateTime> createdDate { get; set; }
    }
}

namespace BelvaRio
{

    using System;
    using System.Collections.Generic;

    public class tblUsersFoto
    {
        public int id { get; set; }
        public Nullable<int> umbracoMemberId { get; set; }
        /// <summary>
        /// The image bytes are stored inline in the row, keyed by umbracoMemberId.
        /// </summary>
        public byte[] foto { get; set; }
        public Nullable<System.DateTime> dateCrated { get; set; }
    }
}
