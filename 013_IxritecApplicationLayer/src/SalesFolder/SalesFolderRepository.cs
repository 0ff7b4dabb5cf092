/*
 * Reads the document highlighting period in days from the sales-folder configuration XML.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Configurations;
using DalleZo.Core.Implementations.Xml;
using DalleZo.Core.Interfaces.Xml;

namespace Ixritec.ApplicationLayer.SalesFolder
{
	internal class SalesFolderRepository
        {
		private const string SalesFolderDocumentHighlightingDaysElementPath = "/Configuration/GeneralSettings/DocumentHighlightingDays";
		private const int DefaultDocumentHighlightingDays = 14;
		private const int MinDocumentHighlightingDays = 0;
		private const int MaxDocumentHighlightingDays = 999;

		internal async Task<int> GetSalesFolderDocumentHighlightingPeriodInDaysAsync()
		{
			var period = 0;
			string config = null;
			// The configuration is read on the custom scheduler.
			await CustomTaskScheduler.Schedule(() => { config = SalesFolderProvider.Instance.SalesFolderConfiguration; });
			// With no configuration the result stays 0, not the default of 14.
			if (config != null)
			{
				try
				{
					var value = int.Parse(ReadElement(config, SalesFolderDocumentHighlightingDaysElementPath));
					// The bounds are inclusive: 0 and 999 are kept, while 1000 or -1 becomes 14.
					if (value is < MinDocumentHighlightingDays or > MaxDocumentHighlightingDays)
					{
						value = DefaultDocumentHighlightingDays;
					}

					period = value;
				}
				catch (Exception)
				{
					period = DefaultDocumentHighlightingDays;
				}
			}

			return period;
		}

		private string ReadElement(string config, string elementPath)
		{
			string settingInnerText = null;
			var xmlConfig = new XmlDocumentFactory().Create(config);
			var node = xmlConfig.SelectSingleNode(elementPath);
			if (node != null)
			{
				settingInnerText = node.InnerText;
			}

			return settingInnerText;
		}
	}
}
