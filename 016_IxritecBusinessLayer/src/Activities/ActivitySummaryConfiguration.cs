/*
 * Loads and saves a per-user list of activity-end summary sections stored as XML. On its first
 * call, GetActivityEndSummarySections asks the repository for the user's stored document, falls
 * back to an embedded default document, and then parses and caches the result.
 * SaveActivityEndSummarySections replaces that cached list and writes a freshly built document for
 * the user. Because both methods share the cache, reads after a save return the saved items
 * without going back to storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Activities
{
	public class ActivitySummaryConfiguration
	{
		private const string XmlVersion = "1.0";
		private const string XmlEncoding = "UTF-8";

		private const string SectionCollectionNode = "ActivityEndSummaryItems";
		private const string SectionItemNode = "ActivityEndSummaryItem";
		private const string SectionItemTypeAttribute = "Type";
		private const string SectionItemVisibilityAttribute = "IsVisible";

		private readonly XmlConfigurationRepository _xmlConfigurationRepository;
		private readonly Lazy<XDocument> _defaultConfiguration;
		private readonly User _user;

		/// <summary>
		/// Cached sections. This stays null until the first read or save fills it.
		/// </summary>
		private List<ActivityEndSummarySection> _sectionList;


		internal ActivitySummaryConfiguration(User user)
		{
			_xmlConfigurationRepository = new XmlConfigurationRepository();

			// The embedded default is loaded only the first time a user with no stored
			// configuration needs it.
			_defaultConfiguration = new Lazy<XDocument>(() =>
				_xmlConfigurationRepository.GetDocumentXml("Ixritec.BusinessLayer.Activities.CommonHFEConfiguration.ActivityEndSummaryConfiguration.xml"));

			_user = user;
		}

		public IEnumerable<ActivityEndSummarySection> GetActivityEndSummarySections()
		{
			// Once the cache is filled, later calls return the same list and do not reread the
			// repository.
			if (_sectionList == null)
			{
				_xmlConfigurationRepository.InitConfigurationForUser("ActivityEndSummary", _user.UserInternalId, out XDocument document);

				if (document == null)
				{
					document = _defaultConfiguration.Value;
				}

				_sectionList = this.ParseSectionsFromXmlDocument(document);
			}

			return _sectionList;
		}

		public void SaveActivityEndSummarySections(IEnumerable<ActivityEndSummarySection> items)
		{
			// The cache is rebuilt in the order the items are given, so it matches the order of
			// the elements written below.
			_sectionList = new List<ActivityEndSummarySection>();

			XDocument document = new XDocument(new XDeclaration(ActivitySummaryConfiguration.XmlVersion, ActivitySummaryConfiguration.XmlEncoding, null));
			XElement config = new XElement("Configuration");
			XElement section = new XElement(ActivitySummaryConfiguration.SectionCollectionNode);

			foreach (ActivityEndSummarySection item in items)
			{
				XElement sectionItem = new XElement(ActivitySummaryConfiguration.SectionItemNode);
				sectionItem.SetAttributeValue(ActivitySummaryConfiguration.SectionItemTypeAttribute, item.Type.ToString());
				sectionItem.SetAttributeValue(ActivitySummaryConfiguration.SectionItemVisibilityAttribute, item.IsVisible.ToString());

				section.Add(sectionItem);

				_sectionList.Add(item);
			}

			config.Add(section);

			document.Add(config);

			// XDocument.ToString leaves out the declaration, so the declaration is added in front,
			// followed by a newline.
			var documentXml = $"{document.Declaration?.ToString()}{Environment.NewLine}{document?.ToString()}";

			_xmlConfigurationRepository.SaveConfigurationForUser("ActivityEndSummary", _user, documentXml);
		}

		private List<ActivityEndSummarySection> ParseSectionsFromXmlDocument(XDocument document)
		{
			var list = new List<ActivityEndSummarySection>();

			// Descendants matches at any depth. Items that are not under both a Configuration
			// element and an ActivityEndSummaryItems element are ignored.
			var sectionCollection = document.Descendants("Configuration").Descendants(ActivitySummaryConfiguration.SectionCollectionNode);
			var sectionItems = sectionCollection.Descendants(ActivitySummaryConfiguration.SectionItemNode);

			foreach (XElement taskSelectionItem in sectionItems)
			{
				bool isVisible = false;

				var visibilityAttribute = taskSelectionItem.Attribute(ActivitySummaryConfiguration.SectionItemVisibilityAttribute);

				if (visibilityAttribute != null)
				{
					// The text is lowercased before comparing, so "True" and "TRUE" mean visible.
					// A missing attribute or any other text, such as "yes", leaves the section
					// hidden.
					isVisible = visibilityAttribute.Value.ToLower().Equals("true");
				}

				ActivityEndSummarySectionType? type = null;

				var typeAttribute = taskSelectionItem.Attribute(ActivitySummaryConfiguration.SectionItemTypeAttribute);

				if (typeAttribute != null)
				{
					var typeName = typeAttribute.Value;

					// Type names must match the enum names exactly, including case. Items with an
					// unknown or missing Type are dropped at the check below.
					if (typeName.Equals(ActivityEndSummarySectionType.NoOrderReason.ToString()))
					{
						type = ActivityEndSummarySectionType.NoOrderReason;
					}
					else if (typeName.Equals(ActivityEndSummarySectionType.ActivityNote.ToString()))
					{
						type = ActivityEndSummarySectionType.ActivityNote;
					}
					else if (typeName.Equals(ActivityEndSummarySectionType.NextActivity.ToString()))
					{
						type = ActivityEndSummarySectionType.NextActivity;
					}
					else if (typeName.Equals(ActivityEndSummarySectionType.Statistics.ToString()))
					{
						type = ActivityEndSummarySectionType.Statistics;
					}
					else if (typeName.Equals(ActivityEndSummarySectionType.StoreRatingChange.ToString()))
					{
						type = ActivityEndSummarySectionType.StoreRatingChange;
					}
					else if (typeName.Equals(ActivityEndSummarySectionType.MyGames.ToString()))
					{
						type = ActivityEndSummarySectionType.MyGames;
					}
				}

				if (type.HasValue)
				{
					list.Add(new ActivityEndSummarySection(type.Value, isVisible));
				}
			}

			// If the document has no MyGames entry, one is appended at the end as hidden, so the
			// list always includes it. Duplicate types from the document are kept as they appear.
			if(list.All(x=>x.Type != ActivityEndSummarySectionType.MyGames))
			{
				list.Add(new ActivityEndSummarySection(ActivityEndSummarySectionType.MyGames, false));
			}

			return list;
		}
	}
}
