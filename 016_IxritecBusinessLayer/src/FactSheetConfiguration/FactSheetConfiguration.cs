/*
 * Reads the factsheet lifetime from the Config table and returns it as a TimeSpan in whole days.
 * The query takes one config value, which is parsed as XML, and the number is read from the
 * FactSheetLifeTimeInDays element under Configuration. The single instance is created on first
 * access. Nothing is cached, so every read of FactSheetLifeTime runs the query again. A missing
 * row, bad XML or a bad number raises a FactSheetException instead of returning a default.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Infrastructure.Exceptions.Configurations;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.FactSheetConfiguration
{
    /// <summary>
    /// Represenation of the Factsheet configuration overwriting values from FactSheetSetup class.
    /// FactSheetLifeTime (in DAYS): defines how old Factsheet results can be and still be valid
    /// </summary>
    public class FactSheetConfiguration
    {
        private const string FactSheetConfigName = "Factsheet";
        private const string ElementConfiguration = "Configuration";
        private const string ElementFactSheetLifeTime = "FactSheetLifeTimeInDays";
        /// <summary>
        /// Coalesce returns the first non-null of the three data columns, and LIMIT 1 keeps only
        /// one matching row.
        /// </summary>
        private const string FactSheetLifeTiemStatemetn = @"
         SELECT Coalesce(Config.CFG_DATASD, Config.CFG_DATACD, Config.CFG_DATAVD) as ConfigValue
         FROM Config
         WHERE Config.CFG_Name = @factSheetName
         LIMIT 1"; 

        private static FactSheetConfiguration _instance = null;

        public static FactSheetConfiguration Instance
        {
            get
            {
                // The instance holds no state, so it is only built once and later reads reuse it.
                if (_instance == null)
                {
                    _instance = new FactSheetConfiguration();
                }

                return _instance;
            }
        }
        
        /// <summary>
        /// Return timespan describing the last valid date for factsheet
        /// </summary>
        public TimeSpan FactSheetLifeTime
        {
            get
            {
                int? lifeTimeInDays;

                using (var resultRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(FactSheetLifeTiemStatemetn,true,
                           new DbParameter[] { new DbStringParameter("factSheetName", FactSheetConfigName, true) }
                    ))
                {
                    // A null row means no Config entry is named Factsheet.
                    if (resultRow != null)
                    {
                        try
                        {
                            // Trim removes surrounding whitespace before parsing, which would
                            // otherwise make XDocument.Parse fail.
                            var result = XDocument.Parse(resultRow.GetStringValue("ConfigValue", true).Trim());
                            if (result != null && result.Descendants(ElementConfiguration) != null)
                            {
                                // SingleOrDefault throws if more than one matching element exists,
                                // and the catch below turns that into ConfigurationInvalid.
                                var configurationNode =
                                    result
                                    .Descendants(ElementConfiguration)
                                    .Descendants(ElementFactSheetLifeTime)
                                    .SingleOrDefault();

                                if (configurationNode != null)
                                {
                                    int lifeTimeBufferInDays;
                                    // A negative number such as -5 still parses, which gives a
                                    // negative TimeSpan.
                                    if (int.TryParse(configurationNode.Value, out lifeTimeBufferInDays))
                                    {
                                        lifeTimeInDays = lifeTimeBufferInDays;
                                    }
                                    else
                                    {
                                        throw
                                            new FactSheetException(FactSheetExceptionError.MissingValue);
                                    }
                                }
                                else
                                {
                                    throw new FactSheetException(FactSheetExceptionError.MissingValue);
                                }
                            }
                            else
                            {
                                throw new FactSheetException(FactSheetExceptionError.ConfigurationInvalid);
                            }

                        }
                        catch (Exception)
                        {
                            // Any exception raised in the try block, including the
                            // FactSheetExceptions thrown inside it, reaches the caller as
                            // ConfigurationInvalid.
                            throw
                                new FactSheetException(FactSheetExceptionError.ConfigurationInvalid);
                        }
                    }
                    else
                    {
                        throw new FactSheetException(FactSheetExceptionError.ConfigurationMissing);
                    }
                }

                // Every path that reaches this line has set lifeTimeInDays. For example,
                // <Configuration><FactSheetLifeTimeInDays>30</FactSheetLifeTimeInDays></Configuration>
                // yields 30 days and 0 hours.
                return new TimeSpan(lifeTimeInDays.Value, 0, 0, 0);
            }
        }
    }
}
