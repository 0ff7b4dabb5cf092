/*
 * Holds a file attached to a form answer row, with its upload flag and creation time. The public
 * constructor is for a new attachment and leaves InternalId null and SeqNo 0; the internal
 * constructor carries the stored id and sequence number of an existing one.
 */
using System;

namespace Ixritec.BusinessLayer.Forms
{
    public class FormAnswerRowAttachment
    {
        public FormAnswerRowAttachment(string fileName, bool? photoUploaded, DateTime? photoCreated)
        {
            this.FileName = fileName;
            this.Uploaded = photoUploaded;
            this.Created = photoCreated;
        }

        internal FormAnswerRowAttachment(int internalId, int seqNo, string fileName, bool? uploaded, DateTime? created)
        {
            this.InternalId = internalId;
            this.SeqNo = seqNo;
            this.FileName = fileName;
            this.Uploaded = uploaded;
            this.Created = created;
        }

        /// <summary>
        /// Null until the attachment has a stored id; only this assembly can set it.
        /// </summary>
        public int? InternalId
        {
            get;
            internal set;
        }

        public int SeqNo
        {
            get;
            internal set;
        }

        public string FileName
        {
            get;
            set;
        }

        public bool? Uploaded
        {
            get;
            set;
        }

        public DateTime? Created
        {
            get;
            set;
        }
    }
}
