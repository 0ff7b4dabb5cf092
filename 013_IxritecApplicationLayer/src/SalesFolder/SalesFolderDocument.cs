/*
 * Wraps a business-layer sales folder document for the application layer and adds per-user state
 * kept in application settings. That state is a favourite flag and the date the document was last
 * opened. Both setting keys are built once in the constructor from the user's and document's
 * internal ids, so each user has their own flags per document. Highlighting compares the last
 * update and a derived creation date with the configured period in days. Subclasses hook disposal
 * through DisposeInternal.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.ApplicationLayer.SalesFolder
{
    public abstract class SalesFolderDocument
    {
        /// <summary>
        /// Format arguments are the kind, user id and document id; Favourite, user 7 and document
        /// 42 give "SalesFolder_Favourite_7_42".
        /// </summary>
        private const string SalesFolderDocumentFavourite = "SalesFolder_{0}_{1}_{2}";
        private const string Favourite = nameof(Favourite);
        private const string Recent = nameof(Recent);
        protected readonly BusinessLayer.SalesFolder.SalesFolderDocument _salesFolderDocument;
        private readonly IApplicationSettings _applicationSettings;
        private readonly string _salesFolderDocumentFavoutiteKey;
        private readonly string _salesFolderDocumentRecentKey;
        private readonly User _user;
        private readonly int _documentHighlightingDays;


        public abstract SalesFolderDocumentDataType DataType { get; }
        internal SalesFolderDocument(User user, BusinessLayer.SalesFolder.SalesFolderDocument salesFolderDocument, int documentHighlightingDays)
        {
            _user = user;
            _salesFolderDocument = salesFolderDocument;
            _documentHighlightingDays = documentHighlightingDays;
            _applicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();
            // SalesFolderDocumentInternalId reads _salesFolderDocument, so that field must be
            // assigned before these keys are formatted.
            _salesFolderDocumentFavoutiteKey = string.Format(SalesFolderDocumentFavourite, Favourite, _user.BlUser.UserInternalId, SalesFolderDocumentInternalId);
            _salesFolderDocumentRecentKey = string.Format(SalesFolderDocumentFavourite, Recent, _user.BlUser.UserInternalId, SalesFolderDocumentInternalId);
        }

        protected virtual void DisposeInternal()
        {
        }

        /// <summary>
        /// Direct numeric cast, so the business-layer and application-layer enums must share
        /// values.
        /// </summary>
        public SalesFolderDocumentType Type => (SalesFolderDocumentType)_salesFolderDocument.Type;

        public bool IsFavourite
        {
            get
            {
                // A missing or unparsable setting reads as false. The setter writes "True" or
                // "False", which bool.TryParse reads back.
                if (!bool.TryParse(_applicationSettings.GetSettingAsString(_salesFolderDocumentFavoutiteKey), out var value))
                {
                    value = false;
                }
                return value;
            }
            set
            {
                _applicationSettings.SetSettingAsString(_salesFolderDocumentFavoutiteKey, value.ToString());
            }
        }

        public string Description => _salesFolderDocument.Description;

        public DateTime Updated => _salesFolderDocument.Updated;

        public DateTime? Created => _salesFolderDocument.Created;

        public DateTime? ValidFrom => _salesFolderDocument.ValidFrom;

        public DateTime? ValidTill => _salesFolderDocument.ValidTill;

        internal BusinessLayer.SalesFolder.SalesFolderDocument SalesFolderDocumentBl => _salesFolderDocument;

        public int SalesFolderDocumentInternalId => _salesFolderDocument.SalesFolderDocumentInternalId;

		internal DateTime? RecentDate
		{
			get
			{
				DateTime? result = null;
				// A null value is stored as an empty string, which fails to parse and reads back
				// as null.
				if (DateTime.TryParse(_applicationSettings.GetSettingAsString(_salesFolderDocumentRecentKey), out var value))
				{
					result = value;
				}
				return result;
			}
			set
			{
				_applicationSettings.SetSettingAsString(_salesFolderDocumentRecentKey, value.ToString());
			}
		}

        public async Task<User> GetAddedByAsync()
        {
            User result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_salesFolderDocument.AddedBy != null)
                {
                    // The result stays null when the business document has no AddedBy user.
                    result = new User(_salesFolderDocument.AddedBy);
                }
            });
            return result;
        }

        public async Task<BlobFile> GetThumbnailAsync()
        {
            return await SalesFolderFileDocument.GetThumbnailAsync(_salesFolderDocument.ThumbnailName);
        }

        public async Task MarkAsOpenedAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // The local recent date is stamped before the business document records the
                // opening.
                RecentDate = CurrentDateTime.Instance.Get();
                _salesFolderDocument.MarkAsOpenedByUser(_user.BlUser);
            });
        }

        /// <summary>
        /// Identity is the internal id alone. This overload does not replace object.Equals.
        /// </summary>
        public bool Equals(SalesFolderDocument salesFolderDocument)
        {
            return salesFolderDocument != null && SalesFolderDocumentInternalId == salesFolderDocument.SalesFolderDocumentInternalId;
        }

        public async Task<CollectionPresenter<SalesFolderLabelNode>> GetSalesFolderLabelNodeCollectionAsync()
        {
            CollectionPresenter<SalesFolderLabelNode> result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var nodeCol = _salesFolderDocument.SalesFolderLabelNodes;
                nodeCol.LoadItems();
                var nodes = nodeCol.ToArray();
                var salesFolderDocuments = _user.BlUser.SalesFolderDocuments;
                // Each node gets the user's whole document collection, all of this document's
                // nodes, and a delegate that refetches the user's documents.
                result = new CollectionPresenter<SalesFolderLabelNode>(
                    nodes.Select(nodeBl => new SalesFolderLabelNode(nodeBl, salesFolderDocuments, nodes, () => _user.BlUser.SalesFolderDocuments)).ToList());
            });
            return result;
        }

        /// <summary>
        /// A period of zero or less disables highlighting. New is checked last, so it wins over
        /// Updated. With a period of 7, updated 2 days ago and created 3 days ago, the result is
        /// New; created long ago and updated 2 days ago, it is Updated.
        /// </summary>
        public SalesFolderDocumentHighlightingStatus GetHighlightingStatus()
        {
            SalesFolderDocumentHighlightingStatus status = SalesFolderDocumentHighlightingStatus.None;
            if (_documentHighlightingDays > 0)
            {
                if (GetCurrentDayDifferenceInDays(Updated) < _documentHighlightingDays)
                {
                    status = SalesFolderDocumentHighlightingStatus.Updated;
                }
                if (GetCurrentDayDifferenceInDays(GetCreationDate()) < _documentHighlightingDays)
                {
                    status = SalesFolderDocumentHighlightingStatus.New;
                }
            }
            return status;
        }

        private double GetCurrentDayDifferenceInDays(DateTime dateTime)
        {
            var now = DateTime.Now;
            now = now.Date;
            // Only calendar dates are compared, and the value is absolute, so a future date counts
            // the same as a past one. On the 10th, a time on the 8th at 23:00 gives 2.
            return Math.Abs(now.Subtract(dateTime.Date).TotalDays);
        }

        /// <summary>
        /// DateTime.MinValue means the document is never treated as new. A later ValidFrom wins, so
        /// a document becomes new when it becomes valid. An edit after creation (Created &lt;
        /// Updated) yields MinValue. With Created null that comparison is false, so Updated is
        /// used. Example: Created on the 1st, Updated on the 5th, no ValidFrom gives MinValue.
        /// </summary>
        private DateTime GetCreationDate()
        {
            DateTime result;
            if (ValidFrom != null)
            {
                var createdTime = Created ?? Updated;
                if (ValidFrom.Value > createdTime)
                {
                    result = ValidFrom.Value;
                }
                else
                {
                    if (Created < Updated)
                    {
                        result = DateTime.MinValue;
                    }
                    else
                    {
                        result = createdTime;
                    }
                }
            }
            else if (Created != null)
            {
                if (Created < Updated)
                {
                    result = DateTime.MinValue;
                }
                else
                {
                    result = Created.Value;
                }
            }
            else
            {
                result = Updated;
            }
            return result;
        }

        internal void Dispose()
        {
            DisposeInternal();
        }
    }
}
