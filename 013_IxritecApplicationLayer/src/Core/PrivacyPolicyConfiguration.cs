/*
 * Reads privacy-policy settings from an XML configuration string held by PrivacyPolicyProvider.
 * Each public getter passes an XPath to GetValueFromWebLinkConfigAsync, which fetches the current
 * string through CustomTaskScheduler and hands it to ReadElement for parsing and node lookup.
 * Nothing is cached, so every call fetches and parses the whole document again. A missing config,
 * a missing element and a parse error all come back as null, which the typed getters turn into
 * false or no date.
 */
using System;
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Xml;
using DalleZo.Core.Interfaces.Xml;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Core
{
	public class PrivacyPolicyConfiguration
	{
		private const string PrivacyPolicyLinkElementPath = "/Configuration/PrivacyPolicy/Link";
		private const string PrivacyPolicyDateFromElementPath = "/Configuration/PrivacyPolicy/DateFrom";
		private const string PrivacyPolicyShowOnContactCreationElementPath = "/Configuration/PrivacyPolicy/ShowOnContactCreation";
		private const string PrivacyPolicyShowOnContactEditElementPath = "/Configuration/PrivacyPolicy/ShowOnContactEdit";
		private const string PrivacyPolicyShowConsentElementPath = "/Configuration/PrivacyPolicy/RequestUserConsent";
		private readonly IXmlDocumentFactory _xmlDocumentFactory;

		public PrivacyPolicyConfiguration()
		{
			this._xmlDocumentFactory = new XmlDocumentFactory();
		}

		internal async Task<DateTime?> GetDateFromAsync()
		{
			DateTime? result = null;
			string value = await this.GetValueFromWebLinkConfigAsync(PrivacyPolicyDateFromElementPath);

			// DateTime.TryParse uses the current culture. A value without zone information parses
			// as Unspecified, and ToLocalTime then treats it as UTC and shifts it by the local
			// offset. A value with an offset parses as Local and stays unchanged.
			if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out var dateFrom))
			{
				result = dateFrom.ToLocalTime();
			}

			return result;
		}

		internal async Task<bool> GetShowConsentAsync()
		{
			bool result = false;
			string value = await this.GetValueFromWebLinkConfigAsync(PrivacyPolicyShowConsentElementPath);

			// bool.TryParse accepts only true or false, in any letter case, so a value such as 1
			// or yes leaves the default false.
			if (!string.IsNullOrEmpty(value) && bool.TryParse(value, out var showPrivacyPolicyConsent))
			{
				result = showPrivacyPolicyConsent;
			}

			return result;
		}

		internal async Task<string> GetUrlLinkAsync()
		{
			return await this.GetValueFromWebLinkConfigAsync(PrivacyPolicyLinkElementPath);
		}

		internal async Task<bool> GetShowOnContactCreationAsync()
		{
			bool result = false;
			string value = await this.GetValueFromWebLinkConfigAsync(PrivacyPolicyShowOnContactCreationElementPath);

			if (!string.IsNullOrEmpty(value) && bool.TryParse(value, out var showOnContactCreation))
			{
				result = showOnContactCreation;
			}

			return result;
		}

		internal async Task<bool> GetShowOnContactEditAsync()
		{
			bool result = false;
			string value = await this.GetValueFromWebLinkConfigAsync(PrivacyPolicyShowOnContactEditElementPath);

			if (!string.IsNullOrEmpty(value) && bool.TryParse(value, out var showOnContactEdit))
			{
				result = showOnContactEdit;
			}

			return result;
		}

		private async Task<string> GetValueFromWebLinkConfigAsync(string pathToElementWithToken)
		{
			string result = null;
			string config = null;

			await CustomTaskScheduler.Schedule(() =>
			{
				config = PrivacyPolicyProvider.Instance.PrivacyPolicyConfiguration;
			});

			if (config != null)
			{
				// A parse or XPath error gives the same null as a missing element, so callers fall
				// back to their defaults.
				try
				{
					result = this.ReadElement(config, pathToElementWithToken);
				}
				catch (Exception)
				{
					result = null;
				}
			}

			return result;
		}

		private string ReadElement(string config, string elementPath)
		{
			string result = null;

			IXmlNodeElement node = this._xmlDocumentFactory
				.Create(config)
				.SelectSingleNode(elementPath);

			// A path that matches nothing gives null rather than an exception.
			if (node != null)
			{
				result = node.InnerText;
			}

			return result;
		}
	}
}
