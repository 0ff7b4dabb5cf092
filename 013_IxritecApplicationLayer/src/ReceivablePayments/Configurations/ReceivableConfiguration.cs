/*
 * Builds the receivable flags shown for one open item from its configuration XML. On the first
 * call, a parser is created over the item's actual and default configuration XML, and the raw flag
 * entries are read once and cached. Each call then converts every cached entry with the given
 * culture. Built-in entries go through a ReceivableFlagsType lookup on their Id, and custom
 * entries go through IReceivableCustomization. Entries that do not resolve or that throw are
 * dropped, with the exception logged as a warning. All of this work runs inside
 * CustomTaskScheduler.Schedule.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.ReceivablePayments.Configurations.ReceivableFlags;
using Ixritec.ApplicationLayer.ReceivablePayments.Configurations.Xml;
using Ixritec.BusinessLayer.ReceivablePayments;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Implementations.Xml;
using DalleZo.Core.Interfaces.Xml;

namespace Ixritec.ApplicationLayer.ReceivablePayments.Configurations
{
    internal class ReceivableConfiguration
    {
        private readonly IXmlDocumentFactory _xmlDocumentFactory;
        private readonly IReceivableCustomization _receivableCustomization;
        private readonly OpenItemBase _openItem;

        private XmlConfigurationParser _xmlConfigurationParser;
        private List<ReceivableFlagXmlData> _rawReceivableFlagValues;

        /// <summary>
        /// Uses the concrete XML factory and a customization backed by the open item's
        /// business-layer object.
        /// </summary>
        internal ReceivableConfiguration(OpenItemBase openItem)
            :this(openItem, new XmlDocumentFactory(), new ReceivableCustomization(openItem.BlOpenItem))
        {
      
        }

        internal ReceivableConfiguration(OpenItemBase openItem, IXmlDocumentFactory xmlDocumentFactory, IReceivableCustomization receivableCustomization)
        {
            _openItem = openItem;
            _xmlDocumentFactory = xmlDocumentFactory;
            _receivableCustomization = receivableCustomization;
        }

        internal async Task<CollectionPresenter<ReceivableFlag>> GetReceivableFlagsAsync(CultureInfo cultureInfo)
        {
            CollectionPresenter<ReceivableFlag> result = null;

            // result is assigned inside the scheduled delegate and read only after the await, so
            // the list is complete when returned.
            await CustomTaskScheduler.Schedule(() =>
            {
                InitXmlConfigurationParserIfNecessary();

                ReadReceivableFlagsValues();

                List<ReceivableFlag> temp = new List<ReceivableFlag>();

                // Flags keep the order of the configuration entries; a null conversion result
                // leaves a gap-free list because it is skipped below.
                foreach (ReceivableFlagXmlData dataToConvert in _rawReceivableFlagValues)
                {
                    ReceivableFlag resultFlag = dataToConvert.IsBuiltIn ? (ReceivableFlag)GetBuiltInFlag(dataToConvert) : GetCustomFlag(dataToConvert, cultureInfo);
                    if (resultFlag != null)
                    {
                        temp.Add(resultFlag);
                    }
                }

                result = new CollectionPresenter<ReceivableFlag>(temp);
            });

            return result;
        }

        /// <summary>
        /// Entries are read from XML only on the first call per instance; later calls reuse them
        /// even with a different culture.
        /// </summary>
        private void ReadReceivableFlagsValues()
        {
            if (_rawReceivableFlagValues == null)
            {
                _rawReceivableFlagValues = _xmlConfigurationParser.GetReceivableFlags();
            }
        }

        private ReceivableCustomFlag GetCustomFlag(ReceivableFlagXmlData data, CultureInfo cultureInfo)
        {
            ReceivableCustomFlag result = null;
            try
            {
                result = _receivableCustomization.GetCustomReceivableFlag(data.Id, data.Color, cultureInfo);
            }
            catch (Exception e)
            {
               // The exception is logged without awaiting the log call and swallowed; the null
               // result makes the caller omit this flag.
               ApplicationSessionContext.Instance.Logger.LogWarningAsync(e.ToString());
            }

            return result;
        }

        private ReceivableBuiltInFlag GetBuiltInFlag(ReceivableFlagXmlData data)
        {
            ReceivableBuiltInFlag result = null;
            try
            {
                // Parse matches the Id case-insensitively against the registered types and returns
                // null for an unknown Id, which yields no flag.
                var flagType = ReceivableFlagsType.Parse(data.Id);
                if (flagType != null)
                {
                    result = flagType.GetReceivableFlag(_openItem, data);
                }
            }
            catch (Exception e)
            {
                ApplicationSessionContext.Instance.Logger.LogWarningAsync(e.ToString());
            }

            return result;
        }

        protected void InitXmlConfigurationParserIfNecessary()
        {
            if (XmlConfigurationParserNotInitialized())
            {
                // Both documents are built together, because the parser falls back to the default
                // XML when the actual one lacks the flags node.
                IXmlDocument xmlDocument = _xmlDocumentFactory.Create(_openItem.BlOpenItem.ActualConfigurationXml);
                IXmlDocument defaultXml = _xmlDocumentFactory.Create(_openItem.BlOpenItem.DefaultConfigurationXml);

                _xmlConfigurationParser = new XmlConfigurationParser(xmlDocument, defaultXml);
            }
        }

        private bool XmlConfigurationParserNotInitialized()
        {
            return _xmlConfigurationParser == null;
        }

    }
}
